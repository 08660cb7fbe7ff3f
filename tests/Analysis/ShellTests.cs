/*
 * Builds a square plate as one area with extra nodes at each mesh step along its edges, meshes it
 * into quad shells and solves it with the frame solver. The test then checks the centre deflection
 * against the plate formula to within 1% and checks that the total vertical reaction equals the
 * whole applied load.
 */
using System;
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using Xunit;
using static SOLLAVIK.Frame3D.Tests.Analysis.Models;

namespace SOLLAVIK.Frame3D.Tests.Analysis;

// Areas meshed into shell elements ("mesh.shells") and solved with the frame.
public class ShellTests
{
    [Fact]
    public void SimplySupportedSquarePlateDeflectsAsTimoshenko()
    {
        // a × a steel plate, t thick, held at nodes along its edges, q downward:
        // w = 0.00406·q·a⁴/D at the centre (ν = 0.3).
        double a = 4, t = 0.1, q = 10, step = 0.5;
        var m = new DrawingModel();
        m.ShellMeshSize = step;
        var corners = new List<Node>();
        foreach (var c in new[] { (0.0, 0.0), (a, 0.0), (a, a), (0.0, a) }) corners.Add(m.AddNode(new Point3D(c.Item1, c.Item2, 0)));
        AreaElement plate = m.AddArea(corners);
        plate.Thickness = t;
        plate.Loads[Live] = new AreaLoad { Gz = -q };
        // With a = 4 and step = 0.5, n = 8, so the loop adds 7 interior nodes on each edge.
        int n = (int)Math.Round(a / step);
        for (int i = 1; i < n; i++)
            foreach (var p in new[] { new Point3D(i * step, 0, 0), new Point3D(a, i * step, 0), new Point3D(i * step, a, 0), new Point3D(0, i * step, 0) })
                m.AddNode(p);
        // At this point m.Nodes holds only the corners and the edge nodes, so only the edges are
        // held in translation and all rotations stay free, which gives the simple support.
        foreach (Node e in m.Nodes) Fix(e, 0, 1, 2);

        // An 8 × 8 mesh of the plate gives 64 quads.
        Assert.Equal(n * n, ShellMesher.Build(m).Quads.Count);
        AnalysisResult r = FrameSolver.Run(m, LiveLoads(m));

        // Each node carries six DOFs, so 6·centre + 2 picks out the vertical displacement of the
        // centre node.
        int centre = r.NodePositions.FindIndex(p => p.DistanceTo(new Point3D(a / 2, a / 2, 0)) < 1e-9);
        double D = E * t * t * t / (12 * (1 - 0.3 * 0.3));
        double w = -0.00406 * q * Math.Pow(a, 4) / D;
        Assert.Equal(w, r.U[6 * centre + 2], Math.Abs(w) * 0.01);
        // The load q·a² = 10·16 = 160 kN must all come back through the supports.
        Assert.Equal(q * a * a, r.ReactionTotal.Z, 6);
    }
}
