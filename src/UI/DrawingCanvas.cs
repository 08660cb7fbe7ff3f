/*
 * Hosts the interactive 3D view of the frame model: it creates an OpenGL child surface, or a
 * double-buffered software surface when OpenGL cannot start or fails later, and routes that
 * child's mouse and key events into camera navigation, picking, snapping and the active tool. Each
 * paint builds a layered draw list from the model, loads, analysis results, design checks or the
 * influence picture, and hands it to the GL or GDI backend. The selection sets, hidden items, last
 * snap, result store with its pinned run, and the current and previous design are kept here and
 * shared by the tools and panels. Every model change must go through OnModelEdited, which
 * invalidates caches and discards results, design and influence, after asking the
 * ResultsAboutToClear callback when results exist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.View;
using OpenTK.GLControl;
using OpenTK.Graphics;
using OpenTK.Windowing.Common;

namespace SOLLAVIK.Frame3D.UI
{
    /// <summary>
    /// The control does no drawing itself: a child surface fills it and receives all input. Paint,
    /// mouse and key handlers are attached to that child, and both controls are invalidated
    /// together.
    /// </summary>
    public sealed class DrawingCanvas : Control
    {
        /// <summary>
        /// Used by Focus when the surface's own Focus() call returns false while it is still being
        /// laid out.
        /// </summary>
        [DllImport("user32.dll")] private static extern IntPtr SetFocus(IntPtr hWnd);

        // Result storage: all runs of the model, with one shown live. The single-run API
        // (Results/SetResults/HasRunAnalysis) works on the pinned run.
        private ResultStore _store;
        // The design results shown in Design view, and the one last replaced.
        private DesignResults _design, _lastDesign;

        /// <summary>
        /// The active tool; the constructor starts it as the SelectTool, and the Tool setter
        /// deactivates the old tool before it activates a new one.
        /// </summary>
        private Tools.Tool _tool;
        /// <summary>
        /// The item under the pointer, set during mouse moves and cleared when the pointer leaves,
        /// when it becomes hidden, after a delete and after undo or redo.
        /// </summary>
        private IModelItem _hover;
        /// <summary>
        /// The result of the last Snap call. The overlay marker and PointerWorld read it, and it is
        /// reset to default when the pointer leaves and when the tool changes.
        /// </summary>
        private SnapResult _lastSnap;
        /// <summary>
        /// Last pointer position on the surface in pixels; PointerWorld and MouseScreen read it.
        /// </summary>
        private Point _mouse;
        /// <summary>
        /// Drag state: panning (middle button, or left with Space held), orbiting (right button, or
        /// left with Alt), Space currently held, and whether an orbit drag has moved far enough to
        /// count as a drag rather than a click.
        /// </summary>
        private bool _panning, _orbiting, _spaceDown, _rightMoved;
        /// <summary>
        /// _dragLast is the previous pointer position, used for pan and orbit deltas; _rightDown is
        /// where the orbit button went down, used for the 4-pixel click threshold.
        /// </summary>
        private Point _dragLast, _rightDown;
        /// <summary>
        /// The child control that actually shows the picture and receives input: either the
        /// GLControl or a SoftwareSurface.
        /// </summary>
        private Control _surface;
        /// <summary>
        /// Non-null only while hardware drawing is in use; CreateSurface and FallBackToSoftware set
        /// both of these to null when switching to software.
        /// </summary>
        private GLControl _gl;
        private GlBackend _glBackend;
        /// <summary>
        /// Incremented on every OnModelEdited; it is part of the stamp that decides whether the
        /// cached stud-node set must be rebuilt.
        /// </summary>
        private int _editCount;
        /// <summary>
        /// The last snapshot of each member's labelled property values; DetectMemberPropertyChange
        /// compares against it, and null means no snapshot has been taken yet.
        /// </summary>
        private Dictionary<Member, string[]> _memberPropValues;
        /// <summary>
        /// Created on first use by ShowViewMenu and reused afterwards.
        /// </summary>
        private ContextMenuStrip _viewMenu;
        /// <summary>
        /// True only while RenderPicture builds a picture with no explicit view, so the influence
        /// picture is also drawn in that non-interactive frame.
        /// </summary>
        private bool _influenceInPicture;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DrawingModel Model { get; }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public UndoStack Undo { get; }

        /// <summary>
        /// When true, a left click only picks into the selection, the tool receives no mouse
        /// events, and Delete, Ctrl+V and Ctrl+X are swallowed in ProcessCmdKey.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public bool ViewOnly { get; set; }   // no editing
        /// <summary>Draw each member's design continuity spans as dashes: spans are cut by the supports and by the other
        /// members' ends.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public bool ShowDeflectionSpans { get; set; }

        /// <summary>
        /// Draws one overlay per visible designed member: a member with an explicit deflection
        /// length is drawn whole in green with its LDefZ and LDefY values. Any other member is
        /// split into the spans returned by DesignEngine.DeflectionSpans, each drawn as a thick
        /// dash with rings at its ends and a length label. The number of drawn items is written in
        /// a status line.
        /// </summary>
        private void DrawDeflectionSpans(DrawLayer d)
        {
            // Ordinary spans alternate between these two colours by span index (k % 2), so
            // neighbouring spans along a member are always drawn in different colours.
            Color[] col = { Color.FromArgb(200, 80, 200, 255), Color.FromArgb(200, 170, 120, 255) };
            Color cant = Color.FromArgb(220, 255, 150, 40);
            int shown = 0;
            foreach (Member m in Model.Members())
            {
                // Hidden members and members not marked Designed get no overlay.
                if (Hidden.Has(m) || !m.Designed) continue;
                if (m.DeflectionLengthZ > 0 || m.DeflectionLengthY > 0)   // a defined deflection length overrides the continuity spans
                {
                    Color c = Color.FromArgb(220, 90, 220, 120);
                    // A straight LineElement needs only its two end points, so it is sampled with
                    // 1 segment; curved members get 24 segments so the dash follows the curve.
                    d.Polyline(m.Sample(m is LineElement ? 1 : 24), c, 5f, false, true);
                    d.Marker(m.N1.Position, MarkerShape.Ring, 9f, c, 2f);
                    d.Marker(m.N2.Position, MarkerShape.Ring, 9f, c, 2f);
                    // A length of zero or less is shown as "auto", so a member with only LDefZ set
                    // shows the other direction as automatic.
                    Func<double, string> f = v => v > 0 ? DisplayUnits.Text(v, UnitKind.Length, "0.##") : "auto";
                    d.Text(m.PointAtFraction(0.5), "LDefZ = " + f(m.DeflectionLengthZ) + "  LDefY = " + f(m.DeflectionLengthY), c, 0, 10, false, TextAlign.Center, true);
                    shown++;
                    // With an explicit length the span breakdown is skipped for this member, and
                    // the member counts as one in the total.
                    continue;
                }
                List<DeflectionSpan> spans = DesignEngine.DeflectionSpans(Model, m);
                for (int k = 0; k < spans.Count; k++)
                {
                    DeflectionSpan s = spans[k];
                    Color c = s.Cantilever ? cant : col[k % 2];
                    var pts = new List<Point3D>();
                    // The dash follows the member itself through 13 points over the fraction range
                    // F0..F1; for example F0 = 0.25 and F1 = 0.75 put the seventh point (i = 6) at
                    // fraction 0.5.
                    for (int i = 0; i <= 12; i++) pts.Add(m.PointAtFraction(s.F0 + (s.F1 - s.F0) * i / 12.0));
                    d.Polyline(pts, c, 5f, false, true);                    // a thick dash along the span
                    d.Marker(s.A, MarkerShape.Ring, 9f, c, 2f);             // its edges, where it is cut
                    d.Marker(s.B, MarkerShape.Ring, 9f, c, 2f);
                    string len = DisplayUnits.Text(s.Length, UnitKind.Length, "0.##");
                    // For example a second span out of three reads "L = " plus the formatted
                    // length and "  (2/3)"; a member with one span gets no counter, and a
                    // cantilever is labelled "cantilever" instead of "L =".
                    string tag = (s.Cantilever ? "cantilever " : "L = ") + len + (s.Count > 1 ? $"  ({s.Index}/{s.Count})" : "");
                    d.Text(m.PointAtFraction((s.F0 + s.F1) / 2), tag, c, 0, 10, false, TextAlign.Center, true);
                    shown++;
                }
            }
            // Screen-fixed legend placed 90 pixels above the bottom edge of the viewport, with the
            // count of drawn spans and the meaning of the colours.
            d.SText(12, Camera.Viewport.Height - 90, $"Deflection spans: {shown} – a span ends at the member's ends and at nodes along it with a support or where another member ends; orange: cantilever (2L/limit); green: LDefZ / LDefY given", Color.FromArgb(150, 210, 255), true, TextAlign.Left, false, false, false);
        }

        // Whether beams/columns are designed by deflection (serviceability).
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public bool DesignServiceability { get; set; }
        /// <summary>
        /// Set only while the select tool is active, during mouse moves. OnModelEdited drops it
        /// when the load no longer exists.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public LoadRef HoverLoad { get; set; }

        /// <summary>
        /// The work plane lives in the model, so switching the model's active plane changes
        /// snapping, PlanePoint and the plane drawing here at once.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public WorkPlane Plane => Model.ActiveWorkPlane;

        /// <summary>
        /// Returns null when no run is selected (-1) or when the index is beyond the store, for
        /// example after the store was replaced by a smaller one.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public AnalysisResult Results => _selected >= 0 && _selected < ResultSets.Count ? ResultSets[_selected] : null;

        /// <summary>The analysis results obtained since the model was last emptied.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ResultStore ResultSets => _store ??= new ResultStore(Model);

        /// <summary>Index of the run that the pictures, tables and designs are based on; -1 if none.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int SelectedResultIndex
        {
            // The value is stored and pinned as given; SetResultStore is the path that clamps it
            // to the store's range. Results returns null for any index outside the store.
            get => _selected;
            set { _selected = value; ResultSets.Pinned = value; ResultsChanged?.Invoke(this, EventArgs.Empty); Invalidate(); }
        }

        /// <summary>
        /// Set to true whenever a non-empty store is shown, and only ever set to true in this
        /// class. BuildDrawListCore uses it to show the "Results cleared" title after an edit
        /// discarded the runs.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public bool HasRunAnalysis { get; private set; }

        /// <summary>The design obtained by Design → Check; cleared whenever the model changes.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DesignResults Design
        {
            // Ownership: the canvas disposes every DesignResults it stops holding. _design is the
            // one shown and _lastDesign the one kept from before.
            get => _design;
            set
            {
                // Assigning the object already held does nothing, so a design is never disposed
                // while it is being re-assigned.
                if (ReferenceEquals(_design, value)) return;
                // Clearing moves the current design into _lastDesign, disposing whatever was kept
                // before. Example: with A shown and B kept, setting null disposes B and leaves A
                // kept and nothing shown.
                if (value is null)
                {
                    if (_design is not null) { _lastDesign?.Dispose(); _lastDesign = _design; }
                }
                else { _design?.Dispose(); if (_lastDesign is not null && !ReferenceEquals(_lastDesign, value)) _lastDesign.Dispose(); _lastDesign = null; }
                _design = value;
            }
        }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DesignResults LastDesign => _lastDesign;         // the one replaced by the design/optimisation re-run

        /// <summary>Makes an existing design the evaluation basis (a "recalculate") without re-running it.</summary>
        public void SetDesignBasis(DesignResults basis)
        {
            // The shown design is disposed outright; unlike the Design setter, it does not move
            // into the kept slot.
            if (_design is not null) { _design.Dispose(); _design = null; }
            // The previous kept design is disposed unless it is the new basis itself, so passing
            // the already kept design is allowed.
            if (_lastDesign is not null && !ReferenceEquals(_lastDesign, basis)) _lastDesign.Dispose();
            _lastDesign = basis;
        }

        /// <summary>Discards the current design and the one kept from before.</summary>
        public void ForgetDesign()
        {
            // Going through the setter first moves the shown design into the kept slot, and the
            // next line disposes that kept design, so both end up disposed and null.
            Design = null;
            if (_lastDesign is not null) { _lastDesign.Dispose(); _lastDesign = null; }
        }

        /// <summary>The strip-footing part of the current design; null when the design has no strip footing.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SlabComponent SlabComponent { get; set; }

        /// <summary>The influence picture being shown; null when none.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public InfluenceResult Influence { get; set; }

        /// <summary>Why the display mesh could not be built; null when it could.</summary>
        [Browsable(false)] public string MeshError { get; private set; }
        /// <summary>
        /// Display mesh cache. _meshValid is cleared by OnModelEdited and AfterModelReplaced, and
        /// DisplayMesh rebuilds on the next paint that shows the mesh.
        /// </summary>
        private ShellMesh _mesh;
        private bool _meshValid;

        /// <summary>
        /// Returns the cached mesh while the cache is valid. Otherwise it marks the cache valid
        /// before building, so a model without areas (null, no error) or a failed build (null,
        /// MeshError set) is not retried on every paint, only after the next edit.
        /// </summary>
        private ShellMesh DisplayMesh()
        {
            if (_meshValid) return _mesh;
            _meshValid = true; _mesh = null; MeshError = null;
            if (Model.Areas().Count == 0) return null;
            try { _mesh = ShellMesher.Build(Model); }
            catch (AnalysisException e) { MeshError = e.Message; }
            return _mesh;
        }

        /// <summary>Raised when the shown results change.</summary>
        public event EventHandler ResultsChanged;

        /// <summary>
        /// One result becomes a one-run store with that run selected; null builds an empty store,
        /// which clears the shown results.
        /// </summary>
        public void SetResults(AnalysisResult r) => SetResultSets(r == null ? null : new[] { r }, 0);

        /// <summary>
        /// Invoked before an edit discards the analysis results (shown or stored): false cancels the edit. Set by the design
        /// panel so that editing the model while the results are on screen asks for confirmation first.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Func<DrawingCanvas, bool, bool> ResultsAboutToClear { get; set; }

        /// <summary>
        /// Prevents a second prompt when the ResultsAboutToClear callback edits the model and so
        /// re-enters ConfirmEdit or OnModelEdited.
        /// </summary>
        bool _askingResults;   // re-entrancy guard: the prompt may itself edit the model
        /// <summary>False when the analysis results are displayed or stored and the user wants to keep them
        /// (the caller then edits nothing). True otherwise, assuming the caller will discard by editing.</summary>
        public bool ConfirmEdit()
        {
            // No stored runs, no callback, or a prompt already running: nothing to ask, so the
            // edit may go ahead.
            if (ResultSets.Count == 0 || ResultsAboutToClear is null || _askingResults) return true;
            _askingResults = true;
            bool ok;
            // The second argument is false here, before an edit; OnModelEdited calls the same
            // callback with true, after the edit has already happened. The finally makes sure the
            // guard is reset even if the callback throws.
            try { ok = ResultsAboutToClear(this, false); } finally { _askingResults = false; }
            // On consent the runs, the design and the influence picture are discarded now, so the
            // edit that follows starts with no results on screen.
            if (ok) { SetResultSets(null, 0); Design = null; Influence = null; }
            return ok;
        }

        /// <summary>The analysed snapshot of the model when results exist – the pictures in reports describe IT, even after
        /// the live model was edited and saved.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ResultsModelJson { get; private set; }

        /// <summary>
        /// Called after the whole model object has been replaced (loading a file): the cached mesh, the selection and all the view
        /// options refer to the old model.
        /// </summary>
        public void AfterModelReplaced()
        {
            // Everything cached against the old model object goes: the mesh cache, selected items
            // and loads, hover state, both designs and the influence picture. The member property
            // snapshot is retaken so the first real edit compares against the new model.
            _meshValid = false;
            Selection.Clear(); SelectedLoads.Clear(); HoverLoad = null; _hover = null;
            ForgetDesign(); Influence = null; Model.NotifyChanged(); RememberMemberProperties(); Invalidate();
        }

        /// <summary>
        /// Show these result sets; thereafter edits keep one result per run in selectable form.
        /// </summary>
        public void SetResultSets(IEnumerable<AnalysisResult> sets, int select)
        {
            // Built from scratch, never merged: "results cleared" in the UI must really empty
            // the store, and SetResults must not accumulate runs between designs.
            var store = new ResultStore(Model);
            // Runs are added in the order given, so the select argument indexes that sequence.
            if (sets != null) foreach (AnalysisResult r in sets) store.Add(r);
            SetResultStore(store, select);
        }

        /// <summary>Shows a result store built elsewhere (a design keeping the designed model's own runs);
        /// <paramref name="sameModel"/> confirms that the store belongs to the canvas's own model so its snapshot is kept.</summary>
        public void SetResultStore(ResultStore store, int select, bool sameModel = false)
        {
            // A null store stands for an empty one. The previous store is disposed unless the same
            // object is passed in again, since the canvas owns the store it shows.
            if (store == null) store = new ResultStore(Model);
            if (_store != null && !ReferenceEquals(_store, store)) _store.Dispose();
            _store = store;
            // Without sameModel, the live model is serialised as the analysed snapshot whenever
            // runs exist, and the snapshot is dropped for an empty store. With sameModel the
            // existing snapshot is kept as it is.
            if (!sameModel) ResultsModelJson = _store.Count > 0 ? Model.ToJson() : null;
            // The selection is clamped into the store: select 5 with 3 runs gives 2, a negative
            // value gives 0, and an empty store gives -1.
            _selected = _store.Count == 0 ? -1 : Math.Clamp(select, 0, _store.Count - 1);
            _store.Pinned = _selected;
            // An empty store leaves HasRunAnalysis unchanged, so clearing runs after an analysis
            // still shows the "Results cleared" title.
            if (_store.Count > 0) HasRunAnalysis = true;
            ResultsChanged?.Invoke(this, EventArgs.Empty);
            Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            // The result store and both designs belong to the canvas and are disposed with it.
            if (disposing) { _store?.Dispose(); _store = null; }
            if (disposing) { _design?.Dispose(); _design = null; }
            if (disposing) { _lastDesign?.Dispose(); _lastDesign = null; }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The setter stores the user's wish while the getter also requires the grid to be shown,
        /// so turning the grid back on restores grid snapping without setting this again.
        /// </summary>
        [Category("Behavior"), DefaultValue(true)] public bool SnapToGrid
        { get => _snapToGrid && Options.ShowGrid; set => _snapToGrid = value; }
        private bool _snapToGrid = true;
        [Category("Behavior"), DefaultValue(true)] public bool SnapToNodes { get; set; } = true;
        /// <summary>
        /// Same pattern as SnapToGrid: gridline snapping is effective only while gridlines are
        /// shown.
        /// </summary>
        [Category("Behavior"), DefaultValue(true)] public bool SnapToGridLines
        { get => _snapToGridLines && Options.ShowGridLines; set => _snapToGridLines = value; }
        private bool _snapToGridLines = true;
        [Category("Behavior"), DefaultValue(true)] public bool SnapToMidpoints { get; set; } = true;
        /// <summary>
        /// Reads and writes the model's AutoConnect flag, so toggling member snapping here also
        /// changes that model setting.
        /// </summary>
        [Category("Behavior"), DefaultValue(true)] public bool SnapToMembers { get => Model.AutoConnect; set => Model.AutoConnect = value; }
        /// <summary>
        /// Pixel radius shared by node, member, handle and load picking and by snapping; grid
        /// intersections and grid points on members use 1.5 times this value.
        /// </summary>
        [Category("Behavior"), DefaultValue(8)] public int PickRadiusPx { get; set; } = 8;

        public event EventHandler SelectionChanged, ModelEdited;
        public event EventHandler StatusChanged;

        /// <summary>Raised when the Escape key should switch back to Select.</summary>
        public event EventHandler ExitToolRequested;
        /// <summary>
        /// Lets tools ask the host to switch back to the select tool; Escape and a right-click on a
        /// drawing tool also use it.
        /// </summary>
        public void RequestExitTool() => ExitToolRequested?.Invoke(this, EventArgs.Empty);

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public HotKeyHandler HotKey { get; set; }
        /// <summary>
        /// Read only when a surface is created, so setting it affects canvases whose handle is
        /// created afterwards.
        /// </summary>
        public static bool ForceSoftware { get; set; }

        /// <summary>How the graphics got created, for diagnostics.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public string GraphicsInfo { get; private set; } = "";

        // ---- view ----
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public Camera3D Camera { get; } = new Camera3D();
        /// <summary>
        /// Shared drawing options; Options.LoadsBriefly is overwritten on every frame and every
        /// LoadsPickable read.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public RenderOptions Options { get; } = new RenderOptions();
        /// <summary>
        /// Picked model items. OnSelectionChanged always replaces generated studs and the nodes
        /// only they use by their owning areas.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public HashSet<IModelItem> Selection { get; } = new HashSet<IModelItem>();
        /// <summary>
        /// Picked loads. Mouse picks in view-only mode, SelectLoads and InvertSelection clear this
        /// set when they replace the item selection.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public HashSet<LoadRef> SelectedLoads { get; } = new HashSet<LoadRef>();
        /// <summary>
        /// Members drawn with a thick green band on their own layer in interactive frames; members
        /// lacking either end node are skipped.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public HashSet<Member> Highlighted { get; } = new HashSet<Member>();

        /// <summary>
        /// Index of the pinned run in ResultSets; -1 when there is none.
        /// </summary>
        private int _selected = -1;
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ResultView ResultView { get; set; } = ResultView.Deformed;
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double DeformFactor { get; set; } = 1.0;
        /// <summary>Signed animation phase −1…1 applied on top of the deformation factor.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double AnimationPhase { get; set; } = 1.0;
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double DiagramFactor { get; set; } = 1.0;
        /// <summary>
        /// The shell stress component passed to ResultRenderer for area results.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ShellForce ShellComponent { get; set; } = ShellForce.Mxx;
        /// <summary>Items hidden in this window: they stay in the model but are neither drawn nor picked.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public HiddenItems Hidden { get; } = new HiddenItems();

        public DrawingCanvas()
        {
            // Selectable and TabStop let the control take keyboard focus. The drawing surface is
            // not created here but once the window handle exists.
            SetStyle(ControlStyles.Selectable, true);
            TabStop = true;
            BackColor = Renderer.Background;
            Model = new DrawingModel();
            Undo = new UndoStack(Model);
            // The tool gets the canvas itself, so the tools work through the public picking,
            // snapping and selection members.
            _tool = new Tools.SelectTool(this);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Not done in the designer, and done only once, even if the handle is recreated.
            if (_surface == null && !DesignMode) CreateSurface();
        }

        private void CreateSurface()
        {
            // First tries an OpenGL 2.1 context with a 24-bit depth buffer and 4 samples. Any
            // exception during this setup drops back to the software surface, with the reason kept
            // in GraphicsInfo.
            if (!ForceSoftware)
            {
                try
                {
                    var settings = new GLControlSettings
                    {
                        API = ContextAPI.OpenGL,
                        APIVersion = new Version(2, 1),
                        Profile = ContextProfile.Any,
                        Flags = ContextFlags.Default,
                        DepthBits = 24,
                        NumberOfSamples = 4,            // antialiased lines
                    };
                    _gl = new GLControl(settings);
                    _gl.Dock = DockStyle.Fill;
                    Controls.Add(_gl);
                    // The context must be current before GlBackend is constructed, because
                    // constructing it is what proves the driver usable.
                    _gl.MakeCurrent();
                    _glBackend = new GlBackend();   // throws here if the driver is unusable
                    _surface = _gl;
                    GraphicsInfo = "OpenGL";
                }
                catch (Exception ex)
                {
                    // The half-built GL control is removed and disposed, and any error while
                    // disposing it is swallowed so the fallback still happens.
                    if (_gl != null) { Controls.Remove(_gl); try { _gl.Dispose(); } catch { } }
                    _gl = null; _glBackend = null;
                    GraphicsInfo = "software (OpenGL not available: " + ex.Message + ")";
                }
            }
            else GraphicsInfo = "software";

            // Reached both when ForceSoftware is set and when OpenGL failed above.
            if (_surface == null)
            {
                var soft = new SoftwareSurface();
                soft.Dock = DockStyle.Fill;
                Controls.Add(soft);
                _surface = soft;
            }
            // Input handlers are attached only after the surface is final, so exactly one surface
            // is wired at a time.
            HookSurface();
        }

        private void FallBackToSoftware(string reason)
        {
            // Runs after a GL failure during painting. The new software surface is added and wired
            // before the old GL control is removed and disposed, so the canvas always has a
            // surface in place.
            var old = _surface;
            _gl = null; _glBackend = null;
            var soft = new SoftwareSurface();
            soft.Dock = DockStyle.Fill;
            Controls.Add(soft);
            _surface = soft;
            GraphicsInfo = "software (OpenGL failed: " + reason + ")";
            HookSurface();
            if (old != null)
            {
                Controls.Remove(old);
                try { old.Dispose(); } catch { }
            }
            // Keyboard focus moves to the new surface so keys keep arriving after the switch.
            soft.Focus();
            Invalidate();
        }

        private void HookSurface()
        {
            // Every handler sits on the child surface; the canvas itself never receives these
            // events.
            _surface.Paint += SurfacePaint;
            _surface.MouseDown += (s, e) => HandleMouseDown(e);
            _surface.MouseMove += (s, e) => HandleMouseMove(e);
            _surface.MouseUp += (s, e) => HandleMouseUp(e);
            _surface.MouseDoubleClick += (s, e) => HandleDoubleClick(e);
            _surface.MouseWheel += (s, e) => HandleWheel(e);
            // Leaving clears the hover item, hover load and snap, so no stale highlight or snap
            // marker stays drawn.
            _surface.MouseLeave += (s, e) => { _hover = null; HoverLoad = null; _lastSnap = default; Invalidate(); };
            _surface.MouseEnter += (s, e) => FocusOnHover();
            // Holding Space switches left-drag to panning and shows the hand cursor; the flag
            // stops key repeat from resetting the cursor again.
            _surface.KeyDown += (s, e) => { if (e.KeyCode == Keys.Space && !_spaceDown) { _spaceDown = true; _surface.Cursor = Cursors.Hand; } };
            // On release the normal cursor comes back unless a pan drag is still under way;
            // HandleMouseUp restores it then.
            _surface.KeyUp += (s, e) => { if (e.KeyCode == Keys.Space) { _spaceDown = false; if (!_panning) RestoreCursor(); } };
            _surface.Resize += (s, e) => { Camera.SetViewport(_surface.ClientSize); Invalidate(); };
            // Sets the viewport once at hook time, because Resize may not fire for the size the
            // surface already has.
            Camera.SetViewport(_surface.ClientSize);
        }

        /// <summary>
        /// Hides Control.Invalidate so that every repaint request in this class also reaches the
        /// child surface, where the drawing actually happens.
        /// </summary>
        public new void Invalidate()
        {
            base.Invalidate();
            _surface?.Invalidate();
        }

        public new bool Focus()
        {
            // Before the surface exists, focus goes to the canvas itself.
            if (_surface == null) return base.Focus();
            if (_surface.Focus() || ContainsFocus) return true;
            // The surface may answer Focus() == false while it is still being laid out;
            // setting it through the handle then does the job (where user32 exists: not under Mono).
            try { if (_surface.IsHandleCreated) SetFocus(_surface.Handle); }
            catch (Exception e) when (e is EntryPointNotFoundException or DllNotFoundException) { }
            // Reports whether focus really ended inside the canvas after the Win32 call.
            return ContainsFocus;
        }

        /// <summary>Cancels the current operation and hands the keyboard to the model.</summary>
        public void Escape()
        {
            // The temporary member property label is dropped before the tool is cancelled.
            if (Options.MemberPropertyLabel != null) { Options.MemberPropertyLabel = null; Invalidate(); }
            _tool.Cancel();
            // Any tool other than Select asks to switch back to Select.
            if (!(_tool is Tools.SelectTool)) RequestExitTool();
            RaiseStatusChanged();
            Focus();
        }

        /// <summary>
        /// Takes the keyboard when the pointer enters the canvas while its window is active, unless a text field,
        /// a combo box or an up-down control holds it.
        /// </summary>
        private void FocusOnHover()
        {
            // With MDI, the active form is the MDI parent rather than the form holding the canvas,
            // so that parent is compared with Form.ActiveForm.
            Form title = FindForm();
            Form frame = title?.MdiParent ?? title;
            // Nothing is done when the window is not active or the canvas already holds focus.
            if (frame == null || Form.ActiveForm != frame || ContainsFocus) return;
            Control inner = frame.ActiveControl;
            // Walks down nested containers to the innermost focused control; focus is not taken
            // from a text box, combo box or up-down control, so hovering does not break typing.
            while (inner is ContainerControl && ((ContainerControl)inner).ActiveControl != null)
                inner = ((ContainerControl)inner).ActiveControl;
            if (inner is TextBoxBase || inner is ComboBox || inner is UpDownBase) return;
            Focus();
        }

        /// <summary>The drawing area's own size.</summary>
        [Browsable(false)] public Size ViewSize => _surface != null ? _surface.ClientSize : base.ClientSize;
        /// <summary>
        /// Select shows the arrow; every other tool shows the cross.
        /// </summary>
        private void RestoreCursor() { if (_surface != null) _surface.Cursor = _tool is Tools.SelectTool ? Cursors.Default : Cursors.Cross; }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Tools.Tool Tool
        {
            get => _tool;
            set
            {
                // Order matters: the old tool is deactivated before the new one is stored, the
                // snap is reset so no stale marker shows, the property snapshot is retaken, and
                // only then is the new tool activated.
                if (ReferenceEquals(value, _tool)) return;
                _tool.Deactivate();
                _tool = value;
                _lastSnap = default;
                RememberMemberProperties();
                _tool.OnActivated();
                RestoreCursor();
                Invalidate();
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [Browsable(false)] public Point MouseScreen => _mouse;
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] public SnapResult LastSnap => _lastSnap;

        // ---- picking ----
        /// <summary>Where the pointer is meant, on the point-entry plane.</summary>
        public Point3D PlanePoint(Point screen)
        {
            // Intersect the ray with the work plane, or, parallel to it, project the
            // pointer onto it.
            if (Camera.PointOnPlane(screen.X, screen.Y, Plane, out Point3D p)) return p;
            // When the pointer ray is parallel to the plane, the point at the plane origin's depth
            // under the pointer is projected onto the plane instead.
            return Plane.Project(Camera.PointAtDepthOf(screen.X, screen.Y, Plane.Origin));
        }

        /// <summary>The point under the pointer while it types a point: where the last hover left it, or — nothing snapped — on the plane.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Point3D PointerWorld => _tool is Tools.SelectTool || _lastSnap.Kind == SnapKind.None ? PlanePoint(_mouse) : _lastSnap.World;

        private double ScreenDistance(Point screen, Point3D p)
        {
            ScreenPoint s = Camera.Project(p);
            // A point the camera reports as not visible gets an infinite distance, so it is never
            // within a pick radius.
            if (!s.Visible) return double.MaxValue;
            // Plain pixel distance; for example a projection 3 px right and 4 px down of the
            // pointer gives 5.
            return Math.Sqrt((s.X - screen.X) * (s.X - screen.X) + (s.Y - screen.Y) * (s.Y - screen.Y));
        }

        public Node NodeAt(Point screen, ICollection<Node> exclude = null)
        {
            // Despite its name, bestDist holds a depth here: every node within the pick radius is
            // a candidate, and the one with the smallest depth wins, not the one nearest in
            // pixels.
            Node best = null; double bestDist = double.MaxValue;
            foreach (Node n in Model.Nodes)
            {
                // Excluded nodes, such as the one a drawing tool started from, are skipped so the
                // pointer can snap past them.
                if (exclude != null && exclude.Contains(n)) continue;
                if (Hidden.Has(n)) continue;
                double d = ScreenDistance(screen, n.Position);
                if (d > PickRadiusPx) continue;
                // Among coincident nodes the one in front wins.
                double depth = Camera.Project(n.Position).Depth;
                if (depth < bestDist) { bestDist = depth; best = n; }
            }
            return best;
        }

        public MemberHit MemberAt(Point screen, ICollection<Node> skipNodes = null)
        {
            // bestPx starts at the pick radius, so only chords within PickRadiusPx count, and each
            // closer (or equally close) chord replaces the earlier best.
            MemberHit best = null; double bestPx = PickRadiusPx;
            foreach (Member m in Model.Members())
            {
                // Members touching a skipped node are ignored, so the member being drawn from that
                // node does not catch the pointer.
                if (skipNodes != null && (skipNodes.Contains(m.N1) || skipNodes.Contains(m.N2))) continue;
                if (Hidden.Has(m)) continue;
                // A straight element is one chord; a curved member is tested as 48 chords.
                List<Point3D> pts = m.Sample(m is LineElement ? 1 : 48);
                for (int i = 0; i + 1 < pts.Count; i++)
                {
                    double frac;
                    double dp = Camera.ScreenDistanceToSegment(screen.X, screen.Y, pts[i], pts[i + 1], out frac);
                    if (dp > bestPx) continue;
                    // The hit on the chord is projected back onto the true member curve, so the
                    // fraction and point describe the member and not the chord.
                    Point3D hitPoint = pts[i] + (pts[i + 1] - pts[i]) * frac;
                    NearestPoint np = m.Nearest(hitPoint);
                    bestPx = dp;
                    best = new MemberHit(m, np.Fraction, np.Point);
                }
            }
            return best;
        }

        public AreaElement AreaAt(Point screen)
        {
            // Picks by casting the pointer ray and keeping the nearest intersected visible area,
            // measured along the ray direction.
            Camera.Ray(screen.X, screen.Y, out Point3D origin, out Point3D dir);
            AreaElement best = null; double bestDist = double.MaxValue;
            foreach (AreaElement a in Model.Areas())
            {
                if (Hidden.Has(a)) continue;
                if (!a.Intersect(origin, dir, out Point3D hit)) continue;
                double dist = Point3D.Dot(hit - origin, dir);
                // In perspective, hits at or behind the eye are dropped; in an orthographic view
                // negative distances are kept, since the ray origin is just a point on the viewing
                // line.
                if (Camera.Perspective && dist <= 0) continue;
                if (dist < bestDist) { bestDist = dist; best = a; }
            }
            return best;
        }

        /// <summary>Like <see cref="AreaAt"/> but also finds openings (so they can be edited and deleted).</summary>
        public PolygonEntity PolygonAt(Point screen)
        {
            // Same ray cast as AreaAt, but it walks every PolygonEntity in the model's entities,
            // openings included.
            Camera.Ray(screen.X, screen.Y, out Point3D origin, out Point3D dir);
            PolygonEntity best = null; double bestDist = double.MaxValue;
            foreach (Entity e in Model.Entities)
            {
                if (!(e is PolygonEntity p) || Hidden.Has(p)) continue;
                if (!p.Intersect(origin, dir, out Point3D hit)) continue;
                double dist = Point3D.Dot(hit - origin, dir);
                if (Camera.Perspective && dist <= 0) continue;
                // A shell and an opening in the same plane are at the same distance from the eye: the opening wins.
                double tie = 1e-6 * Math.Max(1.0, Math.Abs(dist));
                // A clearly closer polygon wins; within the tie tolerance an opening replaces a
                // non-opening, but never the other way round.
                if (dist < bestDist - tie || (Math.Abs(dist - bestDist) <= tie && p is OpeningElement && !(best is OpeningElement)))
                { bestDist = dist; best = p; }
            }
            return best;
        }

        /// <summary>Per-object picking restrictions of this window.</summary>
        [Browsable(false), DefaultValue(false)] public bool PickOnlyNodes { get; set; }
        /// <summary>
        /// Any of these four flags turns picking into scoped mode (PickFiltered), where only the
        /// flagged kinds can be picked.
        /// </summary>
        [Browsable(false), DefaultValue(false)] public bool PickOnlyMembers { get; set; }
        [Browsable(false), DefaultValue(false)] public bool PickOnlyAreas { get; set; }
        [Browsable(false), DefaultValue(false)] public bool PickOnlyLoads { get; set; }

        /// <summary>True while any per-object restriction is on, i.e. while this window scopes its picking.</summary>
        public bool PickFiltered => PickOnlyNodes || PickOnlyMembers || PickOnlyAreas || PickOnlyLoads;

        /// <summary>
        /// Whether an item may be picked by RIGHT NOW: hidden items never, generated stud columns never, and
        /// otherwise only the object kind this window scopes its picking to.
        /// </summary>
        public bool CanPick(IModelItem item)
        {
            // Hidden.Has is consulted only when something is hidden at all.
            if (Hidden.Any && Hidden.Has(item)) return false;
            // Generated studs and the nodes only they use are never picked.
            if (item is Member sm && sm.IsGenerated) return false;
            // A node used only by generated studs is never picked, matching PickAt.
            if (item is Node sn && StudNodes().Contains(sn)) return false;
            if (!PickFiltered) return true;
            if (item is Node) return PickOnlyNodes;
            if (item is Member) return PickOnlyMembers;
            if (item is PolygonEntity) return PickOnlyAreas;
            // Items that are not nodes, members or polygons are not restricted by the scope flags.
            return true;
        }

        /// <summary>Shows the load glyphs for <paramref name="milliseconds"/>.</summary>
        public void ShowLoadsBriefly(int milliseconds = 5000)
        {
            // Each call moves the deadline, so repeated calls extend the display rather than stack
            // timers.
            _loadsUntil = DateTime.UtcNow.AddMilliseconds(milliseconds);
            if (_loadsTimer == null)
            {
                _loadsTimer = new System.Windows.Forms.Timer();
                // The timer is created once and polls every 250 ms; once the deadline has passed
                // it stops and repaints so the glyphs disappear.
                _loadsTimer.Tick += (s, e) => { if (DateTime.UtcNow >= _loadsUntil) { _loadsTimer.Stop(); Invalidate(); } };
            }
            _loadsTimer.Interval = 250;
            _loadsTimer.Start();
            Invalidate();
        }
        private DateTime _loadsUntil = DateTime.MinValue;
        private System.Windows.Forms.Timer _loadsTimer;

        /// <summary>
        /// Load glyphs are on while a load tool is active, while any load is selected, or until the
        /// ShowLoadsBriefly deadline.
        /// </summary>
        private bool LoadsForNow =>
            _tool is Tools.LoadPlaceTool || _tool is Tools.PointLoadTool || _tool is Tools.DistributedLoadTool ||
            _tool is Tools.MemberPointLoadTool || _tool is Tools.AreaLoadTool || SelectedLoads.Count > 0 || DateTime.UtcNow < _loadsUntil;

        /// <summary>
        /// Whether loads can be picked: not while results, a design or an influence picture are shown, and only
        /// when this window's picking scope allows loads.
        /// </summary>
        public bool LoadsPickable
        {
            get
            {
                // A result picture counts only when a result view other than Design is chosen and
                // a run is pinned; a design picture counts only when a design exists.
                bool isResult = ResultView != ResultView.None && ResultView != ResultView.Design && Results != null;
                bool isDesign = ResultView == ResultView.Design && Design != null;
                // This getter writes Options.LoadsBriefly before Options.LoadsOnScreen is read, so
                // the answer reflects the current tool, load selection and deadline.
                Options.LoadsBriefly = LoadsForNow;
                return Options.LoadsOnScreen && !isResult && !isDesign && Influence == null
                       && (!PickFiltered || PickOnlyLoads);   // the per-window selection scope
            }
        }

        /// <summary>
        /// The load of the active case whose glyph is nearest the pointer, or null.
        /// </summary>
        public LoadRef LoadAt(Point screen)
        {
            // Returns null as soon as loads are not pickable, before any glyph is tested.
            if (!LoadsPickable) return null;
            // loadsOnly means that loads are the only kind this window picks; then nodes and
            // members never outrank a glyph.
            bool loadsOnly = PickOnlyLoads && !PickOnlyNodes && !PickOnlyMembers && !PickOnlyAreas;
            // A node under the pointer outranks a load, unless only loads are picked.
            if (!loadsOnly && (!PickFiltered || PickOnlyNodes) && NodeAt(screen) != null) return null;
            int caseId = Model.ActiveLoadCaseId;
            LoadRef best = null; double bestDist = double.PositiveInfinity;
            bool hitInLabel = false;
            // Candidates: loaded nodes and straight members near the pointer, and all loaded curved members and areas.
            var atNodes = new List<IModelItem>();
            // Candidates are limited for speed: loaded nodes within 140 px, loaded straight
            // members whose chord is within 140 px, and every loaded curved member and area, whose
            // glyphs can lie far from their defining points.
            foreach (Node nd in Model.Nodes)
                if (nd.Loads.Count > 0 && ScreenDistance(screen, nd.Position) <= 140) atNodes.Add(nd);
            foreach (Member m in Model.Members())
            {
                if (m.Loads.Count == 0) continue;
                if (m is LineElement && Camera.ScreenDistanceToSegment(screen.X, screen.Y, m.N1.Position, m.N2.Position, out _) > 140) continue;
                atNodes.Add(m);
            }
            foreach (AreaElement a in Model.Areas()) if (a.Loads.Count > 0) atNodes.Add(a);

            foreach (IModelItem item in atNodes)
                foreach (LoadRef lr in LoadObjects.On(item, caseId))
                {
                    LoadGlyph g = LoadGlyph.Of(lr, Camera);
                    if (g == null) continue;
                    bool inLabel = g.HitsLabel(Camera, screen);
                    // A pointer on a glyph's label or inside its band counts as distance 0;
                    // otherwise the pixel distance to the glyph is used, and anything beyond the
                    // pick radius is dropped.
                    double d = inLabel || g.InBand(Camera, screen) ? 0 : g.Distance(Camera, screen);
                    if (d > PickRadiusPx) continue;
                    // At about the same distance, priority decides.
                    bool takes = best == null || d < bestDist - 0.5 || (d <= bestDist + 0.5 &&
                        LoadGlyph.Priority(lr.Part) > LoadGlyph.Priority(best.Part));
                    if (takes) { best = lr; bestDist = d; hitInLabel = inLabel; }
                }
            if (best == null) return null;
            // A member at least as close as the glyph wins, unless the pointer is on the glyph's label.
            MemberHit mh = !loadsOnly && (!PickFiltered || PickOnlyMembers) ? MemberAt(screen) : null;
            if (mh != null && !hitInLabel)
            {
                ScreenPoint mp = Camera.Project(mh.Point);
                double memberDist = Math.Sqrt((mp.X - screen.X) * (mp.X - screen.X) + (mp.Y - screen.Y) * (mp.Y - screen.Y));
                // A member within one pixel of the glyph's distance, or closer, takes the pick,
                // unless the pointer was on the glyph's label.
                if (memberDist <= bestDist + 1) return null;
            }
            return best;
        }

        /// <summary>Valid selected loads on the model: the right case, still there (gone ones are dropped).</summary>
        public List<LoadRef> ValidSelectedLoads()
        {
            // Returns a filtered copy; the SelectedLoads set itself is left untouched, and
            // OnModelEdited is what prunes it.
            var r = new List<LoadRef>();
            foreach (LoadRef lr in SelectedLoads)
                if (lr.CaseId == Model.ActiveLoadCaseId && LoadObjects.Exists(lr, Model)) r.Add(lr);
            return r;
        }

        /// <summary>Replaces both selections, so a previous load pick's menu cannot act later.</summary>
        public void SelectLoads(IEnumerable<LoadRef> loads)
        {
            // Clearing the item selection too keeps only one kind of selection active.
            Selection.Clear(); SelectedLoads.Clear();
            foreach (LoadRef lr in loads) SelectedLoads.Add(lr);
            OnSelectionChanged();
        }

        /// <summary>
        /// The picking order: nodes, then members (a generated stud picks the area that owns it), then areas and openings.
        /// </summary>
        public IModelItem PickAt(Point screen)
        {
            bool allKinds = !PickFiltered;
            // A node used only by generated studs is skipped here and not returned.
            if (allKinds || PickOnlyNodes) { Node n = NodeAt(screen); if (n != null && !StudNodes().Contains(n)) return n; }
            if (allKinds || PickOnlyMembers || PickOnlyAreas)
            {
                MemberHit h = MemberAt(screen);
                if (h != null)
                {
                    // A generated stud never becomes the pick itself: it yields its host area when
                    // areas may be picked. Without a host, or with areas not allowed, the search
                    // falls through to PolygonAt.
                    if (h.Member.IsGenerated)
                    {
                        // Clicking a generated stud selects the wall or plate that owns it.
                        AreaElement host = StudWalls.HostOf(Model, h.Member);
                        if (host != null && (allKinds || PickOnlyAreas)) return host;
                    }
                    else if (allKinds || PickOnlyMembers) return h.Member;
                }
            }
            // Without any pickable item under the pointer, or with only nodes in scope, the result
            // is null.
            return allKinds || PickOnlyAreas ? PolygonAt(screen) : null;
        }

        /// <summary>The nodes used only by generated studs, cached until the model changes.</summary>
        private HashSet<Node> StudNodes()
        {
            // The cache stamp mixes the edit counter with the node and entity counts. Example: 2
            // edits, 10 nodes, 5 entities give 2*31 + 70 + 5 = 137.
            int stamp = _editCount * 31 + Model.Nodes.Count * 7 + Model.Entities.Count;
            if (_studNodes != null && stamp == _studNodesStamp) return _studNodes;
            var own = new HashSet<Node>();
            var real = new HashSet<Node>();
            foreach (Entity e in Model.Entities)
            {
                // Nodes of generated members go into one set and nodes of every other entity into
                // another; removing the second from the first leaves the nodes that only studs
                // use.
                HashSet<Node> bucket = e is Member m && m.IsGenerated ? own : real;
                foreach (Node nd in e.Nodes) bucket.Add(nd);
            }
            own.ExceptWith(real);
            _studNodes = own; _studNodesStamp = stamp;
            return _studNodes;
        }
        private HashSet<Node> _studNodes;
        private int _studNodesStamp = -1;

        /// <summary>Drops the related generated studs from the selection and selects their owning areas instead.</summary>
        private void KeepStudsUnselected()
        {
            // The items to drop are collected first, because the selection set cannot be changed
            // while it is being enumerated.
            List<IModelItem> drop = null;
            foreach (IModelItem it in Selection)
            {
                bool generated = it is Member gm && gm.IsGenerated;
                if (!generated && !(it is Node n && StudNodes().Contains(n))) continue;
                (drop ??= new List<IModelItem>()).Add(it);
            }
            if (drop == null) return;
            foreach (IModelItem it in drop)
            {
                Selection.Remove(it);
                AreaElement host = StudWalls.HostOf(Model, it as Member);
                // Each removed generated member is replaced by its host area when one is found.
                if (host != null) Selection.Add(host);
            }
        }

        public List<AreaElement> SelectedAreas()
        {
            var r = new List<AreaElement>();
            foreach (IModelItem it in Selection) if (it is AreaElement a) r.Add(a);
            return r;
        }

        /// <summary>
        /// The loads of the active case on the objects inside the screen rectangle (Window drag) or touching it (Crossing drag).
        /// </summary>
        public List<LoadRef> LoadsInScreenRect(Rectangle r, bool crossing)
        {
            // Returns an empty list whenever loads are not pickable.
            var found = new List<LoadRef>();
            if (!LoadsPickable) return found;
            Func<Point3D, bool> inside = p => { ScreenPoint s = Camera.Project(p); return s.Visible && s.X >= r.Left && s.X <= r.Right && s.Y >= r.Top && s.Y <= r.Bottom; };
            Func<Point3D, Point3D, bool> through = SegmentTouches(r);
            Func<Entity, bool> inRect = e =>
            {
                // Members and areas are tested through 32 samples each. Window mode needs every
                // sample inside the rectangle; Crossing accepts any sample inside or any segment
                // touching it.
                var pts = e.Sample(32);
                return crossing ? DrawingModel.Touches(pts, inside, through) : pts.TrueForAll(p => inside(p));
            };
            int caseId = Model.ActiveLoadCaseId;
            // Nodes are tested by their position alone.
            foreach (Node n in Model.Nodes) if (n.Loads.Count > 0 && inside(n.Position)) found.AddRange(LoadObjects.On(n, caseId));
            foreach (Member m in Model.Members()) if (m.Loads.Count > 0 && inRect(m)) found.AddRange(LoadObjects.On(m, caseId));
            foreach (AreaElement a in Model.Areas()) if (a.Loads.Count > 0 && inRect(a)) found.AddRange(LoadObjects.On(a, caseId));
            return found;
        }

        /// <summary>Touch-test of a segment against a screen rectangle (drag box).</summary>
        private Func<Point3D, Point3D, bool> SegmentTouches(Rectangle r) => (a, b) =>
        {
            // Both ends must be visible to the camera for a segment to count as touching the
            // rectangle.
            ScreenPoint pa = Camera.Project(a), pb = Camera.Project(b);
            return pa.Visible && pb.Visible &&
                   DrawingModel.SegmentTouchesRect(pa.X, pa.Y, pb.X, pb.Y, r.Left, r.Top, r.Right, r.Bottom);
        };

        // Window keeps only whole objects inside, Crossing also the ones the rectangle merely touches. The work plane does not limit the picking.
        public List<IModelItem> ItemsInScreenRect(Rectangle r, bool crossing)
        {
            // Only what this window can pick may come back.
            var hit = Model.ItemsWhere(p => { ScreenPoint s = Camera.Project(p); return s.Visible && s.X >= r.Left && s.X <= r.Right && s.Y >= r.Top && s.Y <= r.Bottom; }, crossing,
                SegmentTouches(r));
            // Applies the same hidden, stud and per-window scope rules as single picks.
            hit.RemoveAll(it => !CanPick(it));
            return hit;
        }

        /// <summary>The handle of a selected curved member under the pointer, or null.</summary>
        public HandleHit HandleAt(Point screen)
        {
            // Returns the first handle within the pick radius in selection order, not the nearest
            // handle; only selected curved members have handles here.
            foreach (IModelItem it in Selection)
            {
                if (!(it is CurveMember a)) continue;
                IReadOnlyList<Point3D> hs = a.Handles;
                for (int i = 0; i < hs.Count; i++)
                    if (ScreenDistance(screen, hs[i]) <= PickRadiusPx) return new HandleHit(a, i);
            }
            return null;
        }

        // ---- snapping ----
        public SnapResult Snap(Point screen, Point3D? orthoFrom = null, IEnumerable<Node> exclude = null)
        {
            // Ortho mode needs a start point and the Shift key, and it turns off every object snap
            // below. The priority order is: node, member midpoint, gridline intersection, point on
            // member, plane grid, bare plane point. Every result is also stored in _lastSnap.
            bool ortho = orthoFrom.HasValue && (ModifierKeys & Keys.Shift) != 0;
            // The exclusion sequence is turned into a collection once, so the repeated Contains
            // calls do not enumerate it again.
            ICollection<Node> skip = exclude == null ? null : (exclude as ICollection<Node>) ?? new List<Node>(exclude);
            var wp = Plane;

            // Existing geometry wins over the plane grid.
            if (SnapToNodes && !ortho)
            {
                Node n = NodeAt(screen, skip);
                if (n != null) return _lastSnap = new SnapResult(n.Position, n, SnapKind.Node);
            }
            if (SnapToMidpoints && !ortho)
            {
                Member best = null; double bestPx = PickRadiusPx;
                foreach (Member m in Model.Members())
                {
                    if (skip != null && (skip.Contains(m.N1) || skip.Contains(m.N2))) continue;
                    if (Hidden.Has(m)) continue;
                    double d = ScreenDistance(screen, DrawingModel.MidpointOf(m));
                    // With <=, a later midpoint at the same pixel distance replaces an earlier
                    // one.
                    if (d <= bestPx) { bestPx = d; best = m; }
                }
                if (best != null) return _lastSnap = new SnapResult(DrawingModel.MidpointOf(best), null, SnapKind.Midpoint, $"mid of member {best.Id}");
            }
            // An intersection of gridlines outranks a bare member point.
            if (SnapToGridLines && Options.ShowGridLines && !Model.Grid.IsEmpty && !ortho)
            {
                // Gridline intersections get 1.5 times the pick radius: with the default 8 px that
                // is 12 px.
                Point3D best = default; double bestPx = PickRadiusPx * 1.5; bool found = false;
                foreach (Point3D p in Model.Grid.Intersections())
                {
                    double d = ScreenDistance(screen, p);
                    if (d <= bestPx) { bestPx = d; best = p; found = true; }
                }
                if (found) return _lastSnap = new SnapResult(best, null, SnapKind.GridIntersection, GridLabel(best));
            }
            if (SnapToMembers && !ortho)
            {
                MemberHit hit = MemberAt(screen, skip);
                if (hit != null)
                {
                    // A point on a member may be moved to a plane grid point lying on that member:
                    // only when the hit is on the work plane, the snapped grid point lies on the
                    // member within tolerance, and it is within 1.5 times the pick radius of the
                    // pointer.
                    double tol = Model.GeometryTolerance;
                    Point3D p = hit.Point;
                    // On the work plane, a grid point lying on the member is taken when it is
                    // close to the pointer.
                    if (SnapToGrid && wp.Contains(p, tol) &&
                        wp.TrySnapToGrid(wp.ToPlane(p), wp.ToPlane(Camera.Target), out PointD far))
                    {
                        Point3D t = wp.ToWorld(far);
                        Point3D m = hit.Member.Nearest(t).Point;
                        if (m.DistanceTo(t) <= tol && ScreenDistance(screen, m) <= PickRadiusPx * 1.5) p = m;
                    }
                    // The member's ends are not reported as points on it.
                    if (hit.Member.N1.Position.DistanceTo(p) > tol && hit.Member.N2.Position.DistanceTo(p) > tol)
                        return _lastSnap = new SnapResult(p, null, SnapKind.OnMember, $"on member {hit.Member.Id}");
                }
            }

            // The fallback: the pointer on the plane, rounded to the grid when grid snapping is on
            // and the spacing is positive.
            PointD pl = wp.ToPlane(PlanePoint(screen));
            SnapKind kind = SnapKind.Plane;
            if (SnapToGrid && wp.GridSpacing > 0 && wp.TrySnapToGrid(pl, wp.ToPlane(Camera.Target), out PointD g))
            {
                pl = g;
                kind = SnapKind.Grid;
            }

            if (ortho)
            {
                // On the construction plane at the level of the starting point: keep
                // whichever axis moved more.
                PointD from = wp.ToPlane(orthoFrom.Value);
                // Keeps the in-plane axis that moved more from the start. Example: start (0,0) and
                // pointer (5,2) give (5,0); pointer (1,3) gives (0,3).
                pl = Math.Abs(pl.X - from.X) >= Math.Abs(pl.Y - from.Y) ? new PointD(pl.X, from.Y) : new PointD(from.X, pl.Y);
                // The point is lifted along the plane normal by the start point's distance from
                // the plane, so an ortho line stays at the start's level.
                Point3D far = wp.ToWorld(pl) + wp.Normal * wp.DistanceTo(orthoFrom.Value);
                return _lastSnap = new SnapResult(far, null, kind);
            }
            return _lastSnap = new SnapResult(wp.ToWorld(pl), null, kind);
        }

        /// <summary>Grid gridline(s) a point stands on, within the model tolerance.</summary>
        private string GridLabel(Point3D p)
        {
            // Each axis is matched independently within the model tolerance, and the labels found
            // are joined with " / "; a point on no gridline gives null.
            double tol = Model.GeometryTolerance;
            var labels = new List<string>();
            GridLine l = GridSystem.Nearest(Model.Grid.X, p.X, tol); if (l != null) labels.Add(l.Label);
            l = GridSystem.Nearest(Model.Grid.Y, p.Y, tol); if (l != null) labels.Add(l.Label);
            l = GridSystem.Nearest(Model.Grid.Z, p.Z, tol); if (l != null) labels.Add(l.Label);
            return labels.Count > 0 ? string.Join(" / ", labels) : null;
        }

        /// <summary>Snaps a global displacement vector to the construction plane's grid (for precise point moves).</summary>
        public Point3D SnapVectorToGrid(Point3D v)
        {
            WorkPlane wp = Plane;
            // Without a grid spacing the vector is returned unchanged.
            if (wp.GridSpacing <= 0) return v;
            double su = wp.StepU, sv = wp.StepV;
            double du = Point3D.Dot(v, wp.U), dv = Point3D.Dot(v, wp.V), dn = Point3D.Dot(v, wp.Normal);
            // The in-plane components are rounded to whole steps and the normal component is kept.
            // Example: step 0.5 and du 1.3 give round(2.6) = 3, so 1.5. Math.Round rounds halves
            // to even, so du 0.25 gives 0 and du 0.75 gives 1.0.
            return wp.U * (Math.Round(du / su) * su) + wp.V * (Math.Round(dv / sv) * sv) + wp.Normal * dn;
        }

        // ---- interaction ----
        /// <summary>Takes a fresh picture of the members' labelled property values.</summary>
        private void RememberMemberProperties()
        {
            // With the snapshot cleared, the following detection only records values and never
            // reports a change.
            _memberPropValues = null;
            DetectMemberPropertyChange();
        }

        /// <summary>
        /// Compares the properties the properties label carries against the last picture and, when one of the
        /// labelled ones changed, switches <see cref="RenderOptions.MemberPropertyLabel"/> to it.
        /// </summary>
        private void DetectMemberPropertyChange()
        {
            // Builds a fresh array of labelled values for every member; only members present in
            // both snapshots are compared.
            var now = new Dictionary<Member, string[]>();
            foreach (Entity e in Model.Entities)
                if (e is Member m) now[m] = Renderer.MemberPropertyValues(m);
            int changed = -1;
            if (_memberPropValues != null)
                foreach (KeyValuePair<Member, string[]> kv in now)
                {
                    if (!_memberPropValues.TryGetValue(kv.Key, out string[] old)) continue;
                    // The first differing index found, across members in dictionary order, selects
                    // which property name the label switches to.
                    for (int i = 0; i < old.Length && changed < 0; i++) if (old[i] != kv.Value[i]) changed = i;
                    if (changed >= 0) break;
                }
            // The new values become the baseline for the next comparison in any case.
            _memberPropValues = now;
            if (changed >= 0) Options.MemberPropertyLabel = Renderer.LabelledMemberPropertyNames[changed];
        }

        /// <summary>
        /// Must run after every model change. The order matters: caches are invalidated, stale load
        /// picks are dropped, shell sections are reapplied, and only then is the results callback
        /// asked, so the prompt sees the edited model.
        /// </summary>
        public void OnModelEdited(bool recordUndo = false)
        {
            // Called after every change of the model.
            _meshValid = false;
            _editCount++;
            // Selected loads that are gone or on another case are pruned; the set is rebuilt only
            // when something was actually dropped.
            if (SelectedLoads.Count > 0)
            {
                var kept = ValidSelectedLoads();
                if (kept.Count != SelectedLoads.Count)
                {
                    SelectedLoads.Clear();
                    foreach (LoadRef lr in kept) SelectedLoads.Add(lr);
                }
            }
            if (HoverLoad != null && !LoadObjects.Exists(HoverLoad, Model)) HoverLoad = null;
            Model.ApplyShellSections();
            // Called with true because the edit has already been made. When the callback keeps the
            // results, the method returns early, and the notification, property check, ModelEdited
            // and repaint are all skipped.
            if (ResultSets.Count > 0 && ResultsAboutToClear is not null && !_askingResults)
            {
                _askingResults = true;
                bool discarded;
                try { discarded = ResultsAboutToClear(this, true); } finally { _askingResults = false; }
                if (!discarded) return;   // the prompt kept the results
            }
            // Only the result reset depends on the count; the design and the influence picture are
            // cleared on every edit that gets this far.
            if (ResultSets.Count > 0) SetResultSets(null, 0); Design = null; Influence = null;
            Model.NotifyChanged(); DetectMemberPropertyChange(); ModelEdited?.Invoke(this, EventArgs.Empty); Invalidate();
        }

        /// <summary>Design input edited: the design goes, the results stay.</summary>
        public void OnDesignSettingsEdited()
        {
            // Only the design goes. With runs stored, the analysed snapshot is retaken so reports
            // carry the new design settings alongside the kept results.
            Design = null;
            if (ResultSets.Count > 0) ResultsModelJson = Model.ToJson();
            Model.NotifyChanged(); ModelEdited?.Invoke(this, EventArgs.Empty); Invalidate();
        }

        public void OnSelectionChanged()
        {
            // Every selection change passes through here, so stud removal and the lazy first
            // property snapshot happen however the selection was changed.
            KeepStudsUnselected();
            if (_memberPropValues == null) RememberMemberProperties();
            SelectionChanged?.Invoke(this, EventArgs.Empty);
            Invalidate();
        }

        public void RaiseStatusChanged() => StatusChanged?.Invoke(this, EventArgs.Empty);

        public List<Member> SelectedMembers()
        {
            var r = new List<Member>();
            foreach (IModelItem it in Selection) if (it is Member m) r.Add(m);
            return r;
        }
        public List<Node> SelectedNodes()
        {
            var r = new List<Node>();
            foreach (IModelItem it in Selection) if (it is Node n) r.Add(n);
            return r;
        }

        /// <summary>Drops selected items that aren't in the model anymore.</summary>
        public void PruneSelection()
        {
            // Stale items are collected first and removed afterwards, since the set cannot change
            // while it is being enumerated.
            var stale = new List<IModelItem>();
            foreach (IModelItem it in Selection) if (!Model.Contains(it)) stale.Add(it);
            foreach (IModelItem it in stale) Selection.Remove(it);
        }

        public void DeleteSelection()
        {
            // Selected loads take precedence: when any are selected, only they are deleted and the
            // item selection stays.
            if (SelectedLoads.Count > 0) { LoadCommands.Delete(this, ValidSelectedLoads()); return; }
            if (Selection.Count == 0) return;
            // The undo snapshot is taken before the delete and pushed only after it succeeds;
            // OnModelEdited then runs before the selection event so listeners see the edited
            // model.
            string before = Undo.Snapshot();
            Model.Delete(Selection);
            Selection.Clear();
            _hover = null;
            Undo.Push(before);
            OnModelEdited();
            OnSelectionChanged();
        }

        /// <summary>Replaces the selection with every entity the predicate accepts and returns the count.</summary>
        public int SelectWhere(Func<Entity, bool> test)
        {
            // Only entities are tested, not nodes, and hidden entities are not skipped.
            Selection.Clear();
            int n = 0;
            foreach (Entity e in Model.Entities) if (test(e)) { Selection.Add(e); n++; }
            OnSelectionChanged(); Invalidate();
            return n;
        }

        /// <summary>Selects every visible object: nodes, members, areas and openings.</summary>
        public void SelectAll()
        {
            Selection.Clear();
            // Prepare must run before Has is consulted, so hidden-state lookups reflect the
            // current model.
            Hidden.Prepare(Model);
            foreach (Node n in Model.Nodes) if (!Hidden.Has(n)) Selection.Add(n);
            foreach (Entity e in Model.Entities) if (!Hidden.Has(e)) Selection.Add(e);
            OnSelectionChanged(); Invalidate();
        }

        /// <summary>Reverses the selection: the visible nodes and members / areas, in the other state.</summary>
        public void InvertSelection()
        {
            Hidden.Prepare(Model);
            // The old selection is copied before clearing; loads are deselected too, and only
            // visible nodes and entities are flipped.
            var old = new HashSet<IModelItem>(Selection);
            Selection.Clear(); SelectedLoads.Clear();
            foreach (Node n in Model.Nodes) if (!Hidden.Has(n) && !old.Contains(n)) Selection.Add(n);
            foreach (Entity e in Model.Entities) if (!Hidden.Has(e) && !old.Contains(e)) Selection.Add(e);
            OnSelectionChanged(); Invalidate();
        }

        /// <summary>Hides what is selected — whole members and areas only.</summary>
        public int HideSelected()
        {
            // Only entities can be hidden; selected nodes are ignored. The count includes only ids
            // that were not hidden already, because HashSet.Add returns false for duplicates.
            int n = 0;
            foreach (IModelItem it in Selection)
                if (it is Entity e && Hidden.Entities.Add(e.Id)) n++;
            AfterHiding();
            return n;
        }

        /// <summary>Hides everything but the selection; with only nodes selected it keeps the members that meet there.</summary>
        public int HideAllExceptSelected()
        {
            var keep = new HashSet<Entity>();
            foreach (IModelItem it in Selection) if (it is Entity e) keep.Add(e);
            // With no member or area selected, every entity that uses any selected node is kept
            // instead.
            if (keep.Count == 0)
                foreach (IModelItem it in Selection)
                    if (it is Node n)
                        foreach (Entity e in Model.Entities)
                            foreach (Node nd in e.Nodes) if (ReferenceEquals(nd, n)) { keep.Add(e); break; }
            // Nothing selected, or nodes with no entity using them: nothing is hidden and 0 is
            // returned.
            if (keep.Count == 0) return 0;
            int h = 0;
            foreach (Entity e in Model.Entities) if (!keep.Contains(e) && Hidden.Entities.Add(e.Id)) h++;
            AfterHiding();
            return h;
        }

        /// <summary>Clears the hidden list.</summary>
        public int ShowAll() { int n = Hidden.Entities.Count; Hidden.Entities.Clear(); AfterHiding(); return n; }
        /// <summary>
        /// Counts only entities still in the model, so it can be lower than the number of ids in
        /// the hidden list.
        /// </summary>
        public int HiddenCount()
        {
            int n = 0;
            foreach (Entity e in Model.Entities) if (Hidden.Has(e)) n++;
            return n;
        }

        private void AfterHiding()
        {
            // Hidden items leave the selection and the hover, so nothing invisible stays acted on.
            Hidden.Prepare(Model);
            var out_ = new List<IModelItem>();
            foreach (IModelItem it in Selection) if (Hidden.Has(it)) out_.Add(it);
            foreach (IModelItem it in out_) Selection.Remove(it);
            if (_hover != null && Hidden.Has(_hover)) _hover = null;
            OnSelectionChanged();
            Invalidate();
        }

        /// <summary>The view's own mouse menu (right-click on empty space).</summary>
        private void ShowViewMenu(Point at)
        {
            // The menu is built once; its Opening handler recomputes which entries are enabled and
            // the hidden count every time it opens.
            if (_viewMenu == null)
            {
                _viewMenu = new ContextMenuStrip();
                var sa = new ToolStripMenuItem("Select All", null, (s, e) => SelectAll()) { ShortcutKeyDisplayString = "Ctrl+A" };
                var ri = new ToolStripMenuItem("Reverse Selection", null, (s, e) => InvertSelection());
                var show = new ToolStripMenuItem("Show All", null, (s, e) => Report(ShowAll(), "shown again"));
                var hide = new ToolStripMenuItem("Hide Selected", null, (s, e) => Report(HideSelected(), "hidden"));
                var only = new ToolStripMenuItem("Show Only Selected", null, (s, e) => Report(HideAllExceptSelected(), "hidden – only the selected are shown"));
                var refresh = new ToolStripMenuItem("Refresh View", null, (s, e) => { Hidden.Prepare(Model); Invalidate(); });
                var zoom = new ToolStripMenuItem("Zoom Extents", null, (s, e) => ZoomExtents());
                hide.ToolTipText = "Hide the selected members and areas: they stay in the model and in the analysis.";
                only.ToolTipText = "Hide everything except the selected members and areas (or the members at the selected nodes).";
                show.ToolTipText = "Show every hidden member and area again.";
                _viewMenu.Items.AddRange(new ToolStripItem[] { sa, ri, new ToolStripSeparator(), show, hide, only, new ToolStripSeparator(), refresh, zoom });
                _viewMenu.Opening += (s, e) =>
                {
                    bool any_ = false;
                    // Hide and Show Only need at least one entity or node in the selection.
                    foreach (IModelItem it in Selection) if (it is Entity || it is Node) { any_ = true; break; }
                    bool hidden = HiddenCount() > 0;
                    hide.Enabled = any_; only.Enabled = any_;
                    show.Enabled = hidden; show.Text = hidden ? $"Show All ({HiddenCount()} hidden)" : "Show All";
                };
            }
            _viewMenu.Show(_surface, at);
        }
        public event EventHandler<string> ViewMessage;
        /// <summary>
        /// For example, hiding three members gives "3 member(s) / area(s) hidden." plus the current
        /// hidden count and how to show them again; a count of 0 gives "Nothing changed.".
        /// </summary>
        private void Report(int n, string what) => ViewMessage?.Invoke(this,
            n == 0 ? "Nothing changed." : $"{n} member(s) / area(s) {what}. They stay in the model and in the analysis" + (HiddenCount() > 0 ? $" – {HiddenCount()} hidden now; right-click → Show All shows them." : "."));

        /// <summary>
        /// The tool is cancelled first, so an operation in progress is never applied to the
        /// restored model.
        /// </summary>
        public void DoUndo() { _tool.Cancel(); if (Undo.Undo()) AfterHistoryJump(); }
        public void DoRedo() { _tool.Cancel(); if (Undo.Redo()) AfterHistoryJump(); }

        private void AfterHistoryJump()
        {
            // The selection and hover are cleared because the restored model need not contain the
            // same items; OnModelEdited then treats the jump as an ordinary edit.
            Selection.Clear(); _hover = null; SelectedLoads.Clear(); HoverLoad = null;
            OnModelEdited(); OnSelectionChanged();
        }

        // ---- zoom ----
        private Box3D SceneBox()
        {
            // The model and, when shown, the gridlines; an empty scene falls back on a
            // patch of the work plane.
            Box3D b = Model.Extents();
            // Gridlines count towards the extents only when they are shown.
            if (Options.ShowGridLines && !Model.Grid.IsEmpty) b = b.Union(Model.Grid.Extents());
            // For an empty or point-sized model, a patch of the plane from (-1,-1) to at most
            // (6,6) in plane coordinates is used; a grid extent of 4 gives (4,4).
            if (b.IsEmpty || b.Diagonal < 1e-9)
            {
                WorkPlane w = Plane;
                double half = Math.Min(w.GridExtent, 6.0);
                b = b.Include(w.ToWorld(-1, -1)).Include(w.ToWorld(half, half));
            }
            return b;
        }

        public void ZoomExtents()
        {
            // The viewport is refreshed first, so the fit uses the current size even before a
            // paint has happened.
            Camera.SetViewport(ViewSize);
            Camera.Fit(SceneBox(), 60);
            Invalidate();
            RaiseStatusChanged();
        }

        public void ZoomBy(double factor)
        {
            // Zooms about the centre of the view, unlike the wheel, which zooms about the pointer.
            Camera.ZoomAt(new Point(ViewSize.Width / 2, ViewSize.Height / 2), factor);
            Invalidate();
            RaiseStatusChanged();
        }

        public void SetStandardView(StandardView v)
        {
            Camera.SetStandardView(v);
            ZoomExtents();
        }

        /// <summary>Looks at the construction plane, so planar objects can be drawn in it.</summary>
        public void LookAtWorkPlane()
        {
            Camera.LookAtPlane(Plane);
            ZoomExtents();
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            // The model is fitted once, at the first layout where the view has a width and a
            // surface exists.
            if (_firstLayout && ViewSize.Width > 0 && _surface != null)
            {
                _firstLayout = false;
                ZoomExtents();
            }
        }

        private bool _firstLayout = true;

        // ---- mouse ----
        private void HandleMouseDown(MouseEventArgs e)
        {
            // The ladder is checked in order: pan (middle button, or left with Space), Alt-left on
            // a pickable item with the select tool, orbit (right button, or Alt-left), view-only
            // picking, and otherwise the tool.
            Focus();
            // Despite its name, "multi" means the Alt key is held.
            bool multi = (Control.ModifierKeys & Keys.Alt) != 0;
            if (e.Button == MouseButtons.Middle || (e.Button == MouseButtons.Left && _spaceDown))
            {
                _panning = true; _dragLast = e.Location;
                _surface.Cursor = Cursors.SizeAll;
            }
            // Alt with the left button orbits on empty space, but over a pickable item
            // with the select tool it picks instead. The right button always orbits.
            else if (!ViewOnly && multi && e.Button == MouseButtons.Left && _tool is Tools.SelectTool && PickAt(e.Location) != null)
            {
                _tool.OnMouseDown(e);
                RaiseStatusChanged();
            }
            else if (e.Button == MouseButtons.Right || (e.Button == MouseButtons.Left && multi))
            {
                _orbiting = true;
                _dragLast = _rightDown = e.Location;
                _rightMoved = false;
            }
            else if (ViewOnly)
            {
                if (e.Button == MouseButtons.Left)    // pick member / area
                {
                    IModelItem it = PickAt(e.Location);
                    // With Ctrl or Shift an item toggles in and out of the selection; without them
                    // the selection is replaced, so a click on empty space clears it.
                    bool toggle = (Control.ModifierKeys & (Keys.Control | Keys.Shift)) != 0;
                    if (!toggle) Selection.Clear();
                    if (it != null && (!toggle || !Selection.Remove(it))) Selection.Add(it);
                    // A mouse pick in view-only mode always clears picked loads.
                    SelectedLoads.Clear();
                    OnSelectionChanged(); Invalidate();
                }
            }
            else
            {
                _tool.OnMouseDown(e);
                RaiseStatusChanged();
            }
        }

        private void HandleMouseMove(MouseEventArgs e)
        {
            // The position is recorded before anything else so PointerWorld and the status refresh
            // see the current point.
            _mouse = e.Location;
            if (_panning)
            {
                Camera.Pan(e.X - _dragLast.X, e.Y - _dragLast.Y);
                _dragLast = e.Location;
                Invalidate();
            }
            else if (_orbiting)
            {
                // An orbit counts as a drag once the pointer has moved more than 4 px in Manhattan
                // distance from the button-down point: moving (3,2) gives 5 and starts orbiting,
                // (2,1) does not.
                if (Math.Abs(e.X - _rightDown.X) + Math.Abs(e.Y - _rightDown.Y) > 4) _rightMoved = true;
                if (_rightMoved)
                {
                    Camera.Orbit(e.X - _dragLast.X, e.Y - _dragLast.Y);
                    _surface.Cursor = Cursors.NoMove2D;
                }
                _dragLast = e.Location;
                Invalidate();
            }
            else
            {
                // Over a curve handle the select tool shows the hand cursor.
                if (_tool is Tools.SelectTool) _surface.Cursor = HandleAt(e.Location) != null ? Cursors.Hand : Cursors.Default;
                IModelItem hovered = PickAt(e.Location);
                // With the select tool a load under the pointer takes the hover.
                HoverLoad = _tool is Tools.SelectTool ? LoadAt(e.Location) : null;
                if (HoverLoad != null) hovered = null;
                if (!ReferenceEquals(hovered, _hover)) _hover = hovered;
                // Only drawing tools snap during moves, so _lastSnap is fresh when their
                // OnMouseMove runs.
                if (!(_tool is Tools.SelectTool)) Snap(e.Location);
                if (!ViewOnly) _tool.OnMouseMove(e);
                Invalidate();
            }
            RaiseStatusChanged();
        }

        private void HandleMouseUp(MouseEventArgs e)
        {
            // Pan and orbit each end on their own button release; any other release goes to the
            // tool.
            if (_panning && (e.Button == MouseButtons.Middle || e.Button == MouseButtons.Left))
            {
                _panning = false;
                RestoreCursor();
            }
            else if (_orbiting && (e.Button == MouseButtons.Right || e.Button == MouseButtons.Left))
            {
                _orbiting = false;
                RestoreCursor();
                // A right press that never moved past the threshold is a click: it ends a drawing
                // tool, or, with Select or in view-only mode, opens a menu.
                if (!_rightMoved && e.Button == MouseButtons.Right)
                {
                    // Right-click on a drawing tool ends it; on Select it opens a menu.
                    if (!(_tool is Tools.SelectTool) && !ViewOnly)
                    {
                        _tool.EndByRightClick();
                        RequestExitTool();
                    }
                    else
                    {
                        LoadRef load = ViewOnly ? null : LoadAt(e.Location);
                        if (load != null)   // right-click on a load: its own menu, the load stays selected
                        {
                            // A load that was already selected keeps the whole load selection;
                            // otherwise the right-clicked load becomes the only one selected.
                            if (!SelectedLoads.Contains(load)) SelectLoads(new[] { load });
                            LoadCommands.ShowMenu(this, e.Location, load);
                        }
                        else ShowViewMenu(e.Location);
                    }
                }
                RaiseStatusChanged();
            }
            else
            {
                if (!ViewOnly) _tool.OnMouseUp(e);
                RaiseStatusChanged();
            }
        }

        /// <summary>Raised on a left double-click on a member, in view-only mode or with the select tool.</summary>
        public event EventHandler<MemberHit> MemberDoubleClicked;

        private void HandleDoubleClick(MouseEventArgs e)
        {
            // A middle double-click fits the model.
            if (e.Button == MouseButtons.Middle) ZoomExtents();
            else
            {
                if (e.Button == MouseButtons.Left && (ViewOnly || _tool is Tools.SelectTool) && MemberDoubleClicked != null)
                {
                    MemberHit hit = MemberAt(e.Location);
                    // A member hit is handed to the listener and not passed on to the tool.
                    if (hit != null && hit.Member != null) { MemberDoubleClicked(this, hit); return; }
                }
                if (!ViewOnly) _tool.OnDoubleClick(e);
            }
        }

        private void HandleWheel(MouseEventArgs e)
        {
            // Each 120-unit wheel notch multiplies the zoom by 1.2 about the pointer; one notch
            // back multiplies it by 1/1.2, about 0.833.
            Camera.ZoomAt(e.Location, Math.Pow(1.2, e.Delta / 120.0));
            Invalidate();
            RaiseStatusChanged();
        }

        // ---- keys ----
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Keys are handled only while focus is inside the canvas, so shortcuts do not fire
            // while other controls are typed in.
            if (_surface != null && ContainsFocus)
            {
                // The tool sees the key first and may consume it.
                if (!ViewOnly && _tool.OnKey(keyData)) { RaiseStatusChanged(); return true; }
                // In view-only mode Delete, paste and cut are swallowed so they do nothing.
                if (ViewOnly && (keyData == Keys.Delete || keyData == (Keys.Control | Keys.V) || keyData == (Keys.Control | Keys.X))) return true;
                switch (keyData)
                {
                    case Keys.Escape: Escape(); return true;
                    case Keys.Delete: DeleteSelection(); return true;
                    case Keys.Control | Keys.C:     // copy the selected loads, on the active case
                        // Copy and paste fall through to HotKey when the load commands do not
                        // handle them.
                        if (LoadCommands.CopyToClipboard(this)) { RaiseStatusChanged(); return true; }
                        break;
                    case Keys.Control | Keys.V:     // paste them
                        if (LoadCommands.PasteFromClipboard(this)) return true;
                        break;
                    case Keys.F: ZoomExtents(); return true;
                    // Shift with an arrow pans by 60 px.
                    case Keys.Shift | Keys.Left: Camera.Pan(60, 0); Invalidate(); return true;
                    case Keys.Shift | Keys.Right: Camera.Pan(-60, 0); Invalidate(); return true;
                    case Keys.Shift | Keys.Up: Camera.Pan(0, 60); Invalidate(); return true;
                    case Keys.Shift | Keys.Down: Camera.Pan(0, -60); Invalidate(); return true;
                    case Keys.Add:
                    // Zoom steps of 1.25 and 0.8 are inverses, so one step in and one step out
                    // return to the same scale.
                    case Keys.Oemplus: ZoomBy(1.25); return true;
                    case Keys.Subtract:
                    case Keys.OemMinus: ZoomBy(0.8); return true;
                }
                if (HotKey != null && HotKey(keyData)) return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        // ---- rendering ----
        private void SurfacePaint(object sender, PaintEventArgs e)
        {
            var vp = _surface.ClientSize;
            // A viewport under 2 px in either direction is not painted.
            if (vp.Width < 2 || vp.Height < 2) return;
            Camera.SetViewport(vp);
            // The depth range includes the visible work plane patch so the plane is not clipped
            // away.
            Camera.SetDepthRange(SceneBox().Union(WorkPlaneBox()));   // the depth range covers the work plane too
            DrawList list = BuildDrawList(Camera, ResultView, Results, Selection, _hover, true);
            if (_gl != null)
            {
                try
                {
                    _gl.MakeCurrent();
                    _glBackend.Resize(vp);
                    _glBackend.Draw(list, Camera);
                    _gl.SwapBuffers();
                }
                catch (Exception ex)
                {
                    string reason = ex.Message;
                    // The GL surface cannot be replaced inside its own Paint handler, so the
                    // switch to software is posted for after this paint.
                    BeginInvoke((Action)(() => FallBackToSoftware(reason)));
                }
            }
            else
            {
                // The software path draws straight into the paint Graphics of the double-buffered
                // surface.
                var gdi = new GdiBackend(e.Graphics, vp);
                gdi.Draw(list, Camera);
            }
        }

        private Box3D WorkPlaneBox()
        {
            WorkPlane w = Plane;
            // The four corners of the grid bounds around the camera target, turned into world
            // coordinates.
            w.GridBounds(w.ToPlane(Camera.Target), out double u0, out double u1, out double v0, out double v1);
            Box3D b = Box3D.Empty;
            b = b.Include(w.ToWorld(u0, v0));
            b = b.Include(w.ToWorld(u1, v1));
            b = b.Include(w.ToWorld(u0, v1));
            return b.Include(w.ToWorld(u1, v0));
        }

        /// <summary>Builds the frame for one camera: model, results, selection, previews and the picture overlays.</summary>
        private DrawList BuildDrawList(Camera3D cam, ResultView view, AnalysisResult results,
            ISet<IModelItem> selection, IModelItem hover, bool interactive)
        {
            // Renderer.Hidden is static state: it is set only for the live window and reset in
            // finally, so saved pictures show hidden items and no other caller sees a stale value.
            Renderer.Hidden = interactive ? Hidden : null;   // the pictures save what is shown, so only the live window hides
            if (interactive) Hidden.Prepare(Model);
            try
            {
                var list = BuildDrawListCore(cam, view, results, selection, hover, interactive);
                // Deflection spans and the hidden-items notice are drawn only in the live window.
                if (interactive && ShowDeflectionSpans)
                {
                    DrawLayer d = list.NewLayer();
                    DrawDeflectionSpans(d);
                }
                if (interactive && Hidden.Any)      // say why members are missing
                {
                    int n = HiddenCount();
                    // Placed 70 px above the bottom edge of the viewport.
                    if (n > 0) list.Current.SText(12, cam.Viewport.Height - 70, $"{n} member(s) / area(s) hidden – right-click → Show All", Color.FromArgb(255, 200, 90), true, TextAlign.Left);
                }
                return list;
            }
            finally { Renderer.Hidden = null; }
        }

        private DrawList BuildDrawListCore(Camera3D cam, ResultView view, AnalysisResult results,
            ISet<IModelItem> selection, IModelItem hover, bool interactive)
        {
            // Layers are drawn in the order they are added: the model and grid first, then the
            // influence, result or design overlay, highlighted members, and finally the tool
            // overlay.
            var list = new DrawList { Background = BackColor };
            Options.LoadsBriefly = LoadsForNow;
            DrawLayer model = list.Current;
            // The work plane grid appears only in the live window; gridlines and axes also appear
            // in pictures.
            if (Options.ShowGrid && interactive) Renderer.DrawWorkPlane(model, cam, Plane);
            if (Options.ShowGridLines) Renderer.DrawGridLines(model, cam, Model.Grid);
            Renderer.DrawAxes(model, cam);
            // The model itself is drawn unless a result picture replaces it.
            if (view == ResultView.None || view == ResultView.Design || results == null || Options.ShowUndeformed)
            {
                Renderer.DrawAreas(model, cam, Model, selection, hover, Options,
                    Options.ShowMesh ? DisplayMesh() : null);
                Renderer.DrawModel(model, cam, Model, selection, hover, Options);
            }
            if (Options.ShowMesh && MeshError != null)
                model.SText(12, cam.Viewport.Height - 90, "Mesh: " + MeshError, Color.Orange, true, TextAlign.Left);

            // An influence picture outranks result and design views; in a saved picture it appears
            // only when RenderPicture set the flag.
            if (Influence != null && (interactive || _influenceInPicture))
            {
                DrawLayer dim = list.NewLayer();
                // The overlay layer's Dim colour covers the model under it.
                dim.Dim = Color.FromArgb(120, 0, 0, 0);
                if (interactive) Renderer.DrawSelectionHalo(dim, Model, selection, hover);
                InfluenceRenderer.Draw(dim, cam, Model, Influence);
            }
            else if (view != ResultView.None && view != ResultView.Design)
            {
                if (results != null)
                {
                    DrawLayer overlay = list.NewLayer();
                    overlay.Dim = Color.FromArgb(150, 0, 0, 0);
                    // Selected members keep their colour over the dimmed results too.
                    if (interactive && (view != ResultView.Deformed || Options.ShowUndeformed))
                        Renderer.DrawSelectionHalo(overlay, Model, selection, hover);
                    ResultRenderer.Draw(overlay, cam, Model, results, view, DeformFactor * AnimationPhase,
                        DiagramFactor, ShellComponent, interactive ? selection : null, interactive ? hover : null);
                }
                else if (HasRunAnalysis) Renderer.Title(model, cam, "Results cleared because the model changed – press F5 to analyse again", Color.Orange);
            }
            else if (view == ResultView.Design)
            {
                if (Design != null)
                {
                    DrawLayer overlay = list.NewLayer();
                    overlay.Dim = Color.FromArgb(150, 0, 0, 0);
                    DesignRenderer.Serviceability = DesignServiceability;
                    DesignRenderer.Draw(overlay, cam, Model, Design, ResultRenderer.ShowValues, SlabComponent,
                        interactive ? selection : null, interactive ? hover : null);
                }
                else Renderer.Title(model, cam, "No design check yet – Design → Check (F6)", Color.Orange);
            }
            else if (Model.ActiveLoadCase is LoadCase lc)
            {
                // With no result picture, the active load case is named, with its self-weight
                // factor when not zero.
                Renderer.Title(model, cam, $"Load case {lc.Name} – {lc.Type}" +
                    (lc.SelfWeight != 0 ? $" (+ {lc.SelfWeight:0.##} × self-weight)" : ""), Color.FromArgb(150, 200, 255));
                if (lc.Spectrum != SpectrumDirection.None)
                    Renderer.Subtitle(model, cam, $"Response spectrum in {lc.Spectrum}: no applied loads – the seismic forces come from the modal analysis (Analysis → Spectrum). " +
                        "Press F5 and pick this case on the Results tab.");
            }

            // Selected and hovered loads are highlighted.
            if (interactive && LoadsPickable)
            {
                if (SelectedLoads.Count > 0)
                    foreach (LoadRef lr in ValidSelectedLoads())
                        LoadGlyph.Of(lr, cam)?.Highlight(model, Renderer.SelectColor, 3f);
                if (HoverLoad != null && !SelectedLoads.Contains(HoverLoad) && HoverLoad.CaseId == Model.ActiveLoadCaseId)
                    LoadGlyph.Of(HoverLoad, cam)?.Highlight(model, Renderer.HoverColor, 2.5f);
            }

            if (interactive && Highlighted.Count > 0)
            {
                DrawLayer hi = list.NewLayer();
                foreach (Member m in Highlighted)
                {
                    if (m.N1 == null || m.N2 == null) continue;
                    hi.Polyline(m.Sample(m is LineElement ? 1 : 24), HighlightColor, 7, false, true);
                }
            }

            if (interactive)
            {
                DrawLayer top = list.NewLayer();
                // The tool overlay and the snap marker are drawn last, on top of everything.
                _tool.DrawOverlay(top);
                DrawSnapMarker(top);
            }
            return list;
        }

        private static readonly Color HighlightColor = Color.FromArgb(60, 230, 90);

        /// <summary>The same picture into a bitmap (any size, camera unchanged); fit frames the model.</summary>
        public Bitmap RenderPicture(Size size, ResultView? view = null, AnalysisResult results = null, bool fit = false)
        {
            // Bitmap sides are at least 16 px; the live camera is cloned, so the view on screen is
            // untouched.
            var bmp = new Bitmap(Math.Max(16, size.Width), Math.Max(16, size.Height));
            Camera3D cam = Camera.Clone();
            Size from = cam.Viewport;
            cam.SetViewport(bmp.Size);
            // Without fit, the scale grows by the smaller size ratio, keeping the whole view in
            // frame: 800x600 to 1600x900 gives min(2, 1.5) = 1.5. A viewport under 16 px wide
            // always refits.
            if (fit || from.Width < 16) cam.Fit(SceneBox(), 60);
            else { cam.SetScale(cam.Scale * Math.Min((double)bmp.Width / from.Width, (double)bmp.Height / from.Height)); cam.SetDepthRange(SceneBox()); }
            using (Graphics g = Graphics.FromImage(bmp))
            {
                var v = view.HasValue ? view.Value : ResultView;
                // The flag is reset in finally, so a failed build cannot leave the influence
                // picture on in later frames.
                _influenceInPicture = !view.HasValue;       // a picture of a given view shows no influence line
                DrawList list;
                // An empty selection, no hover and interactive false: the picture shows no
                // hidden-item filtering, no work plane grid and no tool overlay.
                try { list = BuildDrawList(cam, v, results != null ? results : Results, new HashSet<IModelItem>(), null, false); }
                finally { _influenceInPicture = false; }
                // The print palette, when enabled, recolours the finished list before it is drawn.
                if (PrintPalette.Enabled) PrintPalette.Apply(list);
                var backend = new GdiBackend(g, bmp.Size);
                backend.Draw(list, cam);
            }
            return bmp;
        }

        private void DrawSnapMarker(DrawLayer d)
        {
            // No marker for the select tool, during pan or orbit, or when the last snap has kind
            // None.
            if (_tool is Tools.SelectTool || _panning || _orbiting || _lastSnap.Kind == SnapKind.None) return;
            Point3D w = _lastSnap.World;
            Color c; MarkerShape s; float px = 14;
            switch (_lastSnap.Kind)
            {
                case SnapKind.Node: c = Color.FromArgb(0, 170, 200); s = MarkerShape.Square; break;
                case SnapKind.Midpoint: c = Color.FromArgb(120, 230, 120); s = MarkerShape.Triangle; px = 16; break;
                case SnapKind.OnMember: c = Color.FromArgb(255, 140, 220); s = MarkerShape.Hourglass; px = 12; break;
                case SnapKind.GridIntersection: c = Color.FromArgb(255, 215, 80); s = MarkerShape.Diamond; px = 16; break;
                case SnapKind.GridLine: c = Color.FromArgb(255, 215, 80); s = MarkerShape.Circle; px = 10; break;
                default: c = Color.FromArgb(200, 255, 120, 0); s = MarkerShape.Cross; px = 12; break;
            }
            d.Marker(w, s, px, c, 2f);
            if (_lastSnap.GridLabel != null)
                d.Text(w, _lastSnap.GridLabel, c, 9, -22, true, TextAlign.Left, false);
            WorkPlane wp = Plane;
            // A snapped point off the work plane gets a thin line to its projection on the plane,
            // to show its height.
            if (!wp.Contains(w, Model.GeometryTolerance))
                d.TopLine(w, wp.Project(w), Color.FromArgb(140, c), 1f, true);
        }

        public void DrawHint(DrawLayer d, string text, Point3D at)
        {
            // Light text offset 14 px right and below the point.
            d.Text(at, text, Color.FromArgb(235, 235, 235), 14, 14, false, TextAlign.Left, true);
        }

        /// <summary>Length, in-plane angle and end coordinates label at a point-entry step.</summary>
        public void DrawDimension(DrawLayer d, Point3D a, Point3D b)
        {
            Point3D delta = b - a;
            WorkPlane wp = Plane;
            // The angle is measured in the work plane from its U axis: du = 3 and dv = 3 give 45°,
            // and du = 0 with dv = 2 gives 90°.
            double du = Point3D.Dot(delta, wp.U), dv = Point3D.Dot(delta, wp.V);
            double ang = Math.Atan2(dv, du) * 180.0 / Math.PI;
            // End coordinates are converted to display units and shown with up to three decimals.
            Func<double, string> f = x => DisplayUnits.Out(x, UnitKind.Length).ToString("0.###");
            DrawHint(d, $"L = {DisplayUnits.Text(delta.Length, UnitKind.Length, "0.###")}   ∠ {ang:0.#}° in plane   ({f(b.X)}, {f(b.Y)}, {f(b.Z)})", b);
        }

        /// <summary>
        /// The software surface: user-painted, double-buffered, redrawn on resize, and selectable
        /// so it can take keyboard focus.
        /// </summary>
        private sealed class SoftwareSurface : Control
        {
            public SoftwareSurface()
            {
                SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable |
                         ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                TabStop = true;
            }
        }
    }

    /// <summary>A key the canvas did not handle itself, offered to the host; true when the host used it.</summary>
    public delegate bool HotKeyHandler(Keys keyData);
}
