/*
 * The design of one beam-end connection (a beam to a column, or two beams' end plates at an apex
 * or splice) and the forces one combination puts on it. Checks are kept one per name with the
 * highest ratio; Governing, MaxRatio, Passes and Status follow from them as they are read.
 */
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>The written design of a beam connection.</summary>
public sealed class ConnectionDesign
{
    /// <summary>The beam whose end is connected.</summary>
    public Member Beam { get; set; } = null!;
    /// <summary>The node of the beam end.</summary>
    public Node Node { get; set; } = null!;
    /// <summary>The supporting column (null for a beam-to-beam joint).</summary>
    public Member? Column { get; set; }
    /// <summary>The other beam of an apex or splice joint without a column.</summary>
    public Member? Partner { get; set; }
    /// <summary>The connection as written in the model.</summary>
    public BeamConnection Connection { get; set; } = null!;
    /// <summary>True when the beam frames into the column's flange, false into its web.</summary>
    public bool ToFlange { get; set; } = true;
    /// <summary>cos α of the beam's slope to the vertical end plate of an apex joint.</summary>
    public double PlateCos { get; set; } = 1;
    public Section? BeamSection { get; set; }
    public Section? ColumnSection { get; set; }

    public bool Supported { get; set; } = true;
    public string? NotSupportedReason { get; set; }
    public string Code { get; set; } = "";

    public List<DesignCheck> Checks { get; } = new();
    public List<string> Info { get; } = new();
    public List<string> Notes { get; } = new();

    /// <summary>Two beams' end plates bolted together, with no column.</summary>
    public bool Apex => Column == null && Partner != null;

    /// <summary>The face of the column the beam frames into.</summary>
    public string Face => ToFlange ? "flange" : "web";

    /// <summary>The heading the design is printed under.</summary>
    public string Name => $"Beam {(Beam is { } b ? b.Id : 0)} at node {(Node is { } n ? n.Id : 0)}";

    public DesignCheck? Governing
    {
        get
        {
            DesignCheck? g = null;
            foreach (DesignCheck c in Checks)
                if (!c.Informational && (g == null || c.Ratio > g.Ratio)) g = c;
            return g;
        }
    }

    public double MaxRatio => Governing is { } g ? g.Ratio : 0;
    public bool Passes => Supported && MaxRatio <= 1 + 1e-9;
    public string Status => !Supported ? "Not designed" : Passes ? "OK" : "FAILS";

    /// <summary>One check per name, the binding one with the highest ratio.</summary>
    internal void Keep(DesignCheck c)
    {
        int i = Checks.FindIndex(x => x.Name == c.Name);
        if (i < 0) Checks.Add(c);
        else if (!c.Informational && (Checks[i].Informational || c.Ratio > Checks[i].Ratio)) Checks[i] = c;
    }
}

/// <summary>The beam-end forces of one combination at a connection (N, N·mm).</summary>
public sealed class ConnectionForces
{
    public double V { get; set; }
    public double N { get; set; }
    public double M { get; set; }
    public string Combination { get; set; } = "";
}
