/*
 * The member results window: the diagrams of one member of the canvas's shown result set (axial
 * force, shear, moment and deflection along it), a cursor that is moved with the slider, a click or
 * drag on the diagrams, the mouse wheel or the arrow keys, and the values read at the cursor. It is
 * bound to one canvas and follows that canvas's result changes; "Hide offsets" leaves out the end
 * offsets (rigid zones) as the model view does and reports the change to the host.
 */
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.View;

namespace SOLLAVIK.Frame3D.UI;

public sealed class MemberResultsForm : Form
{
    private const int Steps = 1000;
    private static readonly string[] Titles = { "N", "Vy", "Mz", "δ" };
    private static readonly UnitKind[] Kinds = { UnitKind.Force, UnitKind.Force, UnitKind.Moment, UnitKind.Length };
    private static readonly string[] Formats = { "0.###", "0.###", "0.###", "0.#####" };

    private readonly MemberResultsPlot _plot = new MemberResultsPlot();
    private readonly TrackBar _slider = new TrackBar();
    private readonly Label _values = new Label();
    private readonly CheckBox _hide = new CheckBox();
    private Member? _member;
    private double _fraction;
    private bool _syncing;

    /// <summary>The canvas whose results the window shows.</summary>
    public DrawingCanvas Canvas { get; }

    /// <summary>Called with the new setting when the user switches "Hide offsets".</summary>
    public Action<bool>? HideRigidZonesChanged { get; set; }

    public bool HideRigidZones
    {
        get => _hide.Checked;
        set { _syncing = true; _hide.Checked = value; _syncing = false; _plot.Invalidate(); ShowValues(); }
    }

    public MemberResultsForm(DrawingCanvas canvas)
    {
        Canvas = canvas;
        Text = "Member results";
        Font = SystemFonts.MessageBoxFont;
        FormBorderStyle = FormBorderStyle.SizableToolWindow;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.Manual;
        Size = new Size(520, 640);
        KeyPreview = true;

        _values.Dock = DockStyle.Bottom;
        _values.Height = 62;
        _values.Padding = new Padding(8, 4, 8, 4);
        _slider.Dock = DockStyle.Bottom;
        _slider.Minimum = 0;
        _slider.Maximum = Steps;
        _slider.TickStyle = TickStyle.None;
        _slider.ValueChanged += (s, e) => { if (!_syncing) MoveTo(_slider.Value / (double)Steps); };
        _hide.Dock = DockStyle.Top;
        _hide.Text = "Hide offsets (start the diagrams at the face of the support)";
        _hide.Padding = new Padding(8, 2, 0, 2);
        _hide.CheckedChanged += (s, e) => { _plot.Invalidate(); ShowValues(); if (!_syncing) HideRigidZonesChanged?.Invoke(_hide.Checked); };
        _plot.Dock = DockStyle.Fill;
        _plot.Painter = PaintDiagrams;
        _plot.Picked = f => MoveTo(f);
        _plot.Wheel = d => MoveTo(_fraction + Math.Sign(d) * 0.01);
        Controls.Add(_plot);
        Controls.Add(_hide);
        Controls.Add(_slider);
        Controls.Add(_values);

        Canvas.ResultsChanged += Canvas_ResultsChanged;
        FormClosed += (s, e) => Canvas.ResultsChanged -= Canvas_ResultsChanged;
    }

    private void Canvas_ResultsChanged(object? sender, EventArgs e) { _plot.Invalidate(); ShowValues(); }

    /// <summary>Shows a member with the cursor at a fraction of its length.</summary>
    public void ShowMember(Member member, double fraction)
    {
        _member = member;
        Text = $"Member {member.Id} results";
        MoveTo(fraction);
        _plot.Invalidate();
    }

    private void MoveTo(double fraction)
    {
        _fraction = Math.Max(0, Math.Min(1, fraction));
        _syncing = true;
        _slider.Value = (int)Math.Round(_fraction * Steps);
        _syncing = false;
        _plot.Invalidate();
        ShowValues();
    }

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        if (keyData is Keys.Left or Keys.Down) { MoveTo(_fraction - 0.01); return true; }
        if (keyData is Keys.Right or Keys.Up) { MoveTo(_fraction + 0.01); return true; }
        return base.ProcessCmdKey(ref msg, keyData);
    }

    /// <summary>The pieces of the member in the shown result set, with the stretch of each that is drawn.</summary>
    private List<(AnalysisElement e, double xa, double xb)> Pieces()
    {
        var list = new List<(AnalysisElement, double, double)>();
        AnalysisResult? r = Canvas.Results;
        if (r == null || _member == null) return list;
        foreach (AnalysisElement e in r.Elements)
        {
            if (e.Source != _member || e.L <= 0) continue;
            double xa = 0, xb = e.L;
            if (HideRigidZones && !ResultRenderer.ShownPart(e, out xa, out xb)) continue;
            list.Add((e, xa, xb));
        }
        return list;
    }

    private static double Value(AnalysisElement e, int k, double x) => k switch
    {
        0 => e.N(x),
        1 => e.Vy(x),
        2 => e.Mz(x),
        _ => e.DisplacementAt(x).Length,
    };

    private static double FractionAt(AnalysisElement e, double x) => e.T0 + (e.T1 - e.T0) * x / e.L;

    /// <summary>The piece and station at a fraction of the member, or false where nothing is drawn.</summary>
    private static bool StationAt(List<(AnalysisElement e, double xa, double xb)> pieces, double f, out AnalysisElement? el, out double x)
    {
        foreach (var p in pieces)
        {
            double fa = FractionAt(p.e, p.xa), fb = FractionAt(p.e, p.xb);
            if (f < Math.Min(fa, fb) - 1e-9 || f > Math.Max(fa, fb) + 1e-9 || fa == fb) continue;
            el = p.e;
            x = p.xa + (p.xb - p.xa) * (f - fa) / (fb - fa);
            return true;
        }
        el = null; x = 0;
        return false;
    }

    private void ShowValues()
    {
        if (_member == null || Canvas.Results == null) { _values.Text = "Run the analysis, then double-click a member."; return; }
        double len = _member.Length;
        string head = $"x = {DisplayUnits.Text(_fraction * len, UnitKind.Length, "0.###")}  ({_fraction:0.###} L)   {Canvas.Results.Title}";
        if (!StationAt(Pieces(), _fraction, out AnalysisElement? e, out double x)) { _values.Text = head + "\r\n(inside an end offset)"; return; }
        var parts = new List<string>();
        for (int k = 0; k < Titles.Length; k++)
            parts.Add($"{Titles[k]} = {DisplayUnits.Text(Value(e!, k, x), Kinds[k], Formats[k])}");
        _values.Text = head + "\r\n" + string.Join("    ", parts);
    }

    /// <summary>Draws the four diagrams one above the other, with the cursor line across them.</summary>
    private void PaintDiagrams(Graphics g, Rectangle area)
    {
        g.Clear(Color.White);
        var pieces = Pieces();
        if (pieces.Count == 0)
        {
            TextRenderer.DrawText(g, Canvas.Results == null ? "No results: run the analysis (F5)." : "No results for this member.",
                Font, area, SystemColors.GrayText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            return;
        }
        int left = area.Left + MemberResultsPlot.PlotLeft, width = Math.Max(10, area.Width - MemberResultsPlot.PlotLeft - MemberResultsPlot.RightGap);
        int band = area.Height / Titles.Length;
        using var axis = new Pen(Color.FromArgb(160, 165, 175));
        using var curve = new Pen(Color.FromArgb(40, 90, 180), 1.6f);
        using var fill = new SolidBrush(Color.FromArgb(60, 40, 90, 180));
        for (int k = 0; k < Titles.Length; k++)
        {
            int top = area.Top + k * band, mid = top + band / 2;
            // The samples of every piece, by fraction along the member.
            var samples = new List<(double f, double v)>();
            foreach (var p in pieces)
                for (int i = 0; i <= 24; i++)
                {
                    double x = p.xa + (p.xb - p.xa) * i / 24.0;
                    samples.Add((FractionAt(p.e, x), Value(p.e, k, x)));
                }
            samples.Sort((a, b) => a.f.CompareTo(b.f));
            double max = 0;
            foreach (var s in samples) max = Math.Max(max, Math.Abs(s.v));
            double scale = max > 1e-12 ? (band / 2 - 14) / max : 0;
            g.DrawLine(axis, left, mid, left + width, mid);
            var pts = new List<PointF> { new PointF(left + (float)(samples[0].f * width), mid) };
            foreach (var s in samples) pts.Add(new PointF(left + (float)(s.f * width), mid - (float)(s.v * scale)));
            pts.Add(new PointF(left + (float)(samples[^1].f * width), mid));
            g.FillPolygon(fill, pts.ToArray());
            g.DrawLines(curve, pts.ToArray());
            string label = $"{Titles[k]}  max |{Titles[k]}| = {DisplayUnits.Text(max, Kinds[k], Formats[k])}";
            TextRenderer.DrawText(g, label, Font, new Point(left, top + 2), Color.FromArgb(60, 65, 75));
        }
        using var cursor = new Pen(Color.FromArgb(230, 120, 20), 1.5f);
        float cx = left + (float)(_fraction * width);
        g.DrawLine(cursor, cx, area.Top, cx, area.Bottom);
    }
}
