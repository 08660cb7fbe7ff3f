using System;
using System.Linq;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using Xunit;
using static SOLLAVIK.Frame3D.Tests.Analysis.Models;

namespace SOLLAVIK.Frame3D.Tests.Analysis;

// The "elf" and "diaphragm" commands.
public class SeismicTests
{
    [Fact]
    public void ElfBaseShearIsCsTimesWeightSpreadByHeight()
    {
        // Dead load 200 kN a floor, hn = 6 m: Ta = 0.0488·6^0.75 = 0.187 s, so Cs = SDS/(R/Ie) =
        // 1/8 and k = 1; the floors take V·3/9 and V·6/9.
        DrawingModel m = ShearFrame(2, 3, 200, 1, holdOutOfPlane: false);
        m.GetLoadCase(1).SelfWeight = 0;
        m.Seismic.AccidentalTorsion = false;

        ElfResult r = EquivalentLateralForce.Generate(m, false);

        Assert.Equal(400, r.W, 9);
        Assert.Equal(0.0488 * Math.Pow(6, 0.75), r.T[0], 9);
        Assert.Equal(400 / 8.0, r.V[0], 9);
        LoadCase x = r.Cases.Single(c => c.Name == "ELF X");
        double Level(double z) => m.Nodes.Where(n => Math.Abs(n.Z - z) < 1e-9).Sum(n => n.LoadOf(x.Id).F[0]);
        Assert.Equal(50.0 / 3, Level(3), 9);
        Assert.Equal(100.0 / 3, Level(6), 9);
        // the generated case is solved like any other: the base takes the whole shear
        AnalysisResult run = FrameSolver.Run(m, LoadSet.ForCase(x));
        Assert.Equal(-50, run.ReactionTotal.X, 6);
    }

    [Fact]
    public void RigidDiaphragmSharesALoadOverTheColumnsAndTwists()
    {
        // Four cantilever columns (3EI/h³ each way) at the corners of a b × b floor tied only by
        // a rigid diaphragm; H in X at the corner (0, 0). The floor moves H/4k and turns by
        // θ = (H·b/2) / (4k·(b/√2)² + 4GJ/h).
        double h = 3, b = 4, H = 10, j = 1e-5;
        var m = NewModel(out int sec, j: j);
        var top = new Node[4];
        for (int i = 0; i < 4; i++)
        {
            Node foot = m.AddNode(new Point3D(b * (i % 2), b * (i / 2), 0));
            Fix(foot, 0, 1, 2, 3, 4, 5);
            top[i] = m.AddNode(new Point3D(b * (i % 2), b * (i / 2), h));
            top[i].Diaphragm = 1;
            Line(m, foot, top[i], sec);
        }
        Assert.Equal(1, DofConstraints.PlaceMasters(m));
        Load(top[0], 0, H);

        AnalysisResult r = FrameSolver.Run(m, LiveLoads(m));

        double k = 3 * E * I / (h * h * h), G = E / 2.6;
        double theta = H * b / 2 / (4 * k * b * b / 2 + 4 * G * j / h);
        Assert.Equal(H / (4 * k) + b / 2 * theta, r.Displacement(top[0]).Ux, 9);
        Assert.Equal(H / (4 * k) - b / 2 * theta, r.Displacement(top[3]).Ux, 9);
        Assert.Equal(theta, r.Displacement(top[3]).Rz, 9);
    }

    [Fact]
    public void SpectrumCaseGivesModalBaseShearOfSingleStorey()
    {
        // One storey, 400 kN: T = 2π·√(m/k) ≈ 0.29 s lies on the plateau, so the one mode in X
        // gives V = W·SDS/(R/Ie) = 400/8, equal to the ELF shear (no scaling).
        DrawingModel m = ShearFrame(1, 3, 400, 1, holdOutOfPlane: true);
        m.GetLoadCase(1).SelfWeight = 0;
        m.Seismic.AccidentalTorsion = false;
        var ex = new LoadCase { Id = 3, Name = "EX", Type = LoadCaseType.Seismic, Spectrum = SpectrumDirection.X };
        m.LoadCases.Add(ex);

        AnalysisResult r = StructuralAnalysis.Run(m, LoadSet.ForCase(ex));

        Assert.True(r.SpectrumOnly);
        double k = 2 * 12 * E * I / 27, mass = 400 / EigenAnalysis.G;
        Assert.Equal(2 * Math.PI * Math.Sqrt(mass / k), r.Spectrum[0].Result.Modes[0].Period, 1e-4);
        Assert.Equal(50, r.SpectrumReaction(m.Nodes[0], 0) + r.SpectrumReaction(m.Nodes[1], 0), 1e-6);
    }

    [Fact]
    public void DiaphragmWhoseFlaggedMasterAnotherFloorClaimsStillCarriesItsLoad()
    {
        // Floor 1 (four columns, master at (0, 0)) and floor 2 (two columns at x = 6) share the
        // level h; floor 2's flagged master at (2, 2) lies in floor 1's extent, so floor 1 takes it.
        // Floor 2 then gets its own master, and H in Y is shared by its two columns.
        double h = 3, H = 10;
        var m = NewModel(out int sec);
        Node Column(double x, double y, int floor)
        {
            Node foot = m.AddNode(new Point3D(x, y, 0));
            Fix(foot, 0, 1, 2, 3, 4, 5);
            Node top = m.AddNode(new Point3D(x, y, h));
            top.Diaphragm = floor;
            Line(m, foot, top, sec);
            return top;
        }
        for (int i = 0; i < 4; i++) Column(4 * (i % 2), 4 * (i / 2), 1).DiaphragmMaster = i == 0;
        Node a = Column(6, 0, 2), b = Column(6, 4, 2);
        Node flagged = m.AddNode(new Point3D(2, 2, h));
        flagged.Diaphragm = 2; flagged.DiaphragmMaster = true;
        Load(a, 1, H);

        AnalysisResult r = FrameSolver.Run(m, LiveLoads(m));

        double k = 3 * E * I / (h * h * h);
        Assert.Equal(H / (2 * k), r.Displacement(a).Uy, 9);
        Assert.Equal(H / (2 * k), r.Displacement(b).Uy, 9);
    }
}
