/*
 * The kinds of material, and the kinds of plate/shell section built from them.
 */
namespace SOLLAVIK.Frame3D.Materials;

public enum MaterialType
{
    Steel,
    Aluminum,
    Concrete,
    Timber,
    Composite,
    Other,
}

/// <summary>What a shell section is: a plain plate, a reinforced-concrete slab or wall, a
/// laminate of plies, or a timber stud wall.</summary>
public enum ShellSectionType
{
    Isotropic,
    ReinforcedConcrete,
    Laminated,
    StudWall,
}
