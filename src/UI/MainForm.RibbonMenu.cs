/*
 * Builds the ribbon's right-click menu for the selected tab, listing each group with a check mark
 * when visible; clicking an entry flips that group's Hidden flag, re-lays out its tab and saves
 * the keys of all hidden groups to a settings file. ShowAllGroups clears the flag on one tab or on
 * every tab and saves the same way. A separate popup picks one member property, or none, to label
 * on the canvas; the choice is stored in the canvas options and repainted, with a status-bar
 * prompt describing the result.
 */
#pragma warning disable WFO5001, WFO1000

using System.Drawing;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.IO;
using SOLLAVIK.Frame3D.View;
using Microsoft.Web.WebView2.WinForms;
using XCanvas = SOLLAVIK.Frame3D.UI.DrawingCanvas;
using ReferenceLine = SOLLAVIK.Frame3D.Model.GridLine;

namespace SOLLAVIK.Frame3D.UI
{
    public partial class MainForm : Form, IRibbonCommandHost
    {
        // --- Ribbon-group visibility --------------------------------------------------------

        private void FillRibbonMenu()
        {
            // The menu is rebuilt from scratch each time, so its check marks and enabled states
            // reflect the current Hidden flags.
            _ribbonMenu.Items.Clear();

            TabPage tab = ribbon.SelectedTab;
            // A tab with no registered groups leaves the menu empty.
            if (tab == null || !_ribbonGroups.TryGetValue(tab, out List<RibbonGroup> groups)) return;

            _ribbonMenu.Items.Add(new ToolStripLabel(tab.Text.Trim() + " Tab Groups") { ForeColor = SystemColors.GrayText });

            var hiddenOnTab = 0;
            var hiddenTotal = 0;
            foreach (RibbonGroup group in groups)
            {
                string title = string.IsNullOrWhiteSpace(group.Text) ? "(no title)" : group.Text.Trim();
                var item = new ToolStripMenuItem(title) { Checked = !group.Hidden };
                // Passing group.Hidden as the visible argument toggles the group, read at click
                // time: a hidden group (true) is shown, a visible one hidden.
                item.Click += (s, e) => SetGroupVisible(tab, group, group.Hidden);
                _ribbonMenu.Items.Add(item);
                if (group.Hidden) hiddenOnTab++;
            }
            // Counted across every tab so "Show All Groups" is enabled whenever any group anywhere
            // is hidden.
            foreach (List<RibbonGroup> rows in _ribbonGroups.Values)
                foreach (RibbonGroup group in rows)
                    if (group.Hidden) hiddenTotal++;

            _ribbonMenu.Items.Add(new ToolStripSeparator());
            // For example, with no hidden groups on this tab the item is disabled even if other
            // tabs have some.
            ToolStripMenuItem showTab = new ToolStripMenuItem("Show All on This Tab") { Enabled = hiddenOnTab > 0 };
            showTab.Click += (s, e) => ShowAllGroups(tab);
            _ribbonMenu.Items.Add(showTab);
            ToolStripMenuItem showAll = new ToolStripMenuItem("Show All Groups") { Enabled = hiddenTotal > 0 };
            showAll.Click += (s, e) => ShowAllGroups(null);
            _ribbonMenu.Items.Add(showAll);
        }

        private void SetGroupVisible(TabPage tab, RibbonGroup group, bool visible)
        {
            group.Hidden = !visible;
            // The tab is re-laid out before saving, so the ribbon updates even if the save fails
            // silently.
            LayoutGroups(tab);
            SaveRibbonGroups();
            // The prompt appears only when hiding, since a hidden group has no button left to undo
            // it.
            if (!visible) promptLabel.Text =
                "Group \"" + group.Text.Trim() + "\" hidden. Right-click the ribbon to show it again (its shortcut keys still work).";
        }

        /// <summary>Unhides every group (or just those on one tab).</summary>
        private void ShowAllGroups(TabPage only)
        {
            foreach (KeyValuePair<TabPage, List<RibbonGroup>> entry in _ribbonGroups)
            {
                // A null tab means every tab is processed.
                if (only != null && entry.Key != only) continue;
                foreach (RibbonGroup group in entry.Value) group.Hidden = false;
                LayoutGroups(entry.Key);
            }
            SaveRibbonGroups();
        }

        private void SaveRibbonGroups()
        {
            try
            {
                var hidden = new List<string>();
                foreach (KeyValuePair<TabPage, List<RibbonGroup>> entry in _ribbonGroups)
                    for (var i = 0; i < entry.Value.Count; i++)
                        if (entry.Value[i].Hidden) hidden.Add(GroupKey(entry.Key, entry.Value, i));
                // Creates the settings folder if needed; any failure here or in the write is
                // swallowed.
                Directory.CreateDirectory(Path.GetDirectoryName(RibbonSettingsFile));
                // Writes one line per hidden group; with nothing hidden the file is written empty.
                File.WriteAllLines(RibbonSettingsFile, hidden);
            }
            catch (Exception) { /* settings are a convenience, never fatal */ }
        }

        private void ShowMemberLabelMenu()
        {
            DrawingCanvas canvas = Canvas;
            if (canvas == null) return;

            var menu = new ContextMenuStrip();
            menu.Items.Add(new ToolStripLabel("Show on Members") { Font = new Font(menu.Font, FontStyle.Bold) });

            // A null value means no label, which is what the "None" entry checks for.
            string current = canvas.Options.MemberPropertyLabel;
            var none = new ToolStripMenuItem("None") { Checked = current == null };
            none.Click += (s, e) => SetMemberLabel(null);
            menu.Items.Add(none);
            foreach (string prop in new[] { "Kind", "DesignRole", "SectionId", "BetaDeg", "MeshElements", "Group" })
            {
                string captured = prop;
                // The caption is looked up by the property name, and only the current choice is
                // checked.
                var item = new ToolStripMenuItem(Renderer.LabelledMemberProperties[captured]) { Checked = current == captured };
                item.Click += (s, e) => SetMemberLabel(captured);
                menu.Items.Add(item);
            }

            // Dispose the (unowned) menu once it has closed, after the click handler has run.
            menu.Closed += (s, e) => BeginInvoke(new Action(menu.Dispose));
            // Opens directly below the button, aligned with its left edge.
            menu.Show(btnViewMemberLabels, new Point(0, btnViewMemberLabels.Height));
        }

        private void SetMemberLabel(string prop)
        {
            DrawingCanvas canvas = Canvas;
            if (canvas == null) return;
            canvas.Options.MemberPropertyLabel = prop;
            // Invalidate makes the canvas repaint with the new label choice.
            canvas.Invalidate();
            promptLabel.Text = prop == null
                ? "Member labels hidden."
                : Renderer.LabelledMemberProperties[prop] + " is shown on the members. Esc (or Annotate → Member Labels → None) hides it.";
        }

        private void ShowRibbonGroupsMenu()
        {
            // Opens at the mouse position with whatever items the menu currently holds.
            _ribbonMenu.Show(Cursor.Position);
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the designer-created components before the base form disposes itself.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
