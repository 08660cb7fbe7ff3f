/*
 * Drives the canvas tools inside a real 800×600 WinForms form by sending synthetic mouse events to
 * the active tool. The click pixels come from projecting points of the XZ work plane, and the
 * tests then inspect the model that results. xUnit builds a new instance for each test, so every
 * test gets a fresh form, canvas and model, and Dispose closes the form afterwards. Tools that
 * open a modal dialog are driven through OnOpen, which fills in the dialog from a timer while the
 * tool's call blocks. Static settings and Mono's key state that a test changes are put back in
 * finally blocks.
 */
using System.Drawing;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Tools;
using SOLLAVIK.Frame3D.UI;
using SOLLAVIK.Frame3D.View;
using Xunit;

namespace SOLLAVIK.Frame3D.Tests.Tools;

/// <summary>The canvas tools driven through the canvas's own picking and tool members, looking at the work plane.</summary>
[Collection("WinForms")]
public sealed class ToolTests : IDisposable
{
    private readonly Form _host;
    private readonly DrawingCanvas _c;

    public ToolTests()
    {
        // The form is placed at a fixed location, shown and pumped with DoEvents before the camera
        // is set up.
        _host = new Form { ClientSize = new Size(800, 600), StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
        _c = new DrawingCanvas { Dock = DockStyle.Fill };
        _host.Controls.Add(_c);
        _host.Show();
        Application.DoEvents();
        // The model's first work plane is the front elevation XZ: look at it straight on.
        _c.SetStandardView(StandardView.Front);
        // The fitted box spans x and z from −1 to 6 at y = 0, with a margin of 40, so the
        // work-plane points the tests click lie inside the view.
        _c.Camera.Fit(new Box3D(new Point3D(-1, 0, -1), new Point3D(6, 0, 6)), 40);
    }

    public void Dispose() => _host.Dispose();

    /// <summary>The pixel of a point (x, 0, z) of the work plane.</summary>
    private Point Screen(double x, double z)
    {
        ScreenPoint s = _c.Camera.Project(new Point3D(x, 0, z));
        // Mouse events take integer pixels, so the projected point is rounded to the nearest one.
        return new Point((int)Math.Round(s.X), (int)Math.Round(s.Y));
    }

    private void Click(Point p)
    {
        var e = new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0);
        // A move comes first, as with a real mouse, so the tool sees the pointer at p before the
        // press and release.
        _c.Tool.OnMouseMove(e);
        _c.Tool.OnMouseDown(e);
        _c.Tool.OnMouseUp(e);
    }

    [Fact]
    public void LineToolMakesOneMemberBetweenSnappedPointsAsOneUndoStep()
    {
        _c.Tool = new LineTool(_c);
        Click(Screen(0, 0));
        Point end = Screen(4, 2);
        // The click lands 3 pixels right of and 2 pixels above (4, 2), and the member's end is
        // still expected exactly at (4, 0, 2).
        Click(new Point(end.X + 3, end.Y - 2));          // off the grid point by a few pixels: snaps onto it

        Member m = Assert.Single(_c.Model.Members());
        Assert.Equal("(0, 0, 0) (4, 0, 2)", $"{P(m.N1.Position)} {P(m.N2.Position)}");
        // One undo removes the member, so creating the line counts as a single undo step.
        _c.DoUndo();
        Assert.Empty(_c.Model.Members());
    }

    [Fact]
    public void ShiftLocksTheEndPointAlongThePlaneAxis()
    {
        _c.Tool = new LineTool(_c);
        Click(Screen(0, 0));
        // Mono reads the held keys from its X11 keyboard's key state table.
        var keyboard = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11")!
            .GetField("Keyboard", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)!.GetValue(null)!;
        var keys = (byte[])keyboard.GetType()
            .GetField("key_state_table", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.GetValue(keyboard)!;
        // Setting the high bit in the Shift entry makes Shift read as held, and the finally clears
        // it so later tests see it released.
        keys[(int)Keys.ShiftKey] = 0x80;
        try { Click(Screen(4, 1.3)); }
        finally { keys[(int)Keys.ShiftKey] = 0; }

        Member m = Assert.Single(_c.Model.Members());
        // With Shift held, the click at (4, 1.3) gives an end of (4, 0, 0): the z offset is
        // dropped and the end is locked along the plane's X axis.
        Assert.Equal("(0, 0, 0) (4, 0, 0)", $"{P(m.N1.Position)} {P(m.N2.Position)}");
    }

    [Fact]
    public void EscapeCancelsTheStartedLineAndAsksForSelect()
    {
        bool exit = false;
        _c.ExitToolRequested += (s, e) => exit = true;
        _c.Tool = new LineTool(_c);
        Click(Screen(1, 1));
        // Escape after the first click must raise ExitToolRequested and drop the started point, so
        // the next click starts a new line instead of finishing one.
        _c.Escape();
        Assert.True(exit);
        Click(Screen(4, 1));                              // a new start, not the end of a line
        Assert.Empty(_c.Model.Members());
    }

    [Fact]
    public void SupportToolSetsTheChosenRestraintOnTheClickedNode()
    {
        Node n = _c.Model.GetOrCreateConnectedNode(new Point3D(2, 0, 2));
        Node other = _c.Model.GetOrCreateConnectedNode(new Point3D(4, 0, 2));
        // AssignSettings.Support is static, so it is saved here and restored even if the click
        // throws.
        SupportType was = AssignSettings.Support;
        try
        {
            AssignSettings.Support = SupportType.Pinned;
            _c.Tool = new SupportTool(_c);
            Click(Screen(2, 2));
        }
        finally { AssignSettings.Support = was; }
        // Pinned fixes the first three restraint entries and frees the last three, and the node
        // that was not clicked stays unsupported.
        Assert.Equal(new[] { true, true, true, false, false, false }, n.Fix);
        Assert.False(other.HasSupport);
        _c.DoUndo();
        // After undo, the node at (2, 0, 2), found again by position, has no support.
        Assert.False(_c.Model.Nodes.First(x => x.Position.DistanceTo(new Point3D(2, 0, 2)) < 1e-9).HasSupport);
    }

    [Fact]
    public void CopyToolMakesTheTypedNumberOfCopiesAtTheTypedSpacing()
    {
        Node a = _c.Model.GetOrCreateConnectedNode(new Point3D(0, 0, 0));
        Node b = _c.Model.GetOrCreateConnectedNode(new Point3D(2, 0, 0));
        Member m = _c.Model.AddLine(a, b);
        _c.Selection.Add(m);
        var tool = new CopyTool(_c);
        _c.Tool = tool;

        // The typed values go into the Move/Copy dialog the tool opens.
        OnOpen<MoveForm>(mf =>
        {
            // Spacing (0, 1.5, 0) is typed in display units, with three copies.
            Find<TextBox>(mf, "d1Box").Text = "0";
            Find<TextBox>(mf, "d2Box").Text = "1.5";
            Find<TextBox>(mf, "d3Box").Text = "0";
            Find<NumericUpDown>(mf, "copiesBox").Value = 3;
            ((Button)mf.AcceptButton).PerformClick();
        }, () => tool.Configure(_host, true));

        var ys = new List<double>();
        foreach (Member x in _c.Model.Members()) ys.Add(Math.Round(x.N1.Position.Y, 9));
        ys.Sort();
        // The typed 1.5 is converted from display units to model length. The original at y = 0
        // plus three copies give offsets of 0, 1, 2 and 3 steps.
        double step = DisplayUnits.In(1.5, UnitKind.Length);
        Assert.Equal(new[] { 0, step, 2 * step, 3 * step }, ys.ToArray());
    }

    [Fact]
    public void MirrorPickLineReflectsTheSelectionAboutTheTwoClickedPoints()
    {
        // The view is refitted out to x = 13 so that the mirrored members, which end up at x = 8
        // to 12, stay on screen.
        _c.Camera.Fit(new Box3D(new Point3D(-1, 0, -1), new Point3D(13, 0, 5)), 40);
        foreach (double z in new[] { 0.0, 2.0 })
            _c.Selection.Add(_c.Model.AddLine(_c.Model.GetOrCreateConnectedNode(new Point3D(0, 0, z)),
                                              _c.Model.GetOrCreateConnectedNode(new Point3D(4, 0, z))));
        var tool = new MirrorTool(_c);
        _c.Tool = tool;

        // Pressing the pick button must make Configure return true, and the two clicks that follow
        // define the mirror line x = 6.
        Assert.True(OnOpen<MirrorForm>(f => Find<Button>(f, "pickButton").PerformClick(), () => tool.Configure(_host, true)));
        Click(Screen(6, 0));
        Click(Screen(6, 4));

        var xs = _c.Model.Members().SelectMany(m => new[] { m.N1.Position.X, m.N2.Position.X }).Select(x => Math.Round(x, 9)).Distinct().OrderBy(x => x);
        // Reflection about x = 6 maps 0 to 12 and 4 to 8, and only two members remain.
        Assert.Equal(new[] { 8.0, 12.0 }, xs.ToArray());  // moved, not kept: the originals at 0-4 are gone
        Assert.Equal(2, _c.Model.Members().Count);
    }

    [Fact]
    public void DivideShellCutByLineSplitsTheSelectedAreaInTwo()
    {
        Node[] corners = new[] { new Point3D(0, 0, 0), new Point3D(4, 0, 0), new Point3D(4, 0, 3), new Point3D(0, 0, 3) }
            .Select(p => _c.Model.GetOrCreateConnectedNode(p)).ToArray();
        _c.Selection.Add(_c.Model.AddArea(corners));
        var tool = new DivideShellTool(_c);
        _c.Tool = tool;

        Assert.True(OnOpen<DivideShellForm>(f => Find<Button>(f, "pickButton").PerformClick(), () => tool.Configure(_host, true)));
        // The cut runs along x = 2, from below the 4×3 area to above it, so it crosses both
        // horizontal edges and leaves two halves 2 wide.
        Click(Screen(2, -1));
        Click(Screen(2, 4));

        var widths = _c.Model.Areas().Select(a => a.Nodes.Max(n => n.Position.X) - a.Nodes.Min(n => n.Position.X)).OrderBy(w => w);
        Assert.Equal(new[] { 2.0, 2.0 }, widths.Select(w => Math.Round(w, 9)).ToArray());
    }

    /// <summary>Runs <paramref name="open"/>, which shows a modal <typeparamref name="TForm"/>, and does <paramref name="act"/> on it.</summary>
    private static bool OnOpen<TForm>(Action<TForm> act, Func<bool> open) where TForm : Form
    {
        // A WinForms timer ticks on the UI thread, so its ticks still fire inside the modal loop
        // while open() is blocked. On the first tick that finds a TForm, the timer is stopped
        // before act runs, so act runs only once.
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            foreach (Form f in Application.OpenForms)
                if (f is TForm form)
                {
                    timer.Stop();
                    act(form);
                    return;
                }
        };
        timer.Start();
        return open();
    }

    /// <summary>
    /// Formats with at most three decimals and no trailing zeros, so 4.0 prints as "4".
    /// </summary>
    private static string P(Point3D p) => $"({p.X:0.###}, {p.Y:0.###}, {p.Z:0.###})";

    /// <summary>
    /// Searches all nested children by name and casts the first match, and indexing [0] throws
    /// IndexOutOfRangeException if nothing matches.
    /// </summary>
    private static T Find<T>(Control root, string name) where T : Control =>
        (T)root.Controls.Find(name, true)[0];
}
