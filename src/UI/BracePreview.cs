/*
 * Paints one brace-end connection of the brace connections dialog: the support member (a beam
 * below or a column to the left), the gusset plate welded to it, the brace coming in at its angle,
 * and the bolts, or for an HSS brace the knife plate slotted into it. Show and Highlight only store
 * their values and invalidate; OnPaint lays the parts out in millimetres along the brace (s) and
 * across it (t), turns them into the view by the brace angle and scales the whole to fit. Empty is
 * the text shown when there is nothing to draw, and a reason is laid over the drawing as a banner.
 */
using System.Drawing.Drawing2D;
using System.Globalization;
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>The gusset connection at a brace end, drawn from the values in the grid.</summary>
public sealed class BracePreview : Control
{
	private static readonly Color Ink = Color.FromArgb(45, 55, 72);
	private static readonly Color Dim = Color.FromArgb(90, 100, 115);
	private static readonly Color Hot = Color.FromArgb(230, 120, 20);
	private static readonly Color PlateFill = Color.FromArgb(205, 218, 238);
	private static readonly Color SteelFill = Color.FromArgb(150, 172, 205);
	private static readonly Color BoltColor = Color.FromArgb(192, 57, 43);

	private BraceConnection? _c;
	private Sections.Section? _section;
	private ShapeData? _brace, _support;
	private bool _toColumn;
	private string _supportLabel = "";
	private double _angle = 45;
	private string? _reason;
	private string _highlight = "";
	private string _empty = "";

	public BracePreview()
	{
		DoubleBuffered = true;
		ResizeRedraw = true;
		BackColor = Color.White;
		Font = new Font("Segoe UI", 8.25f);
	}

	/// <summary>The text shown when no connection is drawn.</summary>
	public string Empty
	{
		get => _empty;
		set { _empty = value ?? ""; Invalidate(); }
	}

	/// <summary>Which part to point out — a property name of BraceConnection, or "" for none.</summary>
	public string Highlight
	{
		get => _highlight;
		set { _highlight = value ?? ""; Invalidate(); }
	}

	/// <summary>
	/// What to draw: the connection (null to clear), the brace section and shape, the shape of the
	/// member the gusset is welded to (null when there is none), whether that member is a column,
	/// its label, the angle between brace and support in degrees, and why it is not designed.
	/// </summary>
	public void Show(BraceConnection? c, Sections.Section? section, ShapeData? brace, ShapeData? support,
		bool toColumn, string supportLabel, double angle, string? reason)
	{
		_c = c;
		_section = section;
		_brace = brace;
		_support = support;
		_toColumn = toColumn;
		_supportLabel = supportLabel ?? "";
		_angle = angle;
		_reason = reason;
		Invalidate();
	}

	private bool Hl(params string[] names)
	{
		foreach (string n in names) if (string.Equals(n, _highlight, StringComparison.Ordinal)) return true;
		return false;
	}

	private bool GussetHot => Hl("Thickness", "Width", "FreeLength", "K", "Fy", "Fu");
	private bool BoltsHot => Hl("BoltDiameter", "Grade", "SlipFactor", "SlipKind", "ThreadsExcluded", "BoltsPerLine", "Lines", "Pitch", "Gage", "EndDistance", "EdgeDistance");
	private bool KnifeHot => Hl("KnifeThickness", "KnifeWidth", "SlotWeld", "SlotWeldLength", "Joint", "LapWeld", "LapWeldLength");
	private bool WeldHot => Hl("SupportWeld", "SupportWeldLength", "Fexx");

	protected override void OnPaint(PaintEventArgs e)
	{
		var g = e.Graphics;
		g.SmoothingMode = SmoothingMode.AntiAlias;
		g.Clear(BackColor);
		var c = _c;
		if (c == null || _brace == null)
		{
			TextRenderer.DrawText(g, _empty, Font, ClientRectangle, Dim,
				TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
			return;
		}

		// ---- the parts in mm, along the brace (s) and across it (t) ----
		double theta = Math.Max(10, Math.Min(90, _angle)) * Math.PI / 180;
		double w = _brace.H > 0 ? _brace.H : 100;                      // brace depth in the view
		double depth = _support != null && _support.H > 0 ? _support.H : 300;
		bool hss = c.Kind == BraceKind.Hss;
		int n = Math.Max(1, c.BoltsPerLine), lines = Math.Max(1, c.Lines);
		double pitch = Math.Max(0, c.Pitch), gage = lines > 1 ? Math.Max(0, c.Gage) : 0, le = Math.Max(0, c.EndDistance);
		double boltRun = (n - 1) * pitch;
		// The brace (or the knife plate) starts where its corner clears the support face, beyond the
		// free length of the gusset.
		double s0 = Math.Max(0, c.FreeLength) + w / 2 / Math.Tan(theta);
		double lap = hss
			? (c.Joint == KnifeJoint.Bolted ? 2 * le + boltRun : Math.Max(0, c.LapWeldLength))
			: 2 * le + boltRun;
		double sGusset = s0 + lap;                                       // far edge of the gusset
		double sBrace = hss ? sGusset + 25 : s0;                         // end of the brace
		double sEnd = Math.Max(sGusset, sBrace + (hss ? c.SlotWeldLength : 0)) + Math.Max(2 * w, 0.5 * lap);
		// The gusset width at the end of the connection: the entered width or the Whitmore width.
		double whitmore = (hss ? (c.KnifeWidth > 0 ? c.KnifeWidth : w) : gage * (lines - 1)) + 2 * lap * Math.Tan(Math.PI / 6);
		double bg = Math.Max(c.Width > 0 ? c.Width : whitmore, Math.Max(w, gage * (lines - 1) + 2 * c.EdgeDistance));

		// ---- into the view: a beam face along x, or a column face along y ----
		double ux = _toColumn ? Math.Sin(theta) : Math.Cos(theta), uy = _toColumn ? Math.Cos(theta) : Math.Sin(theta);
		PointF2 P(double s, double t) => new(s * ux + t * uy, s * uy - t * ux);
		// Brace points that would fall behind the support face are held on it.
		PointF2 OnFace(PointF2 p) => _toColumn ? new(Math.Max(0, p.X), p.Y) : new(p.X, Math.Max(0, p.Y));
		PointF2 Face(PointF2 p) => _toColumn ? new(0, p.Y) : new(p.X, 0);

		var gussetPts = new List<PointF2>();
		foreach (var p in new[] { P(sGusset, -bg / 2), P(sGusset, bg / 2), P(s0 - 10, -w / 2 - 20), P(s0 - 10, w / 2 + 20) })
		{
			gussetPts.Add(OnFace(p));
			gussetPts.Add(Face(OnFace(p)));
		}
		var gusset = Hull(gussetPts);
		var brace = new[] { P(sBrace, -w / 2), P(sEnd, -w / 2), P(sEnd, w / 2), P(sBrace, w / 2) };

		// The support band spans the gusset's face with some room on either side.
		double lo = double.MaxValue, hi = double.MinValue;
		foreach (var p in gusset) { double v = _toColumn ? p.Y : p.X; lo = Math.Min(lo, v); hi = Math.Max(hi, v); }
		double room = Math.Max(0.3 * (hi - lo), depth);
		var supportBand = _toColumn
			? new[] { new PointF2(-depth, lo - room), new PointF2(0, lo - room), new PointF2(0, hi + room), new PointF2(-depth, hi + room) }
			: new[] { new PointF2(lo - room, -depth), new PointF2(hi + room, -depth), new PointF2(hi + room, 0), new PointF2(lo - room, 0) };

		// ---- scale to the client area ----
		double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
		foreach (var arr in new[] { gusset, brace, supportBand })
			foreach (var p in arr) { minX = Math.Min(minX, p.X); maxX = Math.Max(maxX, p.X); minY = Math.Min(minY, p.Y); maxY = Math.Max(maxY, p.Y); }
		var r = new Rectangle(12, 40, ClientSize.Width - 24, ClientSize.Height - 52);
		double scale = Math.Min(r.Width / Math.Max(1, maxX - minX), r.Height / Math.Max(1, maxY - minY));
		if (!(scale > 0)) return;
		double ox = r.Left + (r.Width - (maxX - minX) * scale) / 2, oy = r.Bottom - (r.Height - (maxY - minY) * scale) / 2;
		PointF V(PointF2 p) => new((float)(ox + (p.X - minX) * scale), (float)(oy - (p.Y - minY) * scale));
		PointF[] Vs(IList<PointF2> pts) { var a = new PointF[pts.Count]; for (int i = 0; i < a.Length; i++) a[i] = V(pts[i]); return a; }

		// ---- paint ----
		bool supportHot = Hl("Support");
		using (var b = new SolidBrush(Color.FromArgb(225, 229, 236))) g.FillPolygon(b, Vs(supportBand));
		using (var pen = new Pen(supportHot ? Hot : Ink, supportHot ? 2 : 1)) g.DrawPolygon(pen, Vs(supportBand));

		using (var b = new SolidBrush(GussetHot ? Color.FromArgb(245, 200, 150) : PlateFill)) g.FillPolygon(b, Vs(gusset));
		using (var pen = new Pen(GussetHot ? Hot : Ink, GussetHot ? 1.8f : 1.2f)) g.DrawPolygon(pen, Vs(gusset));

		// The weld along the support face, under the gusset.
		double wlo = double.MaxValue, whi = double.MinValue;
		foreach (var p in gusset)
			if (Math.Abs(_toColumn ? p.X : p.Y) < 1e-6) { double v = _toColumn ? p.Y : p.X; wlo = Math.Min(wlo, v); whi = Math.Max(whi, v); }
		if (whi > wlo)
		{
			var a = _toColumn ? new PointF2(0, wlo) : new PointF2(wlo, 0);
			var z = _toColumn ? new PointF2(0, whi) : new PointF2(whi, 0);
			using var weld = new Pen(WeldHot ? Hot : Ink, WeldHot ? 5 : 3.5f);
			g.DrawLine(weld, V(a), V(z));
		}

		if (hss)
		{
			// The knife plate: from the gusset into the slot of the brace.
			double kw = c.KnifeWidth > 0 ? c.KnifeWidth : w * 0.9;
			var knife = new[] { P(s0, -kw / 2), P(sBrace + c.SlotWeldLength, -kw / 2), P(sBrace + c.SlotWeldLength, kw / 2), P(s0, kw / 2) };
			using (var b = new SolidBrush(KnifeHot ? Color.FromArgb(245, 170, 90) : Color.FromArgb(176, 196, 222))) g.FillPolygon(b, Vs(knife));
			using (var pen = new Pen(KnifeHot ? Hot : Ink, KnifeHot ? 1.8f : 1)) g.DrawPolygon(pen, Vs(knife));
		}

		using (var b = new SolidBrush(Color.FromArgb(200, SteelFill))) g.FillPolygon(b, Vs(brace));
		using (var pen = new Pen(Ink, 1.2f)) g.DrawPolygon(pen, Vs(brace));
		// The brace line back to the work point.
		using (var axis = new Pen(Dim, 1) { DashStyle = DashStyle.DashDot }) g.DrawLine(axis, V(P(0, 0)), V(P(sEnd, 0)));

		if (c.HasBolts())
		{
			// Bolts from the end distance on: in the brace, or in the knife plate's lap on the gusset.
			double first = hss ? s0 + le : sBrace + le;
			float rad = (float)Math.Max(2, Math.Max(1, c.BoltDiameter) / 2 * scale);
			using var bolt = new SolidBrush(BoltsHot ? Hot : BoltColor);
			for (int i = 0; i < n; i++)
				for (int j = 0; j < lines; j++)
				{
					var p = V(P(first + i * pitch, (j - (lines - 1) / 2.0) * gage));
					g.FillEllipse(bolt, p.X - rad, p.Y - rad, 2 * rad, 2 * rad);
				}
		}

		// ---- labels ----
		using var ink = new SolidBrush(Ink);
		string Mm(double v) => v.ToString("0", CultureInfo.CurrentCulture);
		string title = $"{_section?.Name ?? "Brace"} – {DescribedEnumConverter.Text(c.Kind)}, gusset {Mm(c.Thickness)} mm to {(_toColumn ? "column" : "beam")} {_supportLabel}";
		g.DrawString(title, Font, ink, 8, 4);
		string sub = $"θ = {_angle.ToString("0.#", CultureInfo.CurrentCulture)}°   L1 = {Mm(c.FreeLength)} mm   bg = {Mm(bg)} mm"
			+ (c.HasBolts() ? $"   {n} × {lines} bolts Ø{Mm(c.BoltDiameter)}, s = {Mm(pitch)} mm" : "");
		using (var dim = new SolidBrush(Dim)) g.DrawString(sub, Font, dim, 8, 20);

		if (!string.IsNullOrEmpty(_reason))
		{
			var banner = new Rectangle(8, 40, ClientSize.Width - 16, 40);
			using (var bg2 = new SolidBrush(Color.FromArgb(235, 255, 240, 235))) g.FillRectangle(bg2, banner);
			TextRenderer.DrawText(g, "Not designed: " + _reason, Font, banner, Color.Firebrick, TextFormatFlags.Left | TextFormatFlags.WordBreak);
		}
	}

	/// <summary>A point of the drawing in mm.</summary>
	private readonly struct PointF2
	{
		public readonly double X, Y;
		public PointF2(double x, double y) { X = x; Y = y; }
	}

	/// <summary>The convex hull of the points, counter-clockwise (monotone chain).</summary>
	private static PointF2[] Hull(List<PointF2> pts)
	{
		pts.Sort((a, b) => a.X != b.X ? a.X.CompareTo(b.X) : a.Y.CompareTo(b.Y));
		double Cross(PointF2 o, PointF2 a, PointF2 b) => (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
		var h = new PointF2[2 * pts.Count];
		int k = 0;
		for (int i = 0; i < pts.Count; i++)
		{
			while (k >= 2 && Cross(h[k - 2], h[k - 1], pts[i]) <= 0) k--;
			h[k++] = pts[i];
		}
		for (int i = pts.Count - 2, t = k + 1; i >= 0; i--)
		{
			while (k >= t && Cross(h[k - 2], h[k - 1], pts[i]) <= 0) k--;
			h[k++] = pts[i];
		}
		Array.Resize(ref h, Math.Max(1, k - 1));
		return h;
	}
}
