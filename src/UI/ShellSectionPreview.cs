/*
 * Previews a shell section's cross-section, choosing the drawing from the kind of section. OnPaint
 * asks the section for its type, passing the material it references in Model. It then hands an
 * inset box to the slab, laminate or stud-wall routine. Assigning Section repaints at once, and
 * nothing is drawn until both Section and Model are set. Lengths are held in metres and shown as
 * millimetres or inches.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.UI
{
    /// <summary>
    /// Cross-section drawing for an area <see cref="ShellSection"/>: the elevation of the slab,
    /// the plies of a laminate stacked from the bottom face to the top, or the wall made as a panel
    /// with its studs. It states what the section is standing for. The thicknesses are drawn
    /// to scale; the details are drawn as a guide. The model is carried through
    /// <see cref="SectionOf"/> so a wall can look its stud up (the stud is an ordinary section
    /// from the shared library).
    /// </summary>
    public class ShellSectionPreview : Panel
    {
        private ShellSection _section;

        public ShellSectionPreview()
        {
            // Double buffering stops flicker. ResizeRedraw repaints the whole panel on resize,
            // because every layout below is computed from Width and Height.
            DoubleBuffered = true;
            ResizeRedraw = true;
            BackColor = Color.White;
        }

        public DrawingModel Model { get; set; }

        /// <summary>The shared library, as a model needs it (the stud of a wall).</summary>
        public Func<int, Section> SectionOf { get; set; }

        public ShellSection Section
        {
            get => _section;
            // Invalidate makes a newly assigned section appear without waiting for another paint.
            set { _section = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            var shell = _section;
            // The section type is resolved through the model's material, so a section without a
            // model cannot be classified.
            if (shell == null || Model == null) return;
            // The box is inset 20 px left and right and 16 px top and bottom. Math.Max keeps it at
            // least 10 px, so a 30 px wide panel gives a box 10 px wide instead of -10.
            var box = new Rectangle(20, 16, Math.Max(10, Width - 40), Math.Max(10, Height - 32));
            switch (shell.TypeOf(Model.GetMaterial(shell.MaterialId)))
            {
                case ShellSectionType.Laminated: DrawLaminate(g, shell, box); break;
                case ShellSectionType.StudWall: DrawStudWall(g, shell, box); break;
                case ShellSectionType.ReinforcedConcrete: DrawSlab(g, shell, box, true); break;
                // Any type other than laminate, wall or concrete is drawn as a plain strip without
                // bars and captioned isotropic.
                default: DrawSlab(g, shell, box, false); break;
            }
        }

        /// <summary>An elevation of a unit-width strip: the thickness, the bars (concrete) and
        /// the face they are set at.</summary>
        private void DrawSlab(Graphics g, ShellSection s, Rectangle box, bool concrete)
        {
            // The strip height is capped at 70 px and centred, so it is not to scale with the
            // thickness. A 200 px box gives h = 70 and y = top + 65.
            int h = Math.Min(box.Height - 20, 70);
            int y = box.Top + (box.Height - h) / 2;
            var r = new Rectangle(box.Left, y, box.Width, h);
            using (Brush b = new SolidBrush(concrete ? Color.FromArgb(215, 215, 210) : Color.FromArgb(205, 215, 230)))
                g.FillRectangle(b, r);
            g.DrawRectangle(Pens.DimGray, r);
            if (concrete && s.Reinforced)
            {
                // The thickness in millimetres is floored at 1 so the divisions by hm below cannot
                // divide by zero.
                double hm = Math.Max(s.Thickness * 1000, 1);
                Action<int, bool> line = (k, top) =>
                {
                    double sp = s.Spacing(k);
                    double dia = RebarSizes.Diameter(s.Bar(k));
                    // A layer with no spacing or no bar diameter is skipped, leaving only the
                    // layers that are given.
                    if (sp <= 0 || dia <= 0) return;
                    // EffectiveDepth / hm is a fraction of the thickness mapped onto the h pixel
                    // strip, measured from the opposite face for the two layers.
                    float yb = (float)(top ? y + h * (1 - s.EffectiveDepth(k) / hm) : y + h * (s.EffectiveDepth(k) / hm));
                    // The scale maps the 1000 mm strip onto the box width, and x0 nudges the bars
                    // 6 px in from the left edge.
                    float x0 = box.Left + 6, scale = box.Width / 1000f;
                    // Bars start half a spacing in and repeat every spacing below 1000 mm. A
                    // spacing of 200 gives bars at 100, 300, 500, 700 and 900, which is five bars.
                    for (double xx = sp / 2; xx < 1000; xx += sp)
                    {
                        // The bar radius scales like the thickness but never falls below 2.5 px,
                        // so thin bars stay visible.
                        float rr = Math.Max(2.5f, (float)(dia / 2 * h / hm));
                        g.FillEllipse(Brushes.SaddleBrown, x0 + (float)xx * scale - rr, yb - rr, 2 * rr, 2 * rr);
                    }
                };
                // Only layers 1 and 3 are drawn, as the bars along y.
                line(1, true); line(3, false);
            }
            // A missing material leaves the name empty rather than failing.
            string name = Model.GetMaterial(s.MaterialId)?.Name ?? "";
            DrawText(g, "t = " + DisplayUnits.Text(s.Thickness, UnitKind.Length, "0.###") + "   " + name, r, true);
            using (var small = new Font(Font.FontFamily, 8f))
                g.DrawString(concrete ? (s.Reinforced ? "bars along y shown (1 m of slab)" : "reinforcement not given: the design reports what is needed") : "isotropic",
                    small, Brushes.Gray, box.Left, y + h + 4);
            g.DrawString("+z", Font, Brushes.Gray, box.Right - 18, y - 16);
        }

        /// <summary>A laminate as a stack of plies from the bottom face (-z) up to the top (+z),
        /// each drawn to its thickness and labelled with its material and direction.</summary>
        private void DrawLaminate(Graphics g, ShellSection s, Rectangle box)
        {
            if (s.Plies == null || s.Plies.Count == 0) { DrawText(g, "no plies", box, false); return; }
            // Negative ply thicknesses add nothing to the total.
            double total = 0; foreach (var p in s.Plies) total += Math.Max(0, p.Thickness);
            int n = s.Plies.Count;
            // Each ply gets 14 px plus a share of the rest in proportion to its thickness. With a
            // 200 px box and plies of 2, 2 and 4 mm, coreH is 158 and the heights are 53.5, 53.5
            // and 93.
            float minH = 14, coreH = Math.Max(0, box.Height - minH * n);
            // Plies are stacked from the box bottom upward, so the first ply is the -z face.
            float y = box.Bottom;
            // Two alternating tones keep neighbouring plies apart.
            var fill = new Color[] { Color.FromArgb(236, 214, 170), Color.FromArgb(214, 186, 140) };
            for (int i = 0; i < n; i++)
            {
                var p = s.Plies[i];
                float h = minH + (float)(total > 0 ? coreH * p.Thickness / total : 0);
                var slice = new RectangleF(box.Left, y - h, box.Width, h);
                using (Brush b = new SolidBrush(fill[i % 2])) g.FillRectangle(b, slice);
                // The IEEERemainder folds the angle into ±90 before taking its absolute value.
                // This sends 180 to 0, which is skipped, and 135 to 45, which is drawn.
                double theta = Math.Abs(Math.IEEERemainder(p.Angle, 180));
                if (theta > 0.5)
                {
                    // Grain drawn at the ply's own angle so the stacking reads as itself.
                    using (var grain = new Pen(Color.FromArgb(120, 120, 90, 40)))
                    {
                        // The clip is saved and restored so the grain stays inside this ply
                        // without affecting later drawing.
                        var clip = g.Clip;
                        g.SetClip(slice);
                        double a = p.Angle * Math.PI / 180.0;
                        // The vertical component is negated because screen y grows downward. It is
                        // also flattened by 0.3, and the lines start 400 px outside the box so the
                        // whole slice is covered.
                        float dx = (float)Math.Cos(a) * 400, dy = (float)-Math.Sin(a) * 400 * 0.3f;
                        for (float x = box.Left - 400; x < box.Right + 400; x += 12)
                            g.DrawLine(grain, x - dx, slice.Top + h / 2 - dy, x + dx, slice.Top + h / 2 + dy);
                        g.Clip = clip;
                    }
                }
                g.DrawRectangle(Pens.DimGray, slice.X, slice.Y, slice.Width, slice.Height);
                // The label uses inches when feet or inches are the display unit, and millimetres
                // otherwise. A 0.003 m ply reads 3 mm or 0.118 in.
                string mat = DisplayUnits.Shown.Length == LengthUnit.ft || DisplayUnits.Shown.Length == LengthUnit.inch
                    ? (p.Thickness / 0.0254).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + " in"
                    : (p.Thickness * 1000).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + " mm";
                using (var small = new Font(Font.FontFamily, 8f))
                {
                    var mmat = Model.GetMaterial(p.MaterialId);
                    // The 13 px label is centred in the slice and pinned to its top when the slice
                    // is thinner than that.
                    g.DrawString($"{i + 1}: {(mmat != null ? mmat.Name : "no material")}  θ = {p.Angle:0.#}°  t = {mat}",
                        small, Brushes.Black, slice.X + 4, slice.Y + Math.Max(0, (h - 13) / 2));
                }
                y -= h;
            }
            // After the loop y is the top of the stack, so +z sits above the last ply.
            g.DrawString("+z", Font, Brushes.Gray, box.Right - 18, y - 16);
            g.DrawString("−z", Font, Brushes.Gray, box.Right - 18, box.Bottom + 1);
        }

        /// <summary>The wall as a worked section: the sheathing on its faces over the studs
        /// that carry it and the end posts. The studs come from
        /// the model library through SectionOf — the same piece the models are built from.</summary>
        private void DrawStudWall(Graphics g, ShellSection s, Rectangle box)
        {
            // SectionOf is used when supplied, and the model's own lookup otherwise.
            var stud = SectionOf != null ? SectionOf(s.StudSectionId) : Model.GetSection(s.StudSectionId);
            // A stud that is not found falls back to fixed sizes so a wall still draws.
            double depth = stud != null ? stud.Depth : 0.1397;
            double wid = stud != null ? stud.Width : 0.03810;
            double tw = s.SheathingThickness;
            double faces = Math.Max(1, s.SheathedFaces);
            // A spacing that is zero or negative is replaced by a fixed default.
            double sp = s.StudSpacing > 0 ? s.StudSpacing : 0.4064;
            double wall = 4 * sp;                       // four bays shown
            double height = depth + faces * tw;
            // One scale serves both axes so proportions hold, with 30 px kept for the caption. For
            // a 400 x 200 box, a 1.6 m wall and a 0.16 m height, this gives min(250, 1062) = 250
            // px per metre.
            float scale = (float)Math.Min(box.Width / wall, (box.Height - 30) / height);
            float x0 = box.Left, y0 = box.Top + 10;
            // Sheathing is drawn at least 2 px thick.
            float d = (float)(depth * scale), t = Math.Max(2, (float)(tw * scale));
            using (Brush sheath = new SolidBrush(Color.FromArgb(225, 200, 150)))
            {
                g.FillRectangle(sheath, x0, y0, (float)(wall * scale), t);
                g.DrawRectangle(Pens.DimGray, x0, y0, (float)(wall * scale), t);
                // The second face goes below the studs, at one sheathing plus the stud depth.
                if (faces >= 2) { g.FillRectangle(sheath, x0, y0 + t + d, (float)(wall * scale), t); g.DrawRectangle(Pens.DimGray, x0, y0 + t + d, (float)(wall * scale), t); }
            }
            using (Brush fill = new SolidBrush(Color.FromArgb(200, 165, 115)))
            {
                // The drawn posts are clamped to between one and three and placed side by side
                // from the left edge.
                int posts = Math.Max(1, Math.Min(3, s.EndStuds));
                float wd = (float)(wid * scale);
                for (int k = 0; k < posts; k++) { g.FillRectangle(fill, x0 + k * wd, y0 + t, wd, d); g.DrawRectangle(Pens.SaddleBrown, x0 + k * wd, y0 + t, wd, d); }
                for (int k = 1; k <= 4; k++)
                {
                    // Each stud is centred on a multiple of the spacing.
                    float x = x0 + (float)(k * sp * scale) - wd / 2;
                    // The last stud sits flush with the end of the drawn wall
                    if (k == 4) x = x0 + (float)(wall * scale) - wd;
                    g.FillRectangle(fill, x, y0 + t, wd, d); g.DrawRectangle(Pens.SaddleBrown, x, y0 + t, wd, d);
                }
            }
            string spText = DisplayUnits.Shown.Length == LengthUnit.ft || DisplayUnits.Shown.Length == LengthUnit.inch
                ? (sp / 0.0254).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " in"
                : (sp * 1000).ToString("0", System.Globalization.CultureInfo.InvariantCulture) + " mm";
            using (var small = new Font(Font.FontFamily, 8.5f))
                g.DrawString($"Plan of the wall start: {(stud != null ? stud.Name : "stud")} @ {spText}, sheathing on {(faces >= 2 ? "both faces" : "one face")}, {(s.EndStuds == 1 ? "single" : s.EndStuds == 2 ? "double" : "triple")} end posts{(s.Plates ? ", plates" : "")}",
                    small, Brushes.Black, box.Left, y0 + 2 * t + d + 8);
        }

        /// <summary>
        /// The text is always centred vertically, and centred horizontally only when asked.
        /// </summary>
        private void DrawText(Graphics g, string text, RectangleF r, bool centre)
        {
            using (var sf = new StringFormat
            {
                Alignment = centre ? StringAlignment.Center : StringAlignment.Near,
                LineAlignment = StringAlignment.Center,
            })
                g.DrawString(text, Font, Brushes.Black, r, sf);
        }
    }
}
