/*
 * The base of the model items drawn between nodes: members (line, arc, spline) and polygons (areas,
 * openings). It carries the id the model hands out, the type name shown in the grid and reports,
 * and the geometry queries (nodes, samples, bounds, distance) that picking, drawing and the copy,
 * move and delete tools work through.
 */
using System.ComponentModel;
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.Model;

/// <summary>A model item on nodes: a member or a polygon (area, opening).</summary>
[TypeConverter(typeof(UnitLabelConverter))]
public abstract class Entity : IModelItem
{
    /// <summary>Set by the model when the entity is added, renumbered or read from a file.</summary>
    [Category("Identity"), ReadOnly(true)]
    public int Id { get; internal set; }

    /// <summary>The class name, e.g. "LineElement" or "AreaElement".</summary>
    [Category("Identity"), ReadOnly(true)]
    public string Type => GetType().Name;

    /// <summary>The nodes the entity is drawn between, in order.</summary>
    [Browsable(false)]
    public abstract IReadOnlyList<Node> Nodes { get; }

    [Browsable(false)]
    public abstract Box3D Bounds { get; }

    /// <summary>Points along the entity for drawing and picking.</summary>
    public abstract List<Point3D> Sample(int segments);

    /// <summary>The shortest distance from a point to the entity.</summary>
    public abstract double DistanceTo(Point3D p);

    /// <summary>Rebinds every use of node <paramref name="o"/> to <paramref name="n"/>.</summary>
    internal abstract void ReplaceNode(Node o, Node n);

    /// <summary>A copy on the nodes the copier maps this entity's nodes to.</summary>
    internal abstract Entity CloneWith(NodeCopier map);

    /// <summary>Called after all of the entity's nodes were moved by <paramref name="f"/>; entities that
    /// keep directions of their own map them here.</summary>
    internal virtual void AfterTransform(PointTransform3D f) { }

    /// <summary>"Line 3", "Area 12", …</summary>
    public override string ToString() => $"{Type.Replace("Element", "")} {Id}";
}
