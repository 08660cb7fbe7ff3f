using System;
using System.Linq;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;
using Xunit;
using static SOLLAVIK.Frame3D.Tests.Analysis.Models;

namespace SOLLAVIK.Frame3D.Tests.Analysis;

// Textbook checks of the static, eigen and influence solvers on small steel models (kN, m).
public class SolverTests
{
    [Fact]
    public void CantileverTipLoadGivesPL3Over3EIAndPLAtTheRoot()
    {
        var m = NewModel(out int sec);
        Node a = m.AddNode(new Point3D(0, 0, 0)), b = m.AddNode(new Point3D(4, 0, 0));
        Line(m, a, b, sec);
        Fix(a, 0, 1, 2, 3, 4, 5);
        Load(b, 2, -10);

        AnalysisResult r = FrameSolver.Run(m, LiveLoads(m));

        Assert.Equal(-10 * 64 / (3 * E * I), r.Displacement(b).Uz, 9);
        Assert.Equal(10, r.Reactions[a].Fz, 6);
        Assert.Equal(40, Math.Abs(r.Reactions[a].My), 6);
        AnalysisElement root = r.Elements.OrderBy(e => e.T0).First();
        Assert.Equal(40, Bending(root, 0), 6);
    }

    [Fact]
    public void SimplySupportedBeamUnderUniformLoadGivesTextbookMidspanValues()
    {
        var m = NewModel(out int sec);
        double L = 6, q = -12;
        Node a = m.AddNode(new Point3D(0, 0, 0)), c = m.AddNode(new Point3D(L / 2, 0, 0)), b = m.AddNode(new Point3D(L, 0, 0));
        foreach (var mem in new[] { Line(m, a, c, sec), Line(m, c, b, sec) })
            mem.Loads[Live] = new MemberLoad { Wz = q };
        Fix(a, 0, 1, 2, 3);
        Fix(b, 1, 2);

        AnalysisResult r = FrameSolver.Run(m, LiveLoads(m));

        Assert.Equal(5 * q * Math.Pow(L, 4) / (384 * E * I), r.Displacement(c).Uz, 9);
        Assert.Equal(-q * L / 2, r.Reactions[a].Fz, 6);
        Assert.Equal(-q * L / 2, r.Reactions[b].Fz, 6);
        AnalysisElement mid = r.Elements.Where(e => e.Nj == r.NodeIndex[c]).Single();
        Assert.Equal(-q * L * L / 8, Bending(mid, mid.L), 6);
    }

    [Fact]
    public void SecondOrderAmplifiesSwayAndBucklesAbovePcr()
    {
        // A cantilever column under P and a small lateral load: the sway grows by about
        // 1/(1 − P/Pcr) with Pcr = π²EI/(4L²); above Pcr the analysis reports buckling.
        double L = 3, pcr = Math.PI * Math.PI * E * I / (4 * L * L);
        AnalysisResult Solve(double p, bool pDelta)
        {
            var m = NewModel(out int sec);
            Node a = m.AddNode(new Point3D(0, 0, 0)), b = m.AddNode(new Point3D(0, 0, L));
            Line(m, a, b, sec);
            Fix(a, 0, 1, 2, 3, 4, 5);
            Load(b, 2, -p);
            Load(b, 0, 1);
            return FrameSolver.Run(m, LiveLoads(m), new AnalysisOptions { PDelta = pDelta, ConsistentGeometric = true, MinPieces = 8 });
        }
        double first = Solve(0.5 * pcr, false).U[6];
        double second = Solve(0.5 * pcr, true).U[6];
        Assert.Equal(L * L * L / (3 * E * I), first, 9);
        Assert.InRange(second / first, 1.9, 2.1);
        var ex = Assert.Throws<AnalysisException>(() => Solve(1.3 * pcr, true));
        Assert.Contains("buckles", ex.Message);
    }

    [Fact]
    public void CompressedTensionOnlyBarIsSwitchedOff()
    {
        // Two tension-only bars hold a node from both sides; pulled in +X, the bar behind it
        // shortens and drops out, so the other alone takes P: u = P·L/(EA).
        var m = NewModel(out int sec);
        Node left = m.AddNode(new Point3D(-3, 0, 0)), mid = m.AddNode(new Point3D(0, 0, 0)), right = m.AddNode(new Point3D(3, 0, 0));
        Member pull = Line(m, left, mid, sec), push = Line(m, mid, right, sec);
        foreach (Member b in new[] { pull, push }) { b.Kind = LineElementKind.Truss; b.TensionOnly = true; }
        Fix(left, 0, 1, 2);
        Fix(right, 0, 1, 2);
        Fix(mid, 1, 2);
        Load(mid, 0, 10);

        AnalysisResult r = FrameSolver.Run(m, LiveLoads(m));

        Assert.Equal(new[] { push }, r.TensionOff);
        Assert.Equal(10 * 3 / (E * 0.01), r.Displacement(mid).Ux, 9);
    }

    [Fact]
    public void MechanismEndsInAnalysisException()
    {
        // Pinned at both ends with nothing holding the twist about the beam axis.
        var m = NewModel(out int sec);
        Node a = m.AddNode(new Point3D(0, 0, 0)), b = m.AddNode(new Point3D(5, 0, 0));
        Line(m, a, b, sec).Loads[Live] = new MemberLoad { Wz = -5 };
        Fix(a, 0, 1, 2);
        Fix(b, 1, 2);

        var ex = Assert.Throws<AnalysisException>(() => FrameSolver.Run(m, LiveLoads(m)));
        Assert.Contains("unstable", ex.Message);
    }

    [Fact]
    public void TwoStoreyShearFramePeriodMatchesHandValue()
    {
        // A plane frame (held out of its plane): fixed columns (12EI/h³ each, two a storey) under
        // rigid beams, 200 kN a floor as mass. Equal floors: ω1² = (3 − √5)/2 · k/m.
        double h = 3, W = 200;
        DrawingModel m = ShearFrame(2, h, W, Live, holdOutOfPlane: true);

        EigenResult er = EigenAnalysis.Modal(m, LiveLoads(m), 2, horizontalOnly: true);

        double k = 2 * 12 * E * I / (h * h * h), mass = W / EigenAnalysis.G;
        double t1 = 2 * Math.PI / Math.Sqrt((3 - Math.Sqrt(5)) / 2 * k / mass);
        Assert.Equal(2 * mass, er.MassTotal, 6);
        Assert.Equal(t1, er.Modes[0].Period, t1 * 0.002);
    }

    [Fact]
    public void PinnedColumnBucklesAtEulerLoad()
    {
        double L = 5, P = 100;
        var m = NewModel(out int sec);
        Node a = m.AddNode(new Point3D(0, 0, 0)), b = m.AddNode(new Point3D(0, 0, L));
        Line(m, a, b, sec);
        Fix(a, 0, 1, 2, 5);
        Fix(b, 0, 1);
        Load(b, 2, -P);

        EigenResult er = EigenAnalysis.Buckling(m, LiveLoads(m), 1);

        double euler = Math.PI * Math.PI * E * I / (L * L);
        Assert.Equal(euler / P, er.Modes[0].Value, euler / P * 0.005);
    }

    [Fact]
    public void InfluenceLineOfMidspanMomentPeaksAtQuarterSpan()
    {
        double L = 8;
        var m = NewModel(out int sec);
        Node a = m.AddNode(new Point3D(0, 0, 0)), b = m.AddNode(new Point3D(L, 0, 0));
        Member beam = Line(m, a, b, sec);
        Fix(a, 0, 1, 2, 3);
        Fix(b, 1, 2);
        var path = InfluenceLine.Chain(new[] { beam });
        // A horizontal member has its local y up, so its vertical bending is Mz.
        var target = new InfluenceTarget { Member = beam, Fraction = 0.5, Force = EndForce.Mz };

        InfluenceResult r = InfluenceLine.Compute(m, path, target, null, null, 0);

        Assert.Equal(L, r.Length, 9);
        Assert.Equal(L / 4, Math.Abs(r.At(L / 2)), 6);
        Assert.Equal(L / 8, Math.Abs(r.At(L / 4)), 6);
        Assert.Equal(0, r.At(0), 6);
    }
}
