/*
 * Maps the named support schemes to their six fix flags in the order Ux, Uy, Uz, Rx, Ry, Rz. Nodes
 * use it both ways: ApplyTo writes a scheme's flags into a node, and FromFlags finds the scheme
 * that a set of flags matches, giving Custom when none does.
 */
namespace SOLLAVIK.Frame3D.Model;

/// <summary>Named support schemes and their fix flags (Ux, Uy, Uz, Rx, Ry, Rz).</summary>
public static class SupportTypes
{
    /// <summary>
    /// No two entries share the same flags, so FromFlags finds at most one match whatever the order
    /// it looks in.
    /// </summary>
    private static readonly Dictionary<SupportType, bool[]> Flags = new()
    {
        [SupportType.Free] = new[] { false, false, false, false, false, false },
        [SupportType.Fixed] = new[] { true, true, true, true, true, true },
        [SupportType.Pinned] = new[] { true, true, true, false, false, false },
        [SupportType.RollerZ] = new[] { false, false, true, false, false, false },
        [SupportType.RollerX] = new[] { true, false, false, false, false, false },
        [SupportType.RollerY] = new[] { false, true, false, false, false, false },
        [SupportType.PinnedNoTwist] = new[] { true, true, true, false, false, true },
        [SupportType.RotationsFixed] = new[] { false, false, false, true, true, true }
    };

    /// <summary>
    /// Hands out a copy so callers can't change the table; a type with no entry, such as Custom,
    /// gives all six flags free.
    /// </summary>
    public static bool[] FlagsOf(SupportType t) => Flags.TryGetValue(t, out var f) ? (bool[])f.Clone() : new bool[6];

    public static void ApplyTo(Node n, SupportType t)
    {
        var f = FlagsOf(t);
        for (int i = 0; i < 6; i++) n.Fix[i] = f[i];
    }

    /// <summary>The named scheme matching these flags; <see cref="SupportType.Custom"/> when none does.</summary>
    public static SupportType FromFlags(bool[] fix)
    {
        foreach (var kv in Flags)
        {
            bool match = true;
            // Stops at the first flag that differs. The flags passed in need at least six
            // elements.
            for (int i = 0; i < 6 && match; i++) match = kv.Value[i] == fix[i];
            if (match) return kv.Key;
        }

        return SupportType.Custom;
    }

    /// <summary>
    /// Free and any value without a case below both show as "Free".
    /// </summary>
    public static string Text(SupportType t) => t switch
    {
        SupportType.Fixed => "Fixed",
        SupportType.Pinned => "Pinned",
        SupportType.RollerZ => "Roller (Uz)",
        SupportType.RollerX => "Roller (Ux)",
        SupportType.RollerY => "Roller (Uy)",
        SupportType.PinnedNoTwist => "Pinned, No Twist",
        SupportType.RotationsFixed => "Rotations Fixed",
        SupportType.Custom => "Custom",
        _ => "Free",
    };
}
