using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Tests.Analysis;
using Xunit;

namespace SOLLAVIK.Frame3D.Tests.Jobs;

/// <summary>The main window's jobs through the calls its commands make.</summary>
public sealed class JobTests
{
    [Fact]
    public void RunConnectsAFrameBeamAtANodeLyingOnIt()
    {
        // "run" (StructuralAnalysis.RunF5, as MainForm.RunAnalysis calls it): a simply supported
        // beam with a node drawn onto its middle and P there; a frame member connects at the
        // nodes lying on it, so the node deflects P·L³/(48EI) with no truss-bar warning.
        DrawingModel m = Models.NewModel(out int sec);
        Node a = m.AddNode(new Point3D(0, 0, 0)), b = m.AddNode(new Point3D(6, 0, 0));
        Models.Line(m, a, b, sec);
        Node mid = m.AddNode(new Point3D(3, 0, 0));
        Models.Fix(a, 0, 1, 2, 3);
        Models.Fix(b, 1, 2);
        Models.Load(mid, 2, -10);

        using ResultStore store = StructuralAnalysis.RunF5(m, null);
        int live = Enumerable.Range(0, store.Count).First(i => store.Title(i) == "L");
        AnalysisResult r = store[live];

        Assert.Empty(r.Warnings);
        Assert.Equal(-10 * 6 * 6 * 6 / (48 * Models.E * Models.I), r.Displacement(mid).Uz, 9);
    }
}
