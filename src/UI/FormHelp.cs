/*
 * Hides a dialog's note label and offers its text instead through the title-bar help button and
 * the F1 key, which open a small balloon near the dialog's top-right corner. The first Attach for
 * a form stores a HelpLink for it and hooks both events, and can pull the rows below the note up
 * into its space. Later Attach calls on the same form only swap the stored label, so the handlers
 * read the newest note's text. The balloon is an owned, borderless form that measures its wrapped
 * text and stays inside the screen's working area.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace SOLLAVIK.Frame3D.UI
{
    /// Shows each dialog's note (the Designer "noteLabel") as a floating balloon when the help
    /// button (the "?" in the title bar) is clicked. The help button only appears when the note
    /// has text, so it coincides with the existing notes across all dialogs. The stored label is
    /// a short hint, suitable for the balloon.
    internal static class FormHelp
    {
        /// <summary>
        /// The handlers capture this holder rather than a label, so assigning Note later retargets
        /// them without subscribing again.
        /// </summary>
        private sealed class HelpLink
        {
            public Label Note;
        }

        /// <summary>
        /// Keys are held weakly, so an entry never keeps a closed form alive.
        /// </summary>
        private static readonly ConditionalWeakTable<Form, HelpLink> _links = new ConditionalWeakTable<Form, HelpLink>();

        /// <summary>
        /// Rows are collapsed only on the first call for a form, so repeating Attach never shifts
        /// them twice.
        /// </summary>
        public static void Attach(Form form, Label note, bool collapse = false)
        {
            if (form == null || note == null) return;

            bool hasNote = !string.IsNullOrWhiteSpace(note.Text);
            bool first = !_links.TryGetValue(form, out HelpLink link);

            if (collapse && first) Collapse(form, note);

            note.Visible = false; // the info lives on the help balloon, not in the layout
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            form.HelpButton = hasNote;

            // The handlers already exist, and hooking them again would open two balloons per
            // click.
            if (!first) { link.Note = note; return; }
            link = new HelpLink { Note = note };
            _links.Add(form, link);
            // Cancelling stops the default context-help cursor mode that the "?" button would
            // otherwise start.
            form.HelpButtonClicked += (s, e) => { e.Cancel = true; ShowPopup(form, link.Note.Text); };
            form.HelpRequested += (s, e) => { e.Handled = true; ShowPopup(form, link.Note.Text); };
        }

        /// Pulls the rows below the note up so there is no gap where it was. Only the controls
        /// sharing the note's parent move (rows below the note), never children nested inside a
        /// panel. When such a control is anchored to the bottom as well, its height grows by
        /// the same amount instead, so its bottom edge stays put.
        private static void Collapse(Form form, Label note)
        {
            Control parent = note.Parent;
            if (parent == null) return;

            int noteTop = note.Top;
            int noteBottom = note.Bottom;

            // A control counts as below the note even if it starts up to 2 px above the note's
            // bottom.
            int firstBelow = int.MaxValue;
            foreach (Control c in parent.Controls)
                if (c != note && c.Top >= noteBottom - 2) firstBelow = Math.Min(firstBelow, c.Top);
            if (firstBelow == int.MaxValue) return;

            int shift = firstBelow - noteTop; // blank band + the note's own row slot
            // Example: a note at Top 40 and Bottom 55 with the next row at Top 70 gives a shift of
            // 30, so that row moves to 40.
            if (shift <= 0) return;

            // Layout is suspended so the moves and height changes are applied as one batch.
            parent.SuspendLayout();
            foreach (Control c in parent.Controls)
            {
                if (c == note || c.Top < noteBottom - 2) continue;
                if (c.Dock != DockStyle.None) continue; // docked controls belong to the window edges
                // Controls anchored only to the bottom or sides keep their position.
                if ((c.Anchor & AnchorStyles.Top) == 0) continue; // keep an explicitly pinned control
                bool stretchBottom = (c.Anchor & AnchorStyles.Bottom) != 0; // height tracks the parent
                c.Top -= shift;
                if (stretchBottom) c.Height += shift; // bottom edge unchanged
            }
            parent.ResumeLayout();
            // Only a form-level parent shrinks the client area by the shift; a panel keeps its
            // size and its gap simply moves to the bottom.
            if (parent == form) form.ClientSize = new Size(form.ClientSize.Width, form.ClientSize.Height - shift);
        }

        private static void ShowPopup(Form owner, string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return;

            var popup = new HelpPopup(text, owner.Font);
            // The balloon's right edge sits 8 px inside the client area's right edge and 4 px
            // below its top. Max(0, …) keeps a balloon wider than the client area starting at the
            // client's left edge.
            Point p = owner.PointToScreen(new Point(Math.Max(0, owner.ClientSize.Width - popup.Width - 8), 4));
            Rectangle wa = Screen.FromControl(owner).WorkingArea;
            // If the balloon is wider or taller than the working area, the outer Max wins and its
            // left or top edge stays on screen.
            p.X = Math.Max(wa.Left, Math.Min(p.X, wa.Right - popup.Width));
            p.Y = Math.Max(wa.Top, Math.Min(p.Y, wa.Bottom - popup.Height));
            popup.Location = p;
            popup.Show(owner);
        }

        /// <summary>
        /// Borderless balloon with a pale yellow fill and a thin border; a click on it,
        /// any key or losing focus dismisses it.
        /// </summary>
        private sealed class HelpPopup : Form
        {
            private readonly Label _text;

            public HelpPopup(string text, Font font)
            {
                FormBorderStyle = FormBorderStyle.None;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.Manual;
                KeyPreview = true;
                BackColor = Color.FromArgb(120, 130, 145); // thin border = the form's back shows
                Padding = new Padding(1);
                Font = font;

                float k;
                // k scales pixel sizes from 96 DPI; at 144 DPI k is 1.5, so the text wraps at 570
                // px.
                using (Graphics g = CreateGraphics()) k = g.DpiX / 96f;

                var inner = new Panel
                {
                    Dock = DockStyle.Fill,
                    BackColor = Color.FromArgb(255, 253, 240),
                    Padding = new Padding((int)(12 * k), (int)(10 * k), (int)(12 * k), (int)(10 * k)),
                };
                _text = new Label
                {
                    Text = text,
                    AutoSize = true,
                    MaximumSize = new Size((int)(380 * k), 0),
                    ForeColor = Color.FromArgb(40, 40, 40),
                };
                inner.Controls.Add(_text);
                Controls.Add(inner);

                // The label is measured at the wrap width; the extra 2 px covers the 1 px form
                // padding on each side.
                Size ps = _text.GetPreferredSize(new Size((int)(380 * k), 0));
                ClientSize = new Size(ps.Width + inner.Padding.Horizontal + 2, ps.Height + inner.Padding.Vertical + 2);

                _text.Click += (s2, e) => Close();
                inner.Click += (s2, e) => Close();
                KeyDown += (s2, e) => Close();
                // Losing activation, including a click back on the owner, closes the balloon.
                Deactivate += (s2, e) => Close();
            }

            /// <summary>
            /// The balloon must take activation, or Deactivate would never fire and KeyDown would
            /// get no keys.
            /// </summary>
            protected override bool ShowWithoutActivation => false;

            protected override CreateParams CreateParams
            {
                get
                {
                    CreateParams cp = base.CreateParams;
                    cp.ClassStyle |= 0x00020000; // CS_DROPSHADOW
                    return cp;
                }
            }
        }
    }
}
