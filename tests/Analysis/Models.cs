using System;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Tests.Analysis;

// Small steel models (kN, m) built as the drawing tools leave them.
internal static class Models
{
    public const double E = 2.1e8, I = 1e-4;
    public const int Live = 2;                       // the default "L" case, no self-weight

    public static DrawingModel NewModel(out int sec, double a = 0.01, double i = I, double j = 1e-4)
    {
        var m = new DrawingModel();
        var s = new GeneralSection { Id = 2, Name = "G", MaterialId = 1, GeneralA = a, GeneralIx = i, GeneralIy = i, GeneralJ = j };
        m.Sections.Add(s);
        sec = s.Id;
        return m;
    }

    public static Member Line(DrawingModel m, Node a, Node b, int sec)
    {
        var l = m.AddLine(a, b);
        l.SectionId = sec;
        return l;
    }

    public static void Fix(Node n, params int[] dofs) { foreach (int d in dofs) n.Fix[d] = true; }

    public static void Load(Node n, int dof, double v)
    {
        if (!n.Loads.TryGetValue(Live, out var l)) n.Loads[Live] = l = new NodalLoad();
        l.F[dof] = v;
    }

    public static LoadSet LiveLoads(DrawingModel m) => LoadSet.ForCase(m.GetLoadCase(Live));

    public static double Bending(AnalysisElement e, double x) =>
        Math.Max(Math.Abs(e.Force(EndForce.My, x)), Math.Abs(e.Force(EndForce.Mz, x)));

    /// <summary>
    /// A plane frame in XZ, 6 m wide with storeys h high: fixed columns (EI of
    /// <see cref="I"/>, EA large) under beams 10⁴ times stiffer, W at every floor in
    /// <paramref name="loadCase"/>, half at each end.
    /// </summary>
    public static DrawingModel ShearFrame(int storeys, double h, double W, int loadCase, bool holdOutOfPlane)
    {
        var m = NewModel(out int col, a: 1);
        var beam = new GeneralSection { Id = 3, Name = "R", MaterialId = 1, GeneralA = 1, GeneralIx = 1, GeneralIy = 1, GeneralJ = 1 };
        m.Sections.Add(beam);
        Node[] below = { m.AddNode(new Point3D(0, 0, 0)), m.AddNode(new Point3D(6, 0, 0)) };
        foreach (Node n in below) Fix(n, 0, 1, 2, 3, 4, 5);
        for (int s = 1; s <= storeys; s++)
        {
            Node[] floor = { m.AddNode(new Point3D(0, 0, s * h)), m.AddNode(new Point3D(6, 0, s * h)) };
            for (int k = 0; k < 2; k++)
            {
                (floor[k].Loads[loadCase] = new NodalLoad()).F[2] = -W / 2;
                if (holdOutOfPlane) Fix(floor[k], 1);
                Line(m, below[k], floor[k], col);
            }
            Line(m, floor[0], floor[1], beam.Id);
            below = floor;
        }
        return m;
    }
}
