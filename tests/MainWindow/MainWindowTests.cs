/*
 * UI tests that create and show a real MainForm, pump its messages with Application.DoEvents and
 * drive it through command ids with ExecuteCommand, IsCommandChecked and IsCommandEnabled, or
 * through ribbon controls found in its control tree. xUnit makes a new instance of the class for
 * each test, so every test gets a fresh window from the constructor, and Dispose closes it
 * afterwards. The "WinForms" collection keeps these tests from running in parallel with other
 * tests in that collection. Most tests act on the active document's canvas and then read the
 * command state back from the window.
 */
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Tools;
using SOLLAVIK.Frame3D.UI;
using Xunit;

namespace SOLLAVIK.Frame3D.Tests.MainWindow;

/// <summary>The main window as the program starts it (behind the licence check): created, shown, driven by command ids.</summary>
[Collection("WinForms")]
public sealed class MainWindowTests : IDisposable
{
    /// <summary>
    /// One window per test instance, created in the constructor and disposed in Dispose.
    /// </summary>
    private readonly MainForm _form;

    public MainWindowTests()
    {
        _form = new MainForm();
        _form.Show();
        // Processes queued messages so the window's startup work has run before a test looks at
        // its MDI children.
        Application.DoEvents();
    }

    public void Dispose() => _form.Dispose();

    /// <summary>
    /// The active MDI child, read again on each use.
    /// </summary>
    private DocumentForm ActiveDoc => (DocumentForm)_form.ActiveMdiChild;

    [Fact]
    public void OpensWithOneBlankDocument()
    {
        DocumentForm doc = Assert.IsType<DocumentForm>(Assert.Single(_form.MdiChildren));
        Assert.True(doc.IsPristine);
        Assert.Same(doc, _form.ActiveMdiChild);
    }

    [Fact]
    public void OpensTheModelFilesGivenAtTheStart()
    {
        var model = new SOLLAVIK.Frame3D.Model.DrawingModel();
        model.GetOrCreateConnectedNode(new Point3D(1, 0, 3));
        // A Guid makes the temporary file name unique, so separate runs do not collide.
        string path = Path.Combine(Path.GetTempPath(), "mainwindow-start-" + Guid.NewGuid().ToString("N") + ".sc3d");
        File.WriteAllText(path, model.ToJson());
        try
        {
            // StartupFiles is set before Show.
            using var form = new MainForm { StartupFiles = new[] { path } };
            form.Show();
            Application.DoEvents();
            // The blank document made at the start is reused for the file.
            DocumentForm doc = Assert.IsType<DocumentForm>(Assert.Single(form.MdiChildren));
            Assert.Equal(path, doc.FilePath);
            // The one node added on the model before it was saved.
            Assert.Single(doc.Canvas.Model.Nodes);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void ToggleFlipsAndNewAddsADocument()
    {
        // The current state is recorded first, so the test works whichever way the grid starts.
        bool grid = _form.IsCommandChecked("toggle.grid");
        _form.ExecuteCommand("toggle.grid");
        Assert.NotEqual(grid, _form.IsCommandChecked("toggle.grid"));
        // Snapping to the grid is offered only while the grid is shown.
        Assert.Equal(!grid, _form.IsCommandEnabled("toggle.snapgrid"));

        // "new" from the application menu, as the File tab opens it.
        RibbonTabControl ribbon = Find<RibbonTabControl>(_form)!;
        // The "new" item is picked by its Tag, the way the File tab's menu carries command ids.
        foreach (ToolStripItem item in ribbon.ApplicationMenu!.Items)
            if (item.Tag as string == "new") item.PerformClick();
        Application.DoEvents();
        // The new document is added next to the blank one, making two.
        Assert.Equal(2, _form.MdiChildren.Length);
    }

    [Fact]
    public void UndoRevertsAModelEditAndRedoRestoresIt()
    {
        DrawingCanvas c = ActiveDoc.Canvas;
        // A fresh document has nothing to undo.
        Assert.False(_form.IsCommandEnabled("undo"));
        // The snapshot is taken before the edit and pushed after it, so undo returns to the empty
        // model; OnModelEdited then tells the window the model changed.
        string before = c.Undo.Snapshot();
        c.Model.GetOrCreateConnectedNode(new Point3D(1, 2, 0));
        c.Undo.Push(before);
        c.OnModelEdited();

        _form.ExecuteCommand("undo");
        // Undo brings back the model without the node that was added.
        Assert.Empty(ActiveDoc.Canvas.Model.Nodes);
        Assert.True(_form.IsCommandEnabled("redo"));
        _form.ExecuteCommand("redo");
        Assert.Single(ActiveDoc.Canvas.Model.Nodes);
    }

    [Fact]
    public void ToolCommandsAndKeysSelectTheirTools()
    {
        _form.ExecuteCommand("tool.line");
        Assert.IsType<LineTool>(ActiveDoc.Canvas.Tool);
        Assert.True(_form.IsCommandChecked("tool.line"));
        // The single-key shortcuts reach the host through the canvas.
        Assert.True(ActiveDoc.Canvas.HotKey(Keys.A));
        Assert.IsType<ArcTool>(ActiveDoc.Canvas.Tool);
        Assert.False(_form.IsCommandChecked("tool.line"));
        // Each document makes one tool object per ToolDefs id.
        Assert.Equal(22, ActiveDoc.Tools.Count);
        // The "opening" id is served by the same AreaTool type as areas.
        Assert.IsType<AreaTool>(ActiveDoc.Tools["opening"]);
        Assert.IsType<RemoveSupportTool>(ActiveDoc.Tools["unsupport"]);
    }

    [Fact]
    public void RibbonButtonsFollowTheCommandState()
    {
        RibbonButton grid = FindButton(_form, "toggle.grid")!;
        Assert.NotNull(grid);
        _form.ExecuteCommand("toggle.grid");
        // Raising Idle brings the ribbon button into line with the command's new checked state.
        Application.RaiseIdle(EventArgs.Empty);
        Assert.Equal(_form.IsCommandChecked("toggle.grid"), grid.Checked);
        RibbonButton undo = FindButton(_form, "undo")!;
        // A fresh document has nothing to undo, so the Undo button is disabled.
        Assert.False(undo.Enabled);
    }

    [Fact]
    public void MemberSheetIsOfferedForOneStudWallButNotForAPlainArea()
    {
        DrawingCanvas c = ActiveDoc.Canvas;
        // A 3 × 3 wall in the XZ plane, with nodes made through GetOrCreateConnectedNode.
        var corners = new[] { (0, 0), (3, 0), (3, 3), (0, 3) }.Select(p => c.Model.GetOrCreateConnectedNode(new Point3D(p.Item1, 0, p.Item2))).ToList();
        var wall = c.Model.AddArea(corners);
        c.Selection.Add(wall);
        c.OnSelectionChanged();
        // A plain area is selected, so the member sheet command is disabled.
        Assert.False(_form.IsCommandEnabled("design.membersheet"));
        c.Model.ShellSections.Add(new SOLLAVIK.Frame3D.Model.ShellSection { Id = 99, Name = "Stud wall", StudWall = true });
        wall.ShellSectionId = 99;
        // No new selection event is raised, so the enabled state is worked out from the model when
        // it is asked for.
        Assert.True(_form.IsCommandEnabled("design.membersheet"));
    }

    [Fact]
    public void UnknownIdChangesNothing()
    {
        // The unknown id only shows a message; close it as a user would.
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            foreach (Form f in Application.OpenForms)
                if (f != _form && !(f is DocumentForm)) { timer.Stop(); f.Close(); return; }
        };
        timer.Start();
        // ExecuteCommand returns only after the timer has closed the message.
        _form.ExecuteCommand("no.such.command");
        timer.Dispose();
        Assert.Single(_form.MdiChildren);
        Assert.Empty(ActiveDoc.Canvas.Model.Nodes);
        // An unknown id reports itself as enabled and unchecked.
        Assert.True(_form.IsCommandEnabled("no.such.command"));
        Assert.False(_form.IsCommandChecked("no.such.command"));
    }

    private static RibbonButton? FindButton(Control root, string id) => Find<RibbonButton>(root, b => b.CommandId == id);

    /// <summary>
    /// Depth-first search of the control tree: each control is tested before its children, and the
    /// first match in Controls order is returned; null when nothing matches or no test is given and
    /// no control has the type.
    /// </summary>
    private static T? Find<T>(Control root, Func<T, bool>? test = null) where T : Control
    {
        foreach (Control c in root.Controls)
        {
            if (c is T t && (test == null || test(t))) return t;
            // The property pattern { } matches any non-null result from the child's subtree.
            if (Find(c, test) is { } found) return found;
        }
        return null;
    }
}
