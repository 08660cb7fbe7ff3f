using System;
using System.Collections.Generic;
using System.Linq;
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;
using Xunit;

namespace SOLLAVIK.Frame3D.Tests.Design;

// Slab design ("design.run" with areas): a concrete slab meshed, analysed and designed by DesignEngine.Run (kN, m).
public class SlabDesignTests
{
    const int Live = 2;                        // the default "L" case, no self-weight

    [Fact]
    public void EdgeColumnPunchesOnAThreeSidedPerimeterWithItsHandWorkedRatio()
    {
        // A 6 × 6 m slab, 200 mm thick, on three 1000 × 1000 mm columns pinned to it: one at the middle of the
        // y = 0 edge, two at the far corners. 1.6 × 10 kN/m² gives 576 kN, and statics give the edge column half.
        var m = new DrawingModel();
        var c30 = new ConcreteMaterial { Id = 2, Name = "Concrete", E = 2.5e7, Nu = 0.2, UnitWeight = 25 };
        m.Materials.Add(c30);
        var col = new RectangleSection { Id = 3, Name = "C1000", MaterialId = 2, B = 1.0, H = 1.0 };
        m.Sections.Add(col);
        var corners = new List<Node>();
        foreach (var (x, y) in new[] { (0.0, 0.0), (6.0, 0.0), (6.0, 6.0), (0.0, 6.0) }) corners.Add(m.AddNode(new Point3D(x, y, 3)));
        AreaElement slab = m.AddArea(corners);
        slab.MaterialId = 2; slab.Thickness = 0.2;
        slab.Loads[Live] = new AreaLoad { Gz = -10 };
        Node edge = m.AddNode(new Point3D(3, 0, 3));
        foreach (Node top in new[] { edge, corners[2], corners[3] })
        {
            Node foot = m.AddNode(new Point3D(top.Position.X, top.Position.Y, 0));
            for (int k = 0; k < 6; k++) foot.Fix[k] = true;
            Member c = m.AddLine(foot, top);
            c.SectionId = col.Id;
            c.ReleaseJ[4] = c.ReleaseJ[5] = true;
        }
        m.ApplyShellSections();
        m.Combinations.Add(new LoadCombination { Id = 1, Name = "1.6L", Type = CombinationType.Strength, Terms = { new CombinationTerm(Live, 1.6) } });

        DesignResults d = DesignEngine.Run(m);

        Assert.True(d.Areas.Single().Supported, d.Areas.Single().NotSupportedReason);
        PunchingCheck p = d.Punching.Single(c => c.Node == edge);
        Assert.All(d.Punching.Where(c => c.Node != edge), c => Assert.Equal("corner", c.Position));
        Assert.Equal("edge", p.Position);
        Assert.Equal(3, p.Sides.Count);
        // d = 200 − 60 (cover) = 140 mm; b0 = 2·(1000 + d/2) + (1000 + d) = 3280 mm;
        // vu = 288 kN/(b0·d), φvc = 0.75·√27.6·0.083·(2 + 30·d/b0) (αs = 30 governs) → 0.6272/1.0728 = 0.585
        Assert.Equal(140, p.D, 6);
        Assert.Equal(3280, p.B0, 6);
        double vu = 288e3 / (3280 * 140), phiVc = 0.75 * Math.Sqrt(27.6) * 0.083 * (2 + 30 * 140 / 3280.0);
        Assert.Equal(vu / phiVc, p.Ratio, 3);
    }

    [Fact]
    public void ASaggingStripNeedsItsSteelInTheBottomLayer()
    {
        // A 6 × 1 m strip, 200 mm thick, on its four corners: 10 kN/m² gives qL²/8 = 45 kN·m/m at midspan.
        var m = new DrawingModel();
        m.Materials.Add(new ConcreteMaterial { Id = 2, Name = "Concrete", E = 2.5e7, Nu = 0, UnitWeight = 25 });
        var corners = new List<Node>();
        foreach (var (x, y) in new[] { (0.0, 0.0), (6.0, 0.0), (6.0, 1.0), (0.0, 1.0) }) corners.Add(m.AddNode(new Point3D(x, y, 3)));
        AreaElement slab = m.AddArea(corners);
        slab.MaterialId = 2; slab.Thickness = 0.2;
        slab.Loads[Live] = new AreaLoad { Gz = -10 };
        foreach (Node n in corners) n.Fix[2] = true;
        corners[0].Fix[0] = corners[0].Fix[1] = corners[3].Fix[0] = corners[1].Fix[1] = true;
        m.ShellMeshSize = 0.5;
        m.ApplyShellSections();
        m.Combinations.Add(new LoadCombination { Id = 1, Name = "L", Type = CombinationType.Strength, Terms = { new CombinationTerm(Live, 1.0) } });

        AreaDesign a = DesignEngine.Run(m).Areas.Single();

        // Top x, top y, bottom x, bottom y: d = 140 mm, Rn = Mu/(0.9·b·d²), ρ = 0.85·f'c/fy·(1 − √(1 − 2Rn/(0.85·f'c))).
        double rn = 45e6 / (0.9 * 1000 * 140 * 140), rho = 0.85 * 27.6 / 420 * (1 - Math.Sqrt(1 - 2 * rn / (0.85 * 27.6)));
        Assert.Equal(0, a.AsMax[0]);
        Assert.Equal(rho * 1000 * 140, a.AsMax[2], 30.0);
    }
}
