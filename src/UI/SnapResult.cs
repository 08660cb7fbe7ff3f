/*
 * Holds one immutable snap candidate: the world point, the node hit or null, and the kind of snap.
 */
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.View;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>A snap candidate: the snapped world point, the node hit (if any)
/// and the kind of snap.</summary>
public struct SnapResult
{
    private readonly Point3D _world;
    private readonly Node? _node;
    private readonly SnapKind _kind;
    private readonly string? _label;

    /// <summary>
    /// The label defaults to null, so GridLabel is null unless a caller passes one.
    /// </summary>
    public SnapResult(Point3D world, Node? node, SnapKind kind, string? label = null)
    {
        _world = world;
        _node = node;
        _kind = kind;
        _label = label;
    }

    public Point3D World => _world;
    public Node? Node => _node;
    public SnapKind Kind => _kind;

    /// <summary>Optional label shown with the snap.</summary>
    public string? GridLabel => _label;
}

/// <summary>What a snap caught; None (the default) means the pointer snapped to nothing.</summary>
public enum SnapKind
{
    None,
    Node,
    Midpoint,
    GridIntersection,
    GridLine,
    OnMember,
    Grid,
    Plane,
}
