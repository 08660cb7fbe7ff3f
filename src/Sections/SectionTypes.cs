/*
 * The small enums of the section part: the shape a section is drawn and checked as, how two
 * pieces are put together into a built-up section, and how a tapered member blends its ends.
 */
namespace SOLLAVIK.Frame3D.Sections;

/// <summary>The shape of a cross-section. Library rows use the same names in their shape column.</summary>
public enum SectionShape
{
    Rectangle,
    Circle,
    WideFlange,
    Channel,
    HollowRect,
    HollowCircle,
    Angle,
    Tee,
    /// <summary>Given only by its properties (also the cold-formed shapes, which are general sections).</summary>
    General,
    /// <summary>A cold-formed row of the section library.</summary>
    ColdFormed,
}

/// <summary>One piece, or two pieces with a gusset between them.</summary>
public enum SectionArrangement
{
    Single,
    /// <summary>Two angles or channels back to back.</summary>
    BackToBack,
    /// <summary>Two angles crossed in an X (starred angles).</summary>
    Star,
}

/// <summary>How the properties of a tapered member blend between two unlike end sections:
/// the n-th roots are interpolated linearly (n = 1, 2, 3).</summary>
public enum TaperLaw
{
    Linear,
    Parabolic,
    Cubic,
}
