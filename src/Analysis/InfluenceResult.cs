/*
 * Holds the data of an influence line study: a target, either a reaction component at a node or an
 * end force at a fraction along a member, and the ordered member chain with a direction flag per
 * member. It also holds sampled points with their ordinates, positive and negative areas, and
 * vehicle extremes with their positions.
 */
using System;
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Analysis;

public sealed class InfluenceTarget
{
    public Node Node;
    public int Reaction;
    public Member Member;
    public EndForce Force = EndForce.Mz;
    public double Fraction;

    /// <summary>
    /// A node target reads Reaction as an index into Rx to Mz, so 3 and above are moments; a member
    /// target is a moment for T, My or Mz.
    /// </summary>
    public bool IsMoment => Node != null ? Reaction >= 3
        : Force == EndForce.T || Force == EndForce.My || Force == EndForce.Mz;
    public UnitKind Unit => IsMoment ? UnitKind.Moment : UnitKind.Force;
    private static readonly string[] ReactionNames = { "Rx", "Ry", "Rz", "Mx", "My", "Mz" };
    /// <summary>
    /// The reaction index is clamped to 0–5 only for the label, so an out-of-range Reaction still
    /// prints.
    /// </summary>
    public string Label => Node != null
        ? $"Reaction {ReactionNames[Math.Max(0, Math.Min(5, Reaction))]} at node {Node.Id}"
        : $"{Force} in member {Member.Id} at {Fraction:0.###} L";
}

public sealed class ChainMember
{
    public Member M { get; private set; }
    public bool Forward { get; private set; }
    public ChainMember(Member m, bool forward) { M = m; Forward = forward; }
}

public sealed class InfluencePoint
{
    public double S { get; private set; }
    public Point3D P { get; private set; }
    public double Value { get; private set; }
    public InfluencePoint(double s, Point3D p, double value)
    { S = s; P = p; Value = value; }
}

public sealed class InfluenceResult
{
    public InfluenceTarget Target;
    public List<ChainMember> Path;
    public List<InfluencePoint> Points { get; } = new();
    public double Length;
    public double AreaPositive;
    public double AreaNegative;
    public double VehicleMax;
    public double VehicleMin;
    public double VehicleMaxAt;
    public double VehicleMinAt;
    public bool VehicleMaxReversed;
    public bool VehicleMinReversed;
    public bool HasVehicle;
    public string Report = "";

    /// <summary>
    /// Ordinate at position s along the chain, read by InfluenceLine.Eta from Points and Length.
    /// </summary>
    public double At(double s) => InfluenceLine.Eta(Points, Length, s);
}
