/*
 * Abstract base for the canvas tools: the canvas forwards mouse, key, right-click and activation
 * events to the virtual handlers here, which all do nothing by default. It then reads Prompt for
 * the status bar and calls DrawOverlay for previews. Deactivation and right-click both go through
 * Cancel, so a subclass only needs to unwind its in-progress step in one place. Static helpers
 * normalise rubber-band boxes and measure pixel distances.
 */
using System.Windows.Forms;
using SOLLAVIK.Frame3D.UI;
using SOLLAVIK.Frame3D.View;

namespace SOLLAVIK.Frame3D.Tools
{
    /// <summary>A picking tool driven by the drawing canvas.</summary>
    public abstract class Tool
    {
        /// <summary>
        /// Shared preview colour, semi-transparent orange, used by tools for their previews.
        /// </summary>
        public static readonly System.Drawing.Color PreviewColor = System.Drawing.Color.FromArgb(220, 255, 120, 0);

        /// <summary>
        /// The canvas the tool edits and draws on, fixed for the life of the tool.
        /// </summary>
        protected readonly DrawingCanvas C;
        protected Tool(DrawingCanvas canvas) { C = canvas; }

        /// <summary>Tool-list name.</summary>
        public abstract string Name { get; }
        /// <summary>Status-bar prompt for the current step.</summary>
        public abstract string Prompt { get; }

        public virtual void OnMouseDown(MouseEventArgs e) { }
        public virtual void OnMouseMove(MouseEventArgs e) { }
        public virtual void OnMouseUp(MouseEventArgs e) { }
        public virtual void OnDoubleClick(MouseEventArgs e) { }
        public virtual bool OnKey(Keys key) { return false; }
        public virtual void Cancel() { }

        /// <summary>The active tool finishes on a right-click. Tools with an in-progress step unwind it in Cancel; override this for bespoke behaviour.</summary>
        public virtual void EndByRightClick() { Cancel(); }
        public virtual void OnActivated() { }

        /// <summary>Show the tool's options dialog and remember the options. Returns false to cancel activation.</summary>
        public virtual bool Configure(System.Windows.Forms.IWin32Window owner, bool applyToSelection) { return true; }
        /// <summary>
        /// Switching tools runs the same unwinding as Esc.
        /// </summary>
        public virtual void Deactivate() { Cancel(); }
        public virtual void DrawOverlay(DrawLayer d) { }

        protected static void DrawBox(DrawLayer d, System.Drawing.Point a, System.Drawing.Point b, System.Drawing.Color col)
        {
            // Corner order is normalised, so the box draws the same whichever way it was dragged.
            float x = System.Math.Min(a.X, b.X), y = System.Math.Min(a.Y, b.Y);
            float w = System.Math.Abs(a.X - b.X), h = System.Math.Abs(a.Y - b.Y);
            // The fill is the colour at alpha 40; a left-to-right drag also gets a solid outline,
            // while a right-to-left one gets Color.Empty so only the dashed edges below appear.
            d.SRect(x, y, w, h, System.Drawing.Color.FromArgb(40, col), b.X < a.X ? System.Drawing.Color.Empty : col);
            if (b.X < a.X) // crossing box: dashed outline
            {
                d.SLine(x, y, x + w, y, col, 1, true); d.SLine(x + w, y, x + w, y + h, col, 1, true);
                d.SLine(x + w, y + h, x, y + h, col, 1, true); d.SLine(x, y + h, x, y, col, 1, true);
            }
        }

        protected static System.Drawing.Rectangle RectOf(System.Drawing.Point a, System.Drawing.Point b)
        {
            // Gives a rectangle with non-negative width and height from any two corners, for
            // testing hits against a dragged box.
            return System.Drawing.Rectangle.FromLTRB(
                System.Math.Min(a.X, b.X), System.Math.Min(a.Y, b.Y),
                System.Math.Max(a.X, b.X), System.Math.Max(a.Y, b.Y));
        }
        protected static double Distance(System.Drawing.Point a, System.Drawing.Point b)
        { return System.Math.Sqrt((double)(a.X - b.X) * (a.X - b.X) + (double)(a.Y - b.Y) * (a.Y - b.Y)); }
    }
}
