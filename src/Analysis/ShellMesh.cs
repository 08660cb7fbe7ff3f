/*
 * Holds the shell mesh as plain data. Positions lists node coordinates, and each MeshQuad gives
 * four indices into it plus its source area, which ShellElement.BuildAll reads to build one
 * element per quad.
 */
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Analysis;

/// <summary>One mesh quad (4 node indices) and the area it came from.</summary>
public sealed class MeshQuad
{
    public AreaElement Area;
    /// <summary>
    /// Indices into ShellMesh.Positions; ShellElement also uses them as global node numbers, with
    /// DOFs at 6·index + d.
    /// </summary>
    public int[] Nodes = new int[4];
}

/// <summary>The finite element mesh of a system: quads, node positions and ownership bookkeeping.</summary>
public sealed class ShellMesh
{
    public List<Point3D> Positions;
    public readonly List<MeshQuad> Quads = new List<MeshQuad>();
    public readonly Dictionary<int, AreaElement> Owner = new Dictionary<int, AreaElement>();
    public readonly List<string> Warnings = new List<string>();
    public readonly HashSet<int> Orphans = new HashSet<int>();
    public readonly Dictionary<long, int> EdgeDivisions = new Dictionary<long, int>();
}
