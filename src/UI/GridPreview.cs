/*
 * Paints a plan of the X and Y grid lines, each with a labelled bubble beyond one end, over a
 * faint sketch of the model's members, and a story column of Z levels on the right when any exist.
 * The bounds come from the grid extents joined with the model extents, then fall back to fixed
 * values when there is nothing to show or only one line on an axis. Every model point goes through
 * one scale-and-centre mapping.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

// Preview of the grid systems, drawn to the industry standard conventions: the plan shows X
// horizontally to the right and Y vertically upward, with each grid line's bubble outside, and the
// distances between consecutive lines marked; when there are Z levels, a story elevation profile
// is drawn beside the plan on the right side.
public class GridPreview : Panel {
	private GridSystem _grid;
	private DrawingModel _model;  // optional: gives the plan a backdrop of the existing drawing

	public GridPreview() {
		// Double buffering prevents flicker, and ResizeRedraw makes every resize recompute the
		// scale.
		SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
		BackColor = Color.White;
	}

	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public GridSystem Grid {
		get => _grid;
		// Assigning a grid repaints. Changes made inside the same instance need an Invalidate from
		// the owner.
		set { _grid = value; Invalidate(); }
	}

	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public DrawingModel Model {
		get => _model;
		set { _model = value; Invalidate(); }
	}

	protected override void OnPaint(PaintEventArgs e) {
		Graphics g = e.Graphics;
		g.Clear(BackColor);
		g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
		GridSystem grid = _grid;
		if (grid == null || grid.IsEmpty) {
			TextRenderer.DrawText(g, "No grid lines yet.\nUse Generate on the X, Y and Z tabs.",
				Font, ClientRectangle, SystemColors.GrayText,
				TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
			return;
		}
		// The story column takes at most 170 px or a third of the width. At width 600 it is 170;
		// at width 300 it is 100. The plan gets the rest.
		int storyWidth = grid.Z.Count > 0 ? System.Math.Min(170, ClientSize.Width / 3) : 0;
		DrawPlan(g, grid, new Rectangle(0, 0, ClientSize.Width - storyWidth, ClientSize.Height));
		if (storyWidth > 0)
			DrawStories(g, grid, new Rectangle(ClientSize.Width - storyWidth, 0, storyWidth, ClientSize.Height));
	}

	private void DrawPlan(Graphics g, GridSystem grid, Rectangle area) {
		Box3D e = grid.Extents();
		// An axis with no lines starts as an inverted range (MaxValue, MinValue), so the Min/Max
		// with the model extents below adopts the model's range. If nothing fills it, the check
		// minX > maxX catches it.
		double minX = grid.X.Count > 0 ? e.Min.X : double.MaxValue, maxX = grid.X.Count > 0 ? e.Max.X : double.MinValue;
		double minY = grid.Y.Count > 0 ? e.Min.Y : double.MaxValue, maxY = grid.Y.Count > 0 ? e.Max.Y : double.MinValue;
		if (_model != null && _model.Nodes.Count > 0) {
			Box3D eb = _model.Extents();
			minX = System.Math.Min(minX, eb.Min.X); maxX = System.Math.Max(maxX, eb.Max.X);
			minY = System.Math.Min(minY, eb.Min.Y); maxY = System.Math.Max(maxY, eb.Max.Y);
		}
		if (minX > maxX) { minX = -1; maxX = 1; }      // nothing at all: arbitrary viewport,
		if (minY > maxY) { minY = -1; maxY = 1; }      // so the circles below still have a size
		// The 1e-6 floor keeps the divisions in the scale from dividing by zero.
		double w = System.Math.Max(maxX - minX, 1e-6), h = System.Math.Max(maxY - minY, 1e-6);
		// A single X line at 6, with Y from 0 to 10, gets h = 10, so X spans 1 to 11 and w = 10,
		// giving a square band around the line.
		if (maxX - minX < 1e-9) { minX -= h / 2; maxX += h / 2; w = h; }   // single X line: band it
		if (maxY - minY < 1e-9) { minY -= w / 2; maxY += w / 2; h = w; }   // single Y line: band it
		// Leave room for the bubbles at the ends of the lines.
		double scale = System.Math.Min((area.Width - 116) / w, (area.Height - 116) / h);
		// An area no larger than the reserved 116 px draws no plan.
		if (scale <= 0)
			return;
		double cx = area.Left + area.Width / 2.0 - (minX + maxX) / 2.0 * scale;
		// The centre of the range lands at the centre of the area. Y is added here and subtracted
		// in p because screen Y grows downward.
		double cy = area.Top + area.Height / 2.0 + (minY + maxY) / 2.0 * scale;    // model Y up = screen Y up
		System.Func<double, double, PointF> p = (x, y) => new PointF((float)(cx + x * scale), (float)(cy - y * scale));

		// The existing drawing, faint, so the grid can be judged against it.
		if (_model != null) {
			using Pen backdrop = new Pen(Color.FromArgb(150, 160, 175), 2f);
			foreach (Member member in _model.Members()) {
				// LineElement members are sampled with 1 and others with 24, and consecutive
				// sample points are joined by straight segments.
				List<Point3D> poly = member.Sample(member is LineElement ? 1 : 24);
				for (int i = 0; i + 1 < poly.Count; i++)
					g.DrawLine(backdrop, p(poly[i].X, poly[i].Y), p(poly[i + 1].X, poly[i + 1].Y));
			}
		}

		using Pen axis = new Pen(Color.FromArgb(150, 120, 60)) { DashStyle = System.Drawing.Drawing2D.DashStyle.DashDot };
		using Pen bubble = new Pen(Color.FromArgb(120, 90, 30));
		using SolidBrush bubbleFill = new SolidBrush(Color.FromArgb(90, 60, 10));
		using SolidBrush dim = new SolidBrush(Color.DimGray);
		using Font labelFont = new Font("Segoe UI", 8f, FontStyle.Bold);
		using Font dimFont = new Font("Segoe UI", 7.5f);
		using StringFormat center = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };

		var xLines = GridSystem.SortedByCoordinate(grid.X);   // vertical lines: labelled along the bottom
		var yLines = GridSystem.SortedByCoordinate(grid.Y);   // horizontal lines: labelled along the left
		foreach (GridLine line in xLines) {
			// "top" is the minY end, which is lower on screen. The line is drawn 26 px past both
			// ends, and the 22 px bubble starts where the line ends at that side.
			PointF top = p(line.Coordinate, minY), bottom = p(line.Coordinate, maxY);
			g.DrawLine(axis, top.X, top.Y + 26, bottom.X, bottom.Y - 26);
			g.DrawEllipse(bubble, top.X - 11, top.Y + 26, 22, 22);
			g.DrawString(line.Label, labelFont, bubbleFill, new RectangleF(top.X - 30, top.Y + 26, 60, 22), center);
		}
		foreach (GridLine line in yLines) {
			PointF left = p(minX, line.Coordinate), right = p(maxX, line.Coordinate);
			g.DrawLine(axis, left.X - 26, left.Y, right.X + 26, right.Y);
			// The bubble sits left of the line end, 26 + 22 px out, and is centred on the line
			// vertically.
			g.DrawEllipse(bubble, left.X - 26 - 22, left.Y - 11, 22, 22);
			g.DrawString(line.Label, labelFont, bubbleFill, new RectangleF(left.X - 26 - 22 - 20, left.Y - 11, 62, 22), center);
		}
		// Distance between consecutive lines, to the outside of the plan.
		if (grid.ShowDimensions) {
			for (int i = 0; i + 1 < xLines.Count; i++) {
				// Each label is centred between two neighbouring sorted lines at maxY and raised
				// 42 px, past the line ends, which stop 26 px beyond maxY.
				PointF mid = p((xLines[i].Coordinate + xLines[i + 1].Coordinate) / 2, maxY);
				// Coordinates stay in model units. Only the displayed difference is converted
				// through DisplayUnits.Out.
				g.DrawString(GridSystem.FormatShort(DisplayUnits.Out(xLines[i + 1].Coordinate - xLines[i].Coordinate, UnitKind.Length)),
					dimFont, dim, new RectangleF(mid.X - 40, mid.Y - 26 - 16, 80, 14), center);
			}
			for (int i = 0; i + 1 < yLines.Count; i++) {
				// Y distances are placed to the right of the maxX end, just past the 26 px line
				// extension.
				PointF mid = p(maxX, (yLines[i].Coordinate + yLines[i + 1].Coordinate) / 2);
				g.DrawString(GridSystem.FormatShort(DisplayUnits.Out(yLines[i + 1].Coordinate - yLines[i].Coordinate, UnitKind.Length)),
					dimFont, dim, new RectangleF(mid.X + 26 - 4, mid.Y - 7, 50, 14), center);
			}
		}
		g.DrawString("Plan (X →, Y ↑)", dimFont, dim, area.Left + 6, area.Top + 4);
	}

	private void DrawStories(Graphics g, GridSystem grid, Rectangle area) {
		var items = GridSystem.SortedByCoordinate(grid.Z);
		// items is never empty here, because OnPaint only calls DrawStories when Z has lines.
		double minZ = items[0].Coordinate, maxZ = items[items.Count - 1].Coordinate;
		double span = System.Math.Max(maxZ - minZ, 1e-9);
		// Leaves 40 px at the top and bottom. With one level the scale is 0 and the level is
		// placed at mid-height instead.
		double scale = items.Count > 1 ? (area.Height - 80) / span : 0;
		using Pen axis = new Pen(Color.Gainsboro);
		using Pen level = new Pen(Color.FromArgb(150, 120, 60), 1.5f);
		using SolidBrush labelBrush = new SolidBrush(Color.FromArgb(90, 60, 10));
		using SolidBrush dim = new SolidBrush(Color.DimGray);
		using Font labelFont = new Font("Segoe UI", 8f, FontStyle.Bold);
		using Font dimFont = new Font("Segoe UI", 7.5f);
		g.DrawLine(axis, area.Left, area.Top, area.Left, area.Bottom);
		g.DrawString("Stories (Z ↑)", dimFont, dim, area.Left + 6, area.Top + 4);
		float prevY = 0;
		for (int i = 0; i < items.Count; i++) {
			// Example: height 600 with levels from 0 to 11 gives a scale of 560/11 ≈ 50.9, so a
			// level at 4 sits about 244 px above Bottom.
			float y = items.Count > 1 ? (float)(area.Bottom - 40 - (items[i].Coordinate - minZ) * scale) : area.Top + area.Height / 2f;
			g.DrawLine(level, area.Left + 12, y, area.Left + 52, y);
			g.DrawString($"{items[i].Label}  ({GridSystem.FormatShort(DisplayUnits.Out(items[i].Coordinate, UnitKind.Length))})",
				labelFont, labelBrush, area.Left + 56, y - 8);
			// prevY holds the screen y of the level below, so the story height is printed midway
			// between the two levels.
			if (i > 0 && grid.ShowDimensions)
				g.DrawString(GridSystem.FormatShort(DisplayUnits.Out(items[i].Coordinate - items[i - 1].Coordinate, UnitKind.Length)),
					dimFont, dim, area.Left + 16, (y + prevY) / 2 - 7);
			prevY = y;
		}
	}
}
