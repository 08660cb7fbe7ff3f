/*
 * Hands painting to a host-supplied delegate and turns mouse input into callbacks. A left click or
 * drag reports the cursor's position as a fraction of the plot width, and the wheel reports only
 * its direction. Until a Painter is set, the panel clears itself and shows grey placeholder text.
 */
using System;
using System.Windows.Forms;

namespace SOLLAVIK.Frame3D.UI
{
    // The result diagrams along a member. The panel paints through whatever
    // painter is wired in.
    [System.ComponentModel.ToolboxItem(true)]
    public class MemberResultsPlot : Panel
    {
        /// <summary>
        /// Pixel margins taken off the client width in Pick, so a fraction of 0 or 1 falls at these
        /// insets rather than at the panel edges.
        /// </summary>
        public const int PlotLeft = 18, RightGap = 18;

        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibility(
            System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public Action<System.Drawing.Graphics, System.Drawing.Rectangle> Painter { get; set; }

        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibility(
            System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public Action<double> Picked { get; set; }

        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibility(
            System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public Action<int> Wheel { get; set; }

        public MemberResultsPlot()
        {
            DoubleBuffered = true;
            // The painter is handed the whole ClientRectangle, so a resize must repaint everything
            // rather than only the newly exposed strip.
            ResizeRedraw = true;
            BackColor = System.Drawing.Color.White;
            Cursor = Cursors.Cross;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (Painter != null) Painter(e.Graphics, ClientRectangle);
            else
            {
                e.Graphics.Clear(BackColor);
                TextRenderer.DrawText(e.Graphics,
                    "Member diagrams (N, V, M, δ) – drawn at run time",
                    Font, ClientRectangle, System.Drawing.SystemColors.GrayText,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
        }

        // Fraction along the member under the cursor (0..1 over the plot).
        void Pick(int px)
        {
            if (Picked == null) return;
            // The floor of 10 keeps a very narrow panel from dividing by zero or a negative width.
            // For example, a width of 236 gives w = 200, and px = 118 gives (118 - 18) / 200 =
            // 0.5. The result is not clamped, so clicks in the margins give values below 0 or
            // above 1.
            int w = Math.Max(10, ClientSize.Width - PlotLeft - RightGap);
            Picked((px - PlotLeft) / (double)w);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Taking focus on click lets the panel receive the wheel messages that follow.
            Focus();
            if (e.Button == MouseButtons.Left) Pick(e.X);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button == MouseButtons.Left) Pick(e.X);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // The sign reduces any delta, such as 120 or -240, to +1 or -1, and a zero delta gives
            // 0.
            if (Wheel != null) Wheel(Math.Sign(e.Delta));
        }
    }
}
