/*
 * Runs the design jobs end to end on small models built in code. Helpers add a fixed-end tie or
 * cantilever, set nodal loads in the Live case and add a single combination. DesignEngine.Run then
 * analyses and designs the model. Each test compares the resulting member, base-plate or
 * connection checks, or the report text, with hand-worked ratios. Every test builds its own
 * DrawingModel, so the tests share no state beyond the constant case id.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;
using Xunit;

namespace SOLLAVIK.Frame3D.Tests.Design;

// The design jobs run as the program runs them: DesignEngine.Run on small steel models (kN, m,
// the default steel Fy = 345 MPa, Fu = 450 MPa and its IPE 300), checked against hand-worked ratios.
public class DesignTests
{
    /// <summary>
    /// Load and Combination both key on this id, so the nodal loads and the combination term refer
    /// to the same case.
    /// </summary>
    const int Live = 2;                        // the default "L" case, no self-weight

    /// <summary>
    /// Adds a combination with id 1. ASD uses a factor of 1.0 and switches the model to allowable
    /// design; otherwise the factor is 1.6, so a 100 kN tie load is designed for 160 kN, the 160e3
    /// N in the expectations below.
    /// </summary>
    static void Combination(DrawingModel m, bool asd)
    {
        if (asd) m.SteelMethod = SteelDesignMethod.Asd;
        m.Combinations.Add(new LoadCombination
        {
            Id = 1, Name = asd ? "L" : "1.6L", Type = asd ? CombinationType.Allowable : CombinationType.Strength,
            Terms = { new CombinationTerm(Live, asd ? 1.0 : 1.6) }
        });
    }

    /// <summary>
    /// Creates the Live nodal load on first use and then sets a single component. A repeated dof
    /// overwrites its value, while different dofs accumulate in the same F array, as in the torsion
    /// test.
    /// </summary>
    static void Load(Node n, int dof, double v)
    {
        if (!n.Loads.TryGetValue(Live, out var l)) n.Loads[Live] = l = new NodalLoad();
        l.F[dof] = v;
    }

    // A 3 m tie along x, fixed at its start and pulled by p (kN) at its end.
    static Member Tie(DrawingModel m, double y, double p)
    {
        // The y offset gives each tie its own nodes, so two ties in one model stay independent.
        Node a = m.AddNode(new Point3D(0, y, 0)), b = m.AddNode(new Point3D(3, y, 0));
        Member t = m.AddLine(a, b);
        t.SectionId = m.Sections[0].Id;
        // Node a is fully fixed and b is free, with p along the member axis, so the tie carries
        // pure tension equal to p.
        for (int d = 0; d < 6; d++) a.Fix[d] = true;
        Load(b, 0, p);
        return t;
    }

    /// <summary>
    /// Area is in mm² so that newtons divided by MPa·mm² give a dimensionless ratio, e.g. 160e3 /
    /// (0.9·345·A).
    /// </summary>
    static double Area(DrawingModel m, Section s) => ShapeData.From(s, m.Units).A;   // mm²

    [Theory]
    [InlineData(SteelDesignCode.Aisc360)]
    [InlineData(SteelDesignCode.Ecp205_2007)]
    [InlineData(SteelDesignCode.Ecp205_2001)]
    public void TensionCheckOfEachSteelCodeMatchesTheHandWorkedRatio(SteelDesignCode code)
    {
        var m = new DrawingModel { SteelCode = code };
        Tie(m, 0, 100);
        // Only ECP 205-2001 is run as allowable stress; the other two codes use the 1.6 strength
        // combination.
        Combination(m, code == SteelDesignCode.Ecp205_2001);
        double A = Area(m, m.Sections[0]);
        // gross yielding governs each: φ·Fy·Ag (LRFD), or the allowable 0.58·Fy (ECP 205-2001)
        double expected = code switch
        {
            SteelDesignCode.Ecp205_2007 => 160e3 / (0.85 * 345 * A),
            SteelDesignCode.Ecp205_2001 => 100e3 / A / (0.58 * 345),
            _ => 160e3 / (0.90 * 345 * A)
        };

        DesignResults d = DesignEngine.Run(m);

        MemberDesign md = d.Members.Single();
        // The reason is passed as the message, so an unsupported member reports why.
        Assert.True(md.Supported, md.NotSupportedReason);
        Assert.Equal(expected, md.Checks.Single(c => c.Name == "Tension").Ratio, 3);
        Assert.True(md.Passes);
    }

    [Fact]
    public void OverloadedMemberIsReportedFailingAndTheReportListsEveryMember()
    {
        var m = new DrawingModel();
        // The heavy tie is factored to 4000 kN; against the IPE 300 capacity of about 1670 kN its
        // ratio is roughly 2.4.
        Member light = Tie(m, 0, 100), heavy = Tie(m, 5, 2500);
        Combination(m, false);

        DesignResults d = DesignEngine.Run(m);
        string html = DesignReport.Build(m, d, "test", null!);

        MemberDesign ok = d.Of(light)!, bad = d.Of(heavy)!;
        Assert.True(ok.Passes);
        Assert.False(bad.Passes);
        Assert.Equal("FAILS", bad.Status);
        Assert.Equal("Tension", bad.Governing!.Name);
        Assert.Equal(4000e3 / (0.9 * 345 * Area(m, m.Sections[0])), bad.MaxRatio, 3);
        foreach (MemberDesign md in new[] { ok, bad })
            Assert.Contains(md.MaxRatio.ToString("0.000", CultureInfo.InvariantCulture), html);
        Assert.Contains("FAILS", html);
    }

    [Fact]
    public void TheReportDrawsTheForcesOfTheCombinationThatGovernsATaperedMember()
    {
        // A 4 m cantilever tapering from IPE 400 to IPE 300 under a tip load, in a small and a large combination.
        var m = new DrawingModel();
        // The library's IPE 400 becomes section 10, in the same material as the default section.
        Section ipe = m.Sections[0], big = SectionLibrary.Find("IPE 400").ToSection(10, ipe.MaterialId);
        m.Sections.Add(big);
        // The taper runs from IPE 400 at the fixed start to IPE 300 at the free tip.
        m.Sections.Add(new TaperedSection { Id = 11, Name = "T", MaterialId = ipe.MaterialId, TaperStartId = big.Id, TaperEndId = ipe.Id });
        Node a = m.AddNode(new Point3D(0, 0, 0)), b = m.AddNode(new Point3D(4, 0, 0));
        m.AddLine(a, b).SectionId = 11;
        for (int k = 0; k < 6; k++) a.Fix[k] = true;
        Load(b, 2, -10);
        // The factors 0.1 and 5 put 1 kN and 50 kN at the tip, so "large" must govern.
        m.Combinations.Add(new LoadCombination { Id = 1, Name = "small", Type = CombinationType.Strength, Terms = { new CombinationTerm(Live, 0.1) } });
        m.Combinations.Add(new LoadCombination { Id = 2, Name = "large", Type = CombinationType.Strength, Terms = { new CombinationTerm(Live, 5) } });
        m.ResolveTapers();
        DesignResults d = DesignEngine.Run(m);

        string? drawn = null;
        // The callback keeps the title of the first result it is asked to draw (??= leaves it
        // unchanged afterwards) and returns a 4 × 4 bitmap.
        DesignReport.Build(m, d, "test", (v, r, c, x) => { drawn ??= r?.Title; return new System.Drawing.Bitmap(4, 4); });

        // The governing combination text begins with the combination name followed by " @ ".
        Assert.StartsWith("large @ ", d.Members.Single().Governing!.Combination);
        Assert.Equal("large", drawn);
    }

    [Fact]
    public void AutoSizeMovesAFailingTieToAHeavierSectionThatPasses()
    {
        var m = new DrawingModel();
        Member t = Tie(m, 0, 1400);             // IPE 300: 2240 kN against φPn ≈ 1670 kN
        Combination(m, false);
        // Using the family of IPE 300 makes AutoSize search among that family's sections.
        string family = SectionLibrary.All.First(s => s.Name == "IPE 300").Family;
        double before = Area(m, m.GetSection(t.SectionId));
        Assert.False(DesignEngine.Run(m).Of(t)!.Passes);

        // AutoSize changes the tie's SectionId in the model itself, which is what the area check
        // and the fresh design run below observe.
        AutoSizeResult r = AutoSize.Run(m, new() { new MemberGroup("ties", new() { t }) }, new AutoSizeOptions { Family = family });

        Assert.True(r.Groups.Single().Passes, r.Report);
        Assert.True(Area(m, m.GetSection(t.SectionId)) > before);
        Assert.True(DesignEngine.Run(m).Of(t)!.Passes);
    }

    [Fact]
    public void BasePlateUnderAxialLoadIsGovernedByTheHandWorkedConcreteBearing()
    {
        var m = new DrawingModel();
        Node a = m.AddNode(new Point3D(0, 0, 0)), top = m.AddNode(new Point3D(0, 0, 3));
        Member col = m.AddLine(a, top);
        col.SectionId = m.Sections[0].Id;
        for (int k = 0; k < 6; k++) a.Fix[k] = true;
        Load(top, 2, -1500);
        Combination(m, false);
        BasePlate bp = BasePlateDesigner.Suggest(m, a);
        // Zeroing the pedestal dimensions makes the bearing area A2 equal to the plate area, so
        // the confinement factor drops out.
        bp.PedestalN = bp.PedestalB = 0;        // A2 = A1
        m.BasePlates.Add(bp);

        DesignResults d = DesignEngine.Run(m);

        BasePlateDesign b = d.BasePlates.Single();
        Assert.True(b.Supported, b.NotSupportedReason);
        // fp = Pu/(B·N) against φc·0.85·f'c (AISC J8, φc = 0.65)
        double fp = 2400e3 / (bp.B * bp.N);
        DesignCheck bearing = b.Checks.First(c => c.Name.StartsWith("Concrete bearing", StringComparison.Ordinal));
        Assert.Equal(fp / (0.65 * 0.85 * bp.Concrete), bearing.Ratio, 3);
        // Informational checks never govern: the governing check must be the very object with the
        // largest ratio among the others.
        Assert.Same(b.Checks.Where(c => !c.Informational).OrderByDescending(c => c.Ratio).First(), b.Governing);
    }

    [Fact]
    public void EndPlateConnectionGivesItsGoverningCheckAndFailsUnderALargeMoment()
    {
        // The beam cantilevers 4 m from the column top, so the factored connection moment is
        // 1.6·4·tipLoad, which is 32 kN·m for 5 and 1280 kN·m for 200.
        ConnectionDesign Design(double tipLoad)
        {
            var m = new DrawingModel();
            Node a = m.AddNode(new Point3D(0, 0, 0)), top = m.AddNode(new Point3D(0, 0, 4)), tip = m.AddNode(new Point3D(4, 0, 4));
            Member col = m.AddLine(a, top), beam = m.AddLine(top, tip);
            col.SectionId = beam.SectionId = m.Sections[0].Id;
            for (int k = 0; k < 6; k++) a.Fix[k] = true;
            Load(tip, 2, -tipLoad);
            Combination(m, false);
            m.Connections.Add(new BeamConnection { MemberId = beam.Id, NodeId = top.Id, Type = ShearConnectionType.MomentEndPlate, LegColumn = 200, BoltRowPitch = "90", Thickness = 25 });
            return DesignEngine.Run(m).Connections.Single();
        }

        ConnectionDesign small = Design(5), large = Design(200);

        Assert.True(small.Supported, small.NotSupportedReason);
        Assert.NotNull(small.Governing);
        Assert.True(small.Passes);
        Assert.False(large.Passes);
        Assert.True(large.Governing!.Ratio > 1);
        // MaxRatio is the largest ratio among the non-informational checks.
        Assert.Equal(large.Checks.Where(c => !c.Informational).Max(c => c.Ratio), large.MaxRatio);
    }

    // A 3 m cantilever along x of section s, fixed at its start; returns its tip.
    static Node Cantilever(DrawingModel m, Section s)
    {
        // The section's id, name and material are overwritten, so each test passes a fresh
        // section. Because the id is fixed at 10, only one cantilever fits in a model.
        s.Id = 10; s.Name = "S"; s.MaterialId = m.Sections[0].MaterialId;
        m.Sections.Add(s);
        Node a = m.AddNode(new Point3D(0, 0, 0)), b = m.AddNode(new Point3D(3, 0, 0));
        m.AddLine(a, b).SectionId = s.Id;
        for (int d = 0; d < 6; d++) a.Fix[d] = true;
        return b;
    }

    [Fact]
    public void HssBeamWithTorqueOverAFifthOfTcGetsTheTorsionInteraction()
    {
        var m = new DrawingModel();
        Node tip = Cantilever(m, new TubeSection { B = 0.2, H = 0.2, T = 0.006 });
        Load(tip, 2, -10);
        // The torque factored by 1.6 is 48 kN·m, and the tip load gives 16 kN of shear.
        Load(tip, 3, 30);                       // torque: Tr = 48 kN·m > 0.2·Tc
        Combination(m, false);

        var checks = DesignEngine.Run(m).Members.Single().Checks;

        // one moment, no axial force: H1 is not listed, H3-6 is (Pr/Pc + Mr/Mc) + (Vr/Vc + Tr/Tc)²
        double Ratio(string name) => checks.Single(c => c.Name == name).Ratio;
        Assert.DoesNotContain(checks, c => c.Name == "Axial + flexure");
        // The combined ratio is rebuilt from the listed ratios to 6 places, so every term must
        // come from the same checks.
        Assert.Equal(Ratio("Flexure (major, Mz)") + Math.Pow(Ratio("Shear (Vy)") + Ratio("Torsion"), 2), Ratio("Combined with torsion"), 6);
    }

    [Fact]
    public void WeldedIShapeWebInShearTakesPhi090()
    {
        var m = new DrawingModel();
        Node tip = Cantilever(m, new IShapeSection { H = 0.3, B = 0.15, Tf = 0.0107, Tw = 0.0071 });   // welded (built-up)
        Load(tip, 2, -50);
        Combination(m, false);

        // The factored tip shear is 1.6·50 = 80 kN, resisted by the web area 300 × 7.1 mm².
        var shear = DesignEngine.Run(m).Members.Single().Checks.Single(c => c.Name == "Shear (Vy)");

        // h/tw = 39: Cv1 = 1, but φv = 0.90, the 1.0 of G2.1(a) being for rolled shapes only
        Assert.Equal(80e3 / (0.9 * 0.6 * 345 * 300 * 7.1), shear.Ratio, 3);
    }

    [Fact]
    public void BasePlateBendsMoreUnderAMinorAxisMomentThanUnderItsAxialLoadAlone()
    {
        double Bending(double my)
        {
            var m = new DrawingModel();
            Node a = m.AddNode(new Point3D(0, 0, 0)), top = m.AddNode(new Point3D(0, 0, 3));
            m.AddLine(a, top).SectionId = m.Sections[0].Id;
            for (int k = 0; k < 6; k++) a.Fix[k] = true;
            Load(top, 2, -1000);
            Load(top, 3, my);                   // minor-axis moment only: the major axis stays concentric
            Combination(m, false);
            m.BasePlates.Add(BasePlateDesigner.Suggest(m, a));
            return DesignEngine.Run(m).BasePlates.Single().Checks.Single(c => c.Name == "Plate bending (bearing side)").Ratio;
        }

        // The 20 kN·m moment must raise the plate-bending ratio by more than 10%.
        Assert.True(Bending(20) > 1.1 * Bending(0));
    }

    [Fact]
    public void AluminumChannelBentAboutItsMinorAxisTakesTheWholeFlangeAsItsOutstand()
    {
        var m = new DrawingModel();
        Node tip = Cantilever(m, new ChannelSection { H = 0.2, B = 0.1, Tf = 0.004, Tw = 0.006 });
        // Standard materials are added first so that an aluminum material exists; section 10 is
        // then switched to it.
        m.AddStandardMaterials();
        m.Sections.Single(s => s.Id == 10).MaterialId = m.Materials.First(x => x.Type == MaterialType.Aluminum).Id;
        // An axial push plus a small transverse load produce both the Compression check and the
        // minor-axis flexure check.
        Load(tip, 0, -5);
        Load(tip, 1, 0.5);
        Combination(m, false);

        var checks = DesignEngine.Run(m).Members.Single().Checks;

        // the flange b = bf − tw = 94 mm (b/t = 23.5) buckles at the same stress in compression and in minor-axis bending
        string axial = checks.Single(c => c.Name == "Compression").Steps.Single(t => t.StartsWith("Flange:", StringComparison.Ordinal));
        string local = checks.Single(c => c.Name == "Flexure (minor, My)").Steps.Single(t => t.StartsWith("Local buckling", StringComparison.Ordinal));
        // The Fc values are compared as text up to the next space, so their printed formatting
        // must match as well.
        Assert.Equal(Regex.Match(axial, "Fc = ([^ ]+)").Groups[1].Value, Regex.Match(local, "flange Fc = ([^ ]+)").Groups[1].Value);
    }

    [Fact]
    public void EcpEndPlateColumnFlangeFittingHalvesThePitchBelowTheTopBolt()
    {
        var m = new DrawingModel { SteelCode = SteelDesignCode.Ecp205 };
        Node a = m.AddNode(new Point3D(0, 0, 0)), top = m.AddNode(new Point3D(0, 0, 4)), tip = m.AddNode(new Point3D(4, 0, 4));
        Member col = m.AddLine(a, top), beam = m.AddLine(top, tip);
        col.SectionId = beam.SectionId = m.Sections[0].Id;
        for (int k = 0; k < 6; k++) a.Fix[k] = true;
        Load(tip, 2, -50);
        Combination(m, false);
        // two rows 60 mm apart on each extension: 255, 195, −195, −255
        m.Connections.Add(new BeamConnection { MemberId = beam.Id, NodeId = top.Id, Type = ShearConnectionType.MomentEndPlate, LegColumn = 200,
            ExtensionTop = 150, ExtensionBottom = 150, BoltRows = "2 2 2 2", BoltRowSpacing = "60 390 60", BoltRowPitch = "90", Thickness = 25 });

        DesignCheck flange = DesignEngine.Run(m).Connections.Single().Checks.Single(c => c.Name == "Column flange (fitting)");

        // the top bolt, held by the column web (b = 26.45 mm): p = 1.75b + 60/2 = 76.29 mm
        string fit = flange.Steps.Single(t => t.Contains("Bolt at"));
        // These assertions read the step text, so the coordinates and the two-decimal formatting
        // are part of what is tested.
        Assert.Contains("Bolt at (255,", fit);
        Assert.Contains("b = 26.45 mm", fit);
        Assert.Contains("p = 76.29 mm", fit);
    }
}
