/*
 * Tests the exchange formats by building a small portal frame, writing it out through SAP2000
 * text, a SAF workbook, DXF or STAAD input, reading it into a fresh DrawingModel and checking with
 * AssertPortal that nodes, members, section, supports and loads came back. Other tests run
 * StructuralAnalysis.RunF5 or DesignEngine.Run on the portal and check the results workbook, the
 * exchange JSON and the HTML design sheets against the computed values. Every test builds its own
 * models, and the readers always get a new DrawingModel, so one failure cannot leak into another
 * test. The last test checks that each rejected file raises FormatException and leaves the target
 * model with no nodes or members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.IO;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;
using Xunit;

namespace SOLLAVIK.Frame3D.Tests.IO;

// The exchange commands of the main window (import/export DXF, SAP2000, SAF, STAAD.Pro, the results
// workbook, the exchange JSON and the member sheet), each run the way its command calls it.
public class ExchangeTests
{
    /// <summary>
    /// Used as the key into the Loads dictionaries of nodes and members; combinations below use 1
    /// for the D case, which the portal leaves unloaded.
    /// </summary>
    const int Live = 2;                       // the default "L" case

    // A 5 m × 3 m portal in XZ (kN, m): feet fixed, the default IPE 300, 10 kN/m down on the beam
    // and 5 kN sideways at the top left, both in L.
    static DrawingModel Portal()
    {
        var m = new DrawingModel();
        Node a = m.AddNode(new Point3D(0, 0, 0)), b = m.AddNode(new Point3D(0, 0, 3)),
             c = m.AddNode(new Point3D(5, 0, 3)), d = m.AddNode(new Point3D(5, 0, 0));
        // Each of the three members takes the model's first section.
        foreach (var (p, q) in new[] { (a, b), (b, c), (c, d) }) m.AddLine(p, q).SectionId = m.Sections[0].Id;
        // All six degrees of freedom are fixed at both feet.
        for (int i = 0; i < 6; i++) { a.Fix[i] = true; d.Fix[i] = true; }
        // Index 1 is the beam b–c, the second line added.
        m.Members()[1].Loads[Live] = new MemberLoad { Wz = -10 };
        // The NodalLoad has to exist before its force array can be set; F[0] is the X component.
        b.Loads[Live] = new NodalLoad();
        b.Loads[Live].F[0] = 5;
        return m;
    }

    /// <summary>
    /// Finds the node within 1e-6 of the position; Single also fails when a read-back creates
    /// duplicate nodes there.
    /// </summary>
    static Node At(DrawingModel m, double x, double y, double z) =>
        m.Nodes.Single(n => (n.Position - new Point3D(x, y, z)).Length < 1e-6);

    /// <summary>
    /// Accepts either member direction, since a reader may swap the ends; Single fails if the
    /// member is missing or doubled.
    /// </summary>
    static Member Between(DrawingModel m, Node p, Node q) =>
        m.Members().Single(e => e.N1 == p && e.N2 == q || e.N1 == q && e.N2 == p);

    // What a read-back portal must keep: its nodes, members, section, supports and loads.
    static void AssertPortal(DrawingModel back)
    {
        Assert.Equal(4, back.Nodes.Count);
        Assert.Equal(3, back.Members().Count);
        Node a = At(back, 0, 0, 0), b = At(back, 0, 0, 3), c = At(back, 5, 0, 3), d = At(back, 5, 0, 0);
        Member beam = Between(back, b, c);
        // These calls assert on their own through Single; their results are not needed.
        Between(back, a, b); Between(back, c, d);
        // the IPE 300 by name (a name the library knows may bring the library's properties)
        foreach (Member e in back.Members())
        {
            Section s = back.GetSection(e.SectionId);
            // Spaces are removed so that both "IPE 300" and "IPE300" pass.
            Assert.Equal("IPE300", s.Name.Replace(" ", ""));
            Assert.Equal(0.3, Section.HOf(s), 6);
        }
        Assert.All(new[] { a, d }, n => Assert.All(n.Fix, f => Assert.True(f)));
        Assert.All(new[] { b, c }, n => Assert.All(n.Fix, f => Assert.False(f)));

        // The case is found by name because the reader may give it a different id.
        LoadCase live = back.LoadCases.Single(l => l.Name == "L");
        Assert.Equal(5, b.LoadOf(live.Id).F[0], 6);
        List<DistributedPatch> w = beam.LoadOf(live.Id).AllPatches();
        // Patch Start and End are fractions of the length, so a uniform −10 kN/m summed as
        // intensity × fraction gives −10 whether it comes back as one patch or several; checking
        // both W1 and W2 rules out a ramp that only averages to −10.
        Assert.Equal(-10, w.Sum(p => p.W1.Z * (p.End - p.Start)), 6);
        Assert.Equal(-10, w.Sum(p => p.W2.Z * (p.End - p.Start)), 6);
    }

    [Fact]
    public void Sap2000ExportReadsBackAsTheSameModel()
    {
        var back = new DrawingModel();
        // Export returns the file text, which is fed straight into Import.
        ExchangeResult r = Sap2000.Import(back, Sap2000.Export(Portal()));
        Assert.Equal(3, r.Members);
        AssertPortal(back);
    }

    [Fact]
    public void SafWorkbookReadsBackAsTheSameModel()
    {
        using var file = new MemoryStream();
        Saf.Export(Portal(), file);
        // The stream has to be rewound after writing, or Import would start reading at its end.
        file.Position = 0;
        var back = new DrawingModel();
        ExchangeResult r = Saf.Import(back, file);
        Assert.Equal(3, r.Members);
        AssertPortal(back);
    }

    [Fact]
    public void AFlippedAreaKeepsItsNormalAndPressureThroughSap2000AndSaf()
    {
        var m = new DrawingModel();
        // A 4 × 3 rectangle in the plane z = 0, corners counter-clockwise seen from +Z.
        AreaElement a = m.AddArea(new[] { (0, 0), (4, 0), (4, 3), (0, 3) }.Select(c => m.AddNode(new Point3D(c.Item1, c.Item2, 0))).ToList());
        a.FlipNormal = true;
        a.Loads[Live] = new AreaLoad { Pressure = -2 };
        var sap = new DrawingModel();
        Sap2000.Import(sap, Sap2000.Export(m));
        using var file = new MemoryStream();
        Saf.Export(m, file);
        file.Position = 0;
        var saf = new DrawingModel();
        Saf.Import(saf, file);
        // Both read-backs must keep the flipped normal and the −2 pressure in case L.
        foreach (DrawingModel back in new[] { sap, saf })
        {
            AreaElement b = Assert.Single(back.Areas());
            // Only the Z component of the normal is compared, which is the part the flip reverses.
            Assert.Equal(a.LocalAxes.Ez.Z, b.LocalAxes.Ez.Z, 6);
            Assert.Equal(-2, b.LoadOf(back.LoadCases.Single(l => l.Name == "L").Id).Pressure, 6);
        }
    }

    [Fact]
    public void StaadFileWithYUpComesInWithZUp()
    {
        // The STAAD deck has Y vertical (joint 2 at y = 3) and loads the beam along GY;
        // AssertPortal expects nodes at z = 3 and the load along Z, so the import has to swap the
        // axes.
        const string std = @"STAAD SPACE
UNIT METER KN
JOINT COORDINATES
1 0 0 0; 2 0 3 0; 3 5 3 0; 4 5 0 0;
MEMBER INCIDENCES
1 1 2; 2 2 3; 3 3 4;
MEMBER PROPERTY EUROPEAN
1 TO 3 TABLE ST IPE300
CONSTANTS
MATERIAL STEEL ALL
SUPPORTS
1 4 FIXED
LOAD 1 LOADTYPE Live TITLE L
JOINT LOAD
2 FX 5
MEMBER LOAD
2 UNI GY -10
PERFORM ANALYSIS
FINISH
";
        // as the import command does with a fresh document
        var back = new DrawingModel();
        // Clear before the import and EnsureLibraries after it, in the same order as the import
        // command.
        back.Clear();
        Staad.Import(back, std);
        back.EnsureLibraries();
        AssertPortal(back);
    }

    [Fact]
    public void StaadJointGroupsNameNoMemberAndConstantsByNameTakeThatMaterialsValue()
    {
        const string std = @"STAAD SPACE
UNIT METER KN
JOINT COORDINATES
1 0 0 0; 2 0 3 0; 3 5 3 0; 4 5 0 0;
MEMBER INCIDENCES
1 1 2; 2 2 3; 3 3 4;
START GROUP DEFINITION
JOINT
_BASE 1 4
MEMBER
_BEAM 2
END GROUP DEFINITION
MEMBER PROPERTY EUROPEAN
1 TO 3 TABLE ST IPE300
CONSTANTS
E STEEL ALL
SUPPORTS
_BASE FIXED
FINISH
";
        var back = new DrawingModel();
        back.Clear();
        Staad.Import(back, std);
        // The joint group _BASE gives no member a group, so members 1 and 3 stay with an empty
        // group; _BEAM reaches member 2 without its leading underscore.
        Assert.Equal(new[] { "", "BEAM", "" }, back.Members().OrderBy(x => x.Id).Select(x => x.Group));
        // With METER and KN, 205e6 kN/m² is the steel material's 205 GPa.
        Assert.Equal(205e6, back.MaterialOf(back.Members().First()).E, 0);
    }

    [Fact]
    public void DxfKeepsItsUnitAndPutsAFlatDrawingIntoTheChosenPlane()
    {
        // The millimetre unit written into the header is what FileUnits reads back.
        string text = Dxf.Export(Portal(), DxfUnit.Millimetres);
        Assert.Equal(DxfUnit.Millimetres, Dxf.FileUnits(text));
        // another program's file names its unit by the $INSUNITS code (4 = millimetres, 2 = feet)
        Assert.Equal(DxfUnit.Feet, Dxf.FileUnits("0\nSECTION\n2\nHEADER\n9\n$INSUNITS\n70\n2\n0\nENDSEC\n0\nEOF\n"));
        var back = new DrawingModel();
        // Reading in the same unit brings the portal back in metres, so At finds the corners at 3
        // m and 5 m.
        DxfImportResult r = Dxf.Import(back, text, new DxfImportOptions { Unit = DxfUnit.Millimetres });
        Assert.Equal(3, r.Members.Count);
        Assert.Equal(4, r.Nodes);
        Node b = At(back, 0, 0, 3), c = At(back, 5, 0, 3);
        Between(back, At(back, 0, 0, 0), b); Between(back, b, c); Between(back, c, At(back, 5, 0, 0));

        // the same frame drawn flat (height along drawing Y), read as a front elevation
        var flat = new DrawingModel();
        // The flat frame lies in z = 0 with its height along drawing Y.
        flat.AddLine(flat.AddNode(new Point3D(0, 0, 0)), flat.AddNode(new Point3D(0, 3, 0)));
        flat.AddLine(flat.AddNode(new Point3D(5, 3, 0)), flat.AddNode(new Point3D(5, 0, 0)));
        var front = new DrawingModel();
        // FrontXZ turns drawing Y into model Z, so (0,3,0) comes in as (0,0,3).
        Dxf.Import(front, Dxf.Export(flat, DxfUnit.Metres), new DxfImportOptions { Unit = DxfUnit.Metres, Plane = DxfPlane.FrontXZ });
        Between(front, At(front, 0, 0, 0), At(front, 0, 0, 3));
        Between(front, At(front, 5, 0, 3), At(front, 5, 0, 0));
    }

    [Fact]
    public void ResultsWorkbookIsAZipWithTheExpectedSheets()
    {
        DrawingModel m = Portal();
        m.Combinations.Add(new LoadCombination { Id = 1, Name = "1.6L", Terms = { new CombinationTerm(Live, 1.6) } });
        m.Combinations.Add(new LoadCombination { Id = 2, Name = "1.2D+1.6L", Terms = { new CombinationTerm(1, 1.2), new CombinationTerm(Live, 1.6) } });
        using ResultStore store = StructuralAnalysis.RunF5(m, null);
        // Mode shapes are left out; the load cases, combinations and any envelopes remain.
        IReadOnlyList<AnalysisResult> sets = store.Subset(i => !store.IsModeShape(i));
        using var file = new MemoryStream();
        // An .xlsx file is a zip of XML parts, so the test reads the saved stream back with
        // ZipArchive.
        ResultsExport.Workbook(m, sets, "Portal").Save(file);

        file.Position = 0;
        using var zip = new ZipArchive(file, ZipArchiveMode.Read);
        XNamespace ns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        // The null-forgiving operator makes a missing part throw and fail the test.
        XDocument Part(string path) { using var s = zip.GetEntry(path)!.Open(); return XDocument.Load(s); }
        var names = Part("xl/workbook.xml").Descendants(ns + "sheet").Select(s => (string)s.Attribute("name")).ToList();
        Assert.Equal(new[] { "Info", "Nodes", "Members", "Displacements", "Reactions", "Member forces", "Env strength" }, names);
        // header, then 11 stations of each of the 3 members for each single result (D, L and the two combinations)
        int singles = sets.Count(s => s.Envelope == null);
        // D, L and the two combinations; envelope sets carry a non-null Envelope and are not
        // counted.
        Assert.Equal(4, singles);
        // sheet6 is the sixth sheet, "Member forces": one header plus 4 results × 3 members ×
        // Stations rows, 1 + 4·3·11 = 133 rows with 11 stations.
        Assert.Equal(1 + singles * 3 * ResultsExport.Stations, Part("xl/worksheets/sheet6.xml").Descendants(ns + "row").Count());
        Assert.NotNull(zip.GetEntry("[Content_Types].xml"));
    }

    [Fact]
    public void ExchangeJsonCarriesTheModelAndTheResults()
    {
        DrawingModel m = Portal();
        using ResultStore store = StructuralAnalysis.RunF5(m, null);
        var sets = store.Subset(i => !store.IsModeShape(i));
        using var doc = System.Text.Json.JsonDocument.Parse(ResultsExport.ExchangeJson(m, sets));
        var root = doc.RootElement;
        Assert.Equal(4, root.GetProperty("nodes").GetArrayLength());
        Assert.Equal(3, root.GetProperty("members").GetArrayLength());
        // The member's A matches the section area, so section properties are written with each
        // member.
        Assert.Equal(m.Sections[0].A, root.GetProperty("members")[0].GetProperty("A").GetDouble(), 9);
        var live = root.GetProperty("loadCases").EnumerateArray().Single(c => c.GetProperty("name").GetString() == "L");
        // force[0] is the X component of the 5 kN load at node b.
        Assert.Equal(5, live.GetProperty("nodal")[0].GetProperty("force")[0].GetDouble());
        // w1[2] is the Z component of the first distributed patch on the beam, the only loaded
        // member.
        Assert.Equal(-10, live.GetProperty("member")[0].GetProperty("distributed")[0].GetProperty("w1")[2].GetDouble());
        // One results entry for each non-envelope set.
        Assert.Equal(sets.Count(s => s.Envelope == null), root.GetProperty("results").GetArrayLength());
    }

    [Fact]
    public void MemberSheetDocumentsTheDesignOfTheMember()
    {
        DrawingModel m = Portal();
        m.Combinations.Add(new LoadCombination { Id = 1, Name = "1.6L", Terms = { new CombinationTerm(Live, 1.6) } });
        DesignResults d = DesignEngine.Run(m);
        Member beam = m.Members()[1];
        string html = MemberSheet.Build(m, d, beam, "Portal");
        Assert.StartsWith("<!DOCTYPE html>", html);
        Assert.Contains(m.Sections[0].Name, html);
        Assert.Contains("<svg", html);
        // &#179; is the HTML character reference for a superscript 3, so the sheet shows the unit
        // weight 78.5 kN/m³.
        Assert.Contains("78.5 kN/m&#179;", html);
        // Formatted with the invariant culture so the decimal point matches the sheet on any
        // machine.
        Assert.Contains(d.Of(beam)!.MaxRatio.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture), html);
    }

    [Fact]
    public void BasePlateConnectionAndBraceSheetsShowTheirDesigns()
    {
        DrawingModel m = Portal();
        m.Combinations.Add(new LoadCombination { Id = 1, Name = "1.6L", Terms = { new CombinationTerm(Live, 1.6) } });
        Node a = At(m, 0, 0, 0), b = At(m, 0, 0, 3), c = At(m, 5, 0, 3);
        // The brace runs diagonally from the left foot a to the top right corner c.
        Member beam = Between(m, b, c), brace = m.AddLine(a, c);
        brace.SectionId = m.Sections[0].Id;
        // The beam and the brace get their own roles; the two remaining members become columns.
        foreach (Member e in m.Members()) e.DesignRole = e == beam ? MemberRole.Beam : e == brace ? MemberRole.Brace : MemberRole.Column;
        m.BasePlates.Add(BasePlateDesigner.Suggest(m, a));
        m.Connections.Add(new BeamConnection { MemberId = beam.Id, NodeId = b.Id, Type = ShearConnectionType.ShearTab });
        m.BraceConnections.Add(new BraceConnection { MemberId = brace.Id, NodeId = c.Id });
        DesignResults d = DesignEngine.Run(m);

        // Formats a ratio with three decimals, the way the sheets are expected to print it.
        string R(double r) => r.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);
        // Single asserts that exactly one design of each kind was produced.
        BasePlateDesign plate = d.BasePlates.Single();
        ConnectionDesign tab = d.Connections.Single();
        BraceConnectionDesign gusset = d.BraceConnections.Single();
        string plateSheet = BasePlateSheet.Build(m, d, plate, "Portal");
        Assert.Contains("Base plate – node " + a.Id, plateSheet);
        Assert.Contains(R(plate.MaxRatio), plateSheet);
        Assert.Contains("<svg", plateSheet);
        string tabSheet = ConnectionSheet.Build(m, d, tab, "Portal");
        Assert.Contains("Connection – " + tab.Name, tabSheet);
        Assert.Contains("Shear tab", tabSheet);
        Assert.Contains(R(tab.MaxRatio), tabSheet);
        string gussetSheet = BraceSheet.Build(m, d, gusset, "Portal");
        Assert.Contains("Brace connection – " + gusset.Name, gussetSheet);
        Assert.Contains(R(gusset.MaxRatio), gussetSheet);
    }

    [Fact]
    public void UnreadableFilesAreReportedAndLeaveTheModelAlone()
    {
        var m = new DrawingModel();
        // Each reader's error message names the format it failed to read.
        Assert.Contains("SAP2000", Assert.Throws<FormatException>(() => Sap2000.Import(m, "not a model")).Message);
        Assert.Contains("STAAD", Assert.Throws<FormatException>(() => Staad.Import(m, "not a model")).Message);
        // Plain ASCII bytes are not a zip archive, so the SAF reader rejects them.
        Assert.Throws<FormatException>(() => Saf.Import(m, new MemoryStream(Encoding.ASCII.GetBytes("not a workbook"))));
        // a workbook without the SAF point sheet
        var wb = new XlsxWriter();
        wb.AddSheet("Sheet1", new List<object[]> { new object[] { "a", 1.0 } });
        using var file = new MemoryStream();
        wb.Save(file);
        file.Position = 0;
        Assert.Contains("StructuralPointConnection", Assert.Throws<FormatException>(() => Saf.Import(m, file)).Message);
        // After all four failed imports the model still has no nodes and no members.
        Assert.Empty(m.Nodes);
        Assert.Empty(m.Members());
    }
}
