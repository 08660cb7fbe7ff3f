/*
 * Tests the model layer: saving and opening .sc3d JSON, reading older 2-D files into the XZ plane,
 * undo snapshots, the truss template, load generators, unit factors, mirrored copies, seismic
 * combination signs, member end offsets and the update of stud walls. Each test builds a small
 * DrawingModel, runs one operation and checks values that can be worked by hand, such as the 1.5 m
 * ramp of a 3 m wide area load or a mirror image across x = 0. File tests round-trip through
 * ToJson and LoadJson or through the ModelFile DTO, and check that bad files throw
 * InvalidDataException. Dead and Live are the ids of the default D and L cases, used as keys into
 * the Loads dictionaries.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;
using Xunit;

namespace SOLLAVIK.Frame3D.Tests.Model;

// The model jobs: the .sc3d file, older 2-D files, undo, templates, load generators, and the
// rules they rest on (units, copy through a mirror, combination signs, file errors).
public class ModelTests
{
    const int Dead = 1, Live = 2;   // the default load cases D and L

    [Fact]
    public void SaveAndOpenKeepsNodesMembersLoadsAndCases()
    {
        var m = new DrawingModel();
        Node a = m.AddNode(new Point3D(0, 0, 0)), b = m.AddNode(new Point3D(6, 0, 0)), c = m.AddNode(new Point3D(6, 0, 4));
        a.Support = SupportType.Fixed;
        m.LoadCases.Add(new LoadCase { Id = 3, Name = "W", Type = LoadCaseType.Wind });
        // An allowable combination of 1.0·D plus 0.6 times the wind case with id 3.
        m.Combinations.Add(new LoadCombination { Id = 1, Name = "U1", Type = CombinationType.Allowable,
            Terms = { new CombinationTerm(Dead, 1.0), new CombinationTerm(3, 0.6) } });
        LineElement beam = m.AddLine(a, b);
        beam.Kind = LineElementKind.Truss;
        // A local-axis uniform load plus a point load at a quarter of the length, both in the wind
        // case.
        beam.Loads[3] = new MemberLoad { Wz = -5, Axes = LoadAxes.Local,
            Points = { new MemberPointLoad { Position = 0.25, Pz = -10 } } };
        ArcElement arc = m.AddArc(b, c, 0.25, new Point3D(0, -1, 0));
        // The index initializer sets the X force component to 7.
        c.Loads[Live] = new NodalLoad { F = { [0] = 7 } };
        m.Grid.X.Add(new GridLine("B", 6));

        var copy = new DrawingModel();
        // Round-trips the whole model through its JSON text.
        copy.LoadJson(m.ToJson());

        Assert.Equal(3, copy.Nodes.Count);
        Assert.Equal(new Point3D(6, 0, 4), copy.NodeById(c.Id).Position);
        Assert.Equal(SupportType.Fixed, copy.NodeById(a.Id).Support);
        Assert.Equal(7, copy.NodeById(c.Id).Loads[Live].F[0]);
        var members = copy.Members();
        var line = Assert.IsType<LineElement>(members.Single(x => x.Id == beam.Id));
        Assert.Equal(LineElementKind.Truss, line.Kind);
        Assert.Equal(-5, line.Loads[3].Wz);
        Assert.Equal(LoadAxes.Local, line.Loads[3].Axes);
        Assert.Equal(-10, line.Loads[3].Points.Single().Pz);
        var arc2 = Assert.IsType<ArcElement>(members.Single(x => x.Id == arc.Id));
        Assert.Equal(0.25, arc2.Bulge, 12);
        Assert.Equal(LoadCaseType.Wind, copy.GetLoadCase(3).Type);
        var combo = copy.Combinations.Single();
        Assert.Equal(CombinationType.Allowable, combo.Type);
        Assert.Equal(0.6, combo.FactorOf(3));
        Assert.Equal(6, copy.Grid.X.Single(g => g.Label == "B").Coordinate);
    }

    [Fact]
    public void OpeningAFileWithADanglingNodeOrANewerVersionFails()
    {
        var m = new DrawingModel();
        m.AddLine(m.AddNode(new Point3D(0, 0, 0)), m.AddNode(new Point3D(1, 0, 0)));
        string json = m.ToJson();

        // The replace depends on the JSON being written as "Version": 1 with one space; if that
        // text were absent, nothing would change and no exception would be thrown.
        var newer = json.Replace("\"Version\": 1", "\"Version\": 99");
        Assert.Throws<InvalidDataException>(() => new DrawingModel().LoadJson(newer));
        var dto = ModelFile.ToDto(m);
        // Points the member's second end at node id 42, which the model does not have.
        dto.Members[0].N2 = 42;
        Assert.Throws<InvalidDataException>(() => ModelFile.FromDto(new DrawingModel(), dto));
    }

    [Fact]
    public void AnOlder2DFileImportsIntoTheXZPlane()
    {
        // A version 6 file with 2-D X/Y coordinates and a 2-D load Wy.
        const string json = @"{ ""Version"": 6,
          ""Nodes"": [ { ""Id"": 1, ""X"": 0, ""Y"": 0, ""FixX"": true, ""FixY"": true },
                       { ""Id"": 2, ""X"": 5, ""Y"": 3 } ],
          ""Entities"": [ { ""Id"": 1, ""Type"": ""Line"", ""Nodes"": [1, 2], ""LineKind"": ""Truss"",
                            ""Wy"": -2, ""LoadAxes"": ""Global"" } ] }";
        var m = new DrawingModel();
        m.LoadJson(json);

        Assert.True(m.ImportedFrom2D);
        // 2-D Y becomes Z, so (5,3) comes in at (5,0,3).
        Assert.Equal(new Point3D(5, 0, 3), m.NodeById(2).Position);
        Node n1 = m.NodeById(1);
        // The 2-D supports become FixX and FixZ; the out-of-plane Y translation is fixed as well,
        // while the rotation about Y stays free.
        Assert.True(n1.FixX && n1.FixZ && n1.FixY && !n1.FixRy);
        Member bar = m.Members().Single();
        Assert.Equal(LineElementKind.Truss, bar.Kind);
        MemberLoad load = bar.LoadOf(m.LoadCases[0].Id);
        // The 2-D vertical load Wy = −2 moves to Wz, leaving Wy at zero.
        Assert.Equal(-2, load.Wz, 12);
        Assert.Equal(0, load.Wy, 12);
    }

    [Fact]
    public void UndoAndRedoRestoreTheModel()
    {
        var m = new DrawingModel();
        var undo = new UndoStack(m);
        // The snapshot is taken before the edit and pushed after it; Undo and Redo return true
        // when they had a state to restore.
        string before = undo.Snapshot();
        m.AddLine(m.AddNode(new Point3D(0, 0, 0)), m.AddNode(new Point3D(3, 0, 0)));
        undo.Push(before);

        Assert.True(undo.Undo());
        Assert.Empty(m.Nodes);
        Assert.Empty(m.Members());
        Assert.True(undo.Redo());
        Assert.Equal(2, m.Nodes.Count);
        Assert.Single(m.Members());
    }

    [Fact]
    public void APrattTrussTemplateBuildsItsChordsPostsAndDiagonals()
    {
        var m = new DrawingModel();
        // Span 12 in 4 panels gives panel points every 3 m at depths 0 and 2.
        var made = FrameTemplates.Build(m, new TemplateInput { Kind = TemplateKind.Truss, Pattern = TrussPattern.Pratt, Span = 12, Panels = 4, Depth = 2 });

        Assert.Equal(10, m.Nodes.Count);                       // 5 bottom + 5 top panel points
        // 4 bottom chords, 4 top chords, 5 posts and 4 diagonals, 17 members in all.
        Assert.Equal(4 + 4 + 5 + 4, made.Count);               // chords, posts, diagonals
        Assert.All(made, e => Assert.Equal(LineElementKind.Truss, ((Member)e).Kind));
        // Pratt: the diagonals fall towards the middle.
        var diagonals = made.Cast<Member>().Where(x => x.Group == "Diagonals").ToList();
        // In the end panels the diagonal runs from the top at the support down to the bottom 3 m
        // inwards.
        Assert.Contains(diagonals, d => d.N1.Position == new Point3D(0, 0, 2) && d.N2.Position == new Point3D(3, 0, 0));
        Assert.Contains(diagonals, d => d.N1.Position == new Point3D(9, 0, 0) && d.N2.Position == new Point3D(12, 0, 2));
        Node left = m.FindNode(new Point3D(0, 0, 0), 1e-9), right = m.FindNode(new Point3D(12, 0, 0), 1e-9);
        Assert.True(left.FixX && left.FixZ);
        // A pin at the left end, and a right end free in X but held in Z.
        Assert.True(!right.FixX && right.FixZ);
    }

    [Fact]
    public void TheTwoWayAreaLoadIsATrapezoidWithRampsOfHalfTheWidth()
    {
        var m = new DrawingModel();
        Member beam = m.AddLine(m.AddNode(new Point3D(0, 0, 3)), m.AddNode(new Point3D(6, 0, 3)));

        // A 5 load spread over a 3 wide strip, shared two ways.
        LoadGenerators.AreaLoad(m, new[] { beam }, Live, 5, 3, twoWay: true, projected: false);

        // Patch ends are fractions of the 6 m length: a rising ramp, a flat middle and a falling
        // ramp.
        var p = beam.Loads[Live].Patches;
        Assert.Equal(3, p.Count);
        Assert.Equal(0.25, p[0].End, 12);                      // ramp = b/2 = 1.5 m of 6 m
        // Peak −5 × 3 = −15, downward.
        Assert.Equal(-15, p[1].Wz1, 12);                       // peak q·b
        Assert.Equal(0, p[2].Wz2, 12);
        // At 0.125 (0.75 m) the load is halfway up the 1.5 m ramp: −15 / 2 = −7.5.
        Assert.Equal(-7.5, beam.LoadAtFraction(beam.Loads[Live], 0.125).Z, 9);
    }

    [Fact]
    public void SnowSlopeFactorFallsLinearlyAboveThetaC()
    {
        // The factor is 1 at 20°, 0.5 at 50° with 1.0, and 0 at 75° with 1.2 and true.
        Assert.Equal(1, LoadGenerators.SlopeFactor(20, 1.0, false));
        Assert.Equal(0.5, LoadGenerators.SlopeFactor(50, 1.0, false), 12);
        Assert.Equal(0, LoadGenerators.SlopeFactor(75, 1.2, true));
    }

    [Fact]
    public void UnitsConvertByTheDimensionOfEachKind()
    {
        var kNm = new UnitSystem { Force = ForceUnit.kN, Length = LengthUnit.m };
        var Nmm = new UnitSystem { Force = ForceUnit.N, Length = LengthUnit.mm };
        // m → mm: 1000.
        Assert.Equal(1000, UnitConvert.Factor(kNm, Nmm, UnitKind.Length), 9);
        // kN·m → N·mm: 1000 × 1000 = 1e6.
        Assert.Equal(1e6, UnitConvert.Factor(kNm, Nmm, UnitKind.Moment), 6);
        // kN/m² → N/mm²: 1000 / 1e6 = 1e-3.
        Assert.Equal(1e-3, UnitConvert.Factor(kNm, Nmm, UnitKind.Stress), 12);
        Assert.Equal(1, UnitConvert.Factor(kNm, Nmm, UnitKind.None));
        Assert.Equal("N/mm²", Nmm.Symbol(UnitKind.Stress));
        Assert.Equal("kip·in", new UnitSystem { Force = ForceUnit.kip, Length = LengthUnit.inch }.Symbol(UnitKind.Moment));
    }

    [Fact]
    public void AMirroredCopyReflectsNodesAndTurnsAreasAndArcsOver()
    {
        var m = new DrawingModel();
        Node a = m.AddNode(new Point3D(1, 0, 0)), b = m.AddNode(new Point3D(3, 0, 0)), c = m.AddNode(new Point3D(3, 2, 0));
        AreaElement area = m.AddArea(new[] { a, b, c });
        ArcElement arc = m.AddArc(a, b, 0.25, Point3D.UnitZ);
        a.Loads[Dead] = new NodalLoad { F = { [0] = 4 } };

        // Mirrors across the plane through the origin normal to X, so (1,0,0) maps to (−1,0,0).
        var copies = m.CopyItems(new IModelItem[] { area, arc }, DrawingModel.Mirror(Point3D.Zero, Point3D.UnitX));

        var area2 = copies.OfType<AreaElement>().Single();
        // The copied area lists its nodes in reverse order, so the image of a comes last and
        // FlipNormal is set.
        Assert.Equal(new Point3D(-1, 0, 0), area2.Nodes[area2.Nodes.Count - 1].Position);
        Assert.True(area2.FlipNormal);
        var arc2 = copies.OfType<ArcElement>().Single();
        Assert.Equal(new Point3D(-1, 0, 0), arc2.N1.Position);
        // The arc and the area share one copy of node a.
        Assert.Same(arc2.N1, area2.Nodes[area2.Nodes.Count - 1]);   // one copy per source node
        // The arc's plane normal +Z turns to −Z.
        Assert.Equal(-1, arc2.PlaneNormal.Z, 12);
        // The arc's midpoint keeps its Y value, because the bulge is mirrored together with the
        // chord.
        Assert.Equal(arc.PointAt(0.5).Y, arc2.PointAt(0.5).Y, 9);   // the bulge mirrors with the chord
        // The copied node keeps a's nodal load.
        Assert.Equal(4, arc2.N1.Loads[Dead].F[0]);
        // Three source nodes plus three copies.
        Assert.Equal(6, m.Nodes.Count);
    }

    [Fact]
    public void OnlyResponseSpectrumCasesGetTheNegativeSeismicLines()
    {
        var cases = new List<LoadCase>
        {
            new LoadCase { Id = 1, Name = "D", Type = LoadCaseType.Dead },
            new LoadCase { Id = 2, Name = "E", Type = LoadCaseType.Seismic },
            new LoadCase { Id = 3, Name = "EX", Type = LoadCaseType.Seismic, Spectrum = SpectrumDirection.X },
        };
        // Builds the LRFD combinations from the three cases.
        var combos = LoadCases.Asce7Lrfd(cases);

        // Only the case with a Spectrum direction gets combinations with a negative factor.
        Assert.Contains(combos, k => k.FactorOf(3) < 0);
        Assert.DoesNotContain(combos, k => k.FactorOf(2) < 0);
    }

    [Fact]
    public void EndOffsetsFromTheJointAreHalfTheConnectedMembersSize()
    {
        var m = new DrawingModel();
        // A 0.3 × 0.5 rectangle, with H = 0.5 as the depth.
        m.Sections.Add(new SOLLAVIK.Frame3D.Sections.RectangleSection { Id = 2, Name = "C", MaterialId = 1, B = 0.3, H = 0.5 });
        Node foot = m.AddNode(new Point3D(0, 0, 0)), top = m.AddNode(new Point3D(0, 0, 4)), end = m.AddNode(new Point3D(6, 0, 4));
        Member column = m.AddLine(foot, top);
        column.SectionId = 2;                                   // local y (depth) = global X
        Member beam = m.AddLine(top, end);
        beam.SectionId = 2;                                     // local y (depth) = global Z

        // Two ends share the joint at the top; the foot and the free end of the beam have no other
        // member, so Assign reports 2.
        int ends = EndOffsets.Assign(m, new[] { beam, column }, 0.5);

        Assert.Equal(2, ends);
        // The column's 0.5 depth lies along X, the beam's direction: half of it is 0.25.
        Assert.Equal(0.25, beam.EndOffsetI, 9);                 // half the column depth
        Assert.Equal(0, beam.EndOffsetJ);
        // The beam's 0.5 depth lies along Z, the column's direction: half of it is 0.25.
        Assert.Equal(0.25, column.EndOffsetJ, 9);               // half the beam depth
        Assert.Equal(0.5, column.RigidZoneFactor);
    }

    [Fact]
    public void AnOlder2DFileInMillimetresGivesDeflectionLengthsInMetres()
    {
        const string json = @"{ ""Version"": 6, ""Units"": { ""Force"": ""kN"", ""Length"": ""mm"" },
          ""Nodes"": [ { ""Id"": 1, ""X"": 0, ""Y"": 0 }, { ""Id"": 2, ""X"": 6000, ""Y"": 0 } ],
          ""Entities"": [ { ""Id"": 1, ""Type"": ""Line"", ""Nodes"": [1, 2], ""Design"": { ""Kx"": 1, ""LDefZ"": 6000 } } ] }";
        var m = new DrawingModel();
        m.LoadJson(json);
        // LDefZ 6000 mm is read as 6 m, the unit the model uses for deflection lengths.
        Assert.Equal(6, m.Members().Single().DeflectionLengthZ, 9);
    }

    [Fact]
    public void AStudWallBesideANodeWithinTheToleranceIsKeptOnTheNextUpdate()
    {
        var m = new DrawingModel();
        // EnsureLibraries provides the material used by the stud section and the shell section.
        m.EnsureLibraries();
        // A 30 × 3 wall in the XZ plane.
        AreaElement wall = m.AddArea(new[] { (0.0, 0.0), (30.0, 0.0), (30.0, 3.0), (0.0, 3.0) }.Select(p => m.AddNode(new Point3D(p.Item1, 0, p.Item2))).ToList());
        m.Sections.Add(new RectangleSection { Id = 500, Name = "2x4", B = 0.038, H = 0.089, MaterialId = m.Materials[0].Id });
        m.ShellSections.Add(new ShellSection { Id = 99, Name = "Stud wall", StudWall = true, StudSectionId = 500, MaterialId = m.Materials[0].Id });
        wall.ShellSectionId = 99;
        // 20 µm from the foot of the first field stud (16 in), inside the model tolerance of 3e-5
        m.AddNode(new Point3D(16 * 0.0254 + 2e-5, 0, 0));
        m.ApplyShellSections();
        // Update returns false: the node within tolerance does not make the next update change the
        // wall.
        Assert.False(StudWalls.Update(m));
    }
}
