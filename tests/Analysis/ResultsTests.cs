/*
 * Runs a 4 m cantilever through the run command. It is fixed at a and carries a 10 kN downward tip
 * load in the live case. The test checks the five stored results and the envelope, then reopens
 * the file against the unchanged model and against an edited one.
 */
using System.IO;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using Xunit;
using static SOLLAVIK.Frame3D.Tests.Analysis.Models;

namespace SOLLAVIK.Frame3D.Tests.Analysis;

// The "run" command: every load set into the results store, the combinations' envelope, and the
// results file beside the model.
public class ResultsTests
{
    [Fact]
    public void RunSolvesEverySetEnvelopesCombinationsAndReopensFromTheResultsFile()
    {
        var m = NewModel(out int sec);
        Node a = m.AddNode(new Point3D(0, 0, 0)), b = m.AddNode(new Point3D(4, 0, 0));
        Line(m, a, b, sec);
        Fix(a, 0, 1, 2, 3, 4, 5);
        // Dof 2 is the vertical force, so this puts a 10 kN downward load at the tip in the Live
        // case.
        Load(b, 2, -10);
        m.Combinations.Add(new LoadCombination { Id = 1, Name = "C1", Terms = { new CombinationTerm(1, 1.2), new CombinationTerm(Live, 1.6) } });
        m.Combinations.Add(new LoadCombination { Id = 2, Name = "C2", Terms = { new CombinationTerm(1, 1.4) } });
        string json = m.ToJson();
        string path = Path.Combine(Path.GetTempPath(), "analysis-test-" + System.Guid.NewGuid().ToString("N") + ".sc3r");
        try
        {
            using (ResultStore store = StructuralAnalysis.RunF5(m, null, path))
            {
                // D, L, C1, C2 and the envelope of the two strength combinations
                Assert.Equal(5, store.Count);
                Assert.Equal("C1", store.Title(2));
                // Index 4 is the envelope. Its Max and Min for the reaction at a must match the
                // larger and smaller of the C1 and C2 reactions.
                AnalysisResult env = store[4];
                double fz1 = store[2].Reactions[a].Fz, fz2 = store[3].Reactions[a].Fz;
                Assert.Equal(System.Math.Max(fz1, fz2), env.Envelope!.Reactions[a].Max[2], 9);
                Assert.Equal(System.Math.Min(fz1, fz2), env.Envelope.Reactions[a].Min[2], 9);
                // Finish stores the model JSON and the selected title "C1". Open later returns
                // that title as selected and checks the JSON against the model it is given.
                store.Finish(json, "C1");
            }
            using ResultStore? back = ResultStore.Open(path, m, json, out string? selected, out string? message);
            Assert.Null(message);
            Assert.Equal("C1", selected);
            Assert.Equal(5, back!.Count);
            // The reaction is linear in the loads. It is 1.6 × 10 = 16 kN from the tip load, plus
            // 1.2 times store index 0's reaction. The 1.2 × 0 term stands for case 1 carrying no
            // tip load.
            Assert.Equal(1.2 * 0 + 1.6 * 10 + 1.2 * back[0].Reactions[a].Fz, back[2].Reactions[a].Fz, 6);
            // This is the tip deflection P·L³/(3EI) with P = 16 kN and L = 4 m, so L³ = 64.
            // Subtracting 1.2 times index 0's deflection leaves only the live part.
            Assert.Equal(-16 * 64 / (3 * E * I), back[2].Displacement(b).Uz - 1.2 * back[0].Displacement(b).Uz, 9);

            // Moving a node changes the model JSON, so the stored results no longer match and Open
            // gives null with a message.
            m.Nodes[1].X = 5;
            Assert.Null(ResultStore.Open(path, m, m.ToJson(), out _, out message));
            Assert.Contains("another version of the model", message);
        }
        finally { File.Delete(path); }
    }
}
