/*
 * The ribbon the main window is built from: a tab control whose first tab opens the application
 * menu, tab pages that flow their groups from left to right in tab-index order (a hidden group
 * leaves no gap), captioned groups that flow their own buttons the same way and take the width
 * they need, and buttons that carry a command id. A button asks the host it
 * sits in (IRibbonCommandHost) to run its id; the host sets Enabled and Checked on idle.
 */
using System.Drawing.Drawing2D;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>The window that owns ribbon buttons and runs their commands by id.</summary>
public interface IRibbonCommandHost
{
    void ExecuteCommand(string id);
    bool IsCommandEnabled(string id);
    bool IsCommandChecked(string id);
}

/// <summary>A flat ribbon button: large (icon over text), small (icon beside text) or icon only.</summary>
public class RibbonButton : Control
{
    private static readonly ToolTip s_tip = new ToolTip();
    private string _iconName = "", _toolTip = "";
    private bool _large, _iconOnly, _checked, _hover, _down;
    private int _iconSize;

    public RibbonButton()
    {
        SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint
            | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        SetStyle(ControlStyles.Selectable, false);
        Cursor = Cursors.Hand;
    }

    /// <summary>The command run on click; empty for a button the host leaves alone.</summary>
    public string CommandId { get; set; } = "";
    public string IconName { get => _iconName; set { _iconName = value ?? ""; Invalidate(); } }
    public bool Large { get => _large; set { _large = value; Invalidate(); } }
    public bool IconOnly { get => _iconOnly; set { _iconOnly = value; Invalidate(); } }
    /// <summary>Icon edge in pixels; 0 means 32 for a large button and 16 otherwise.</summary>
    public int IconSize { get => _iconSize; set { _iconSize = value; Invalidate(); } }
    public bool Checked { get => _checked; set { if (_checked != value) { _checked = value; Invalidate(); } } }
    public string ToolTipText { get => _toolTip; set { _toolTip = value ?? ""; s_tip.SetToolTip(this, _toolTip); } }

    protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Invalidate(); }
    protected override void OnEnabledChanged(EventArgs e) { base.OnEnabledChanged(e); Invalidate(); }
    protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); _hover = true; Invalidate(); }
    protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); _hover = _down = false; Invalidate(); }
    protected override void OnMouseMove(MouseEventArgs e) { base.OnMouseMove(e); if (!_hover) { _hover = true; Invalidate(); } }
    protected override void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); if (e.Button == MouseButtons.Left) { _down = true; Invalidate(); } }
    protected override void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); _down = false; Invalidate(); }

    /// <summary>Runs the command through the nearest host among the parents.</summary>
    protected override void OnClick(EventArgs e)
    {
        base.OnClick(e);
        // A command may open a modal window, after which no MouseLeave arrives: drop the hover now.
        _hover = _down = false;
        Invalidate();
        if (!Enabled || CommandId.Length == 0) return;
        for (Control p = Parent; p != null; p = p.Parent)
            if (p is IRibbonCommandHost host) { host.ExecuteCommand(CommandId); return; }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        var r = new Rectangle(0, 0, Width - 1, Height - 1);
        if (Enabled && (_checked || _hover))
        {
            Color fill = _down ? Color.FromArgb(170, 200, 235) : _checked ? Color.FromArgb(200, 222, 248) : Color.FromArgb(226, 236, 250);
            using var b = new SolidBrush(fill);
            using var pen = new Pen(Color.FromArgb(120, 160, 215));
            g.FillRectangle(b, r);
            g.DrawRectangle(pen, r);
        }
        int size = _iconSize > 0 ? _iconSize : _large ? 32 : 16;
        Image? icon = Icons.Get(_iconName, size);
        Color text = Enabled ? ForeColor : SystemColors.GrayText;
        Rectangle iconRect, textRect;
        TextFormatFlags flags;
        if (_iconOnly || Text.Length == 0)
        {
            iconRect = new Rectangle((Width - size) / 2, (Height - size) / 2, size, size);
            textRect = Rectangle.Empty;
            flags = TextFormatFlags.NoPrefix;
        }
        else if (_large)
        {
            iconRect = new Rectangle((Width - size) / 2, 4, size, size);
            textRect = new Rectangle(1, size + 6, Width - 2, Height - size - 7);
            flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.Top | TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix;
        }
        else
        {
            iconRect = new Rectangle(3, (Height - size) / 2, size, size);
            textRect = new Rectangle(size + 6, 0, Width - size - 7, Height);
            flags = TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;
        }
        if (icon != null)
        {
            if (Enabled) g.DrawImage(icon, iconRect);
            else ControlPaint.DrawImageDisabled(g, icon, iconRect.X, iconRect.Y, Color.Transparent);
        }
        if (!textRect.IsEmpty) TextRenderer.DrawText(g, Text, Font, textRect, text, flags);
    }
}

/// <summary>A captioned group of ribbon buttons; a hidden group is left out of its tab.</summary>
public class RibbonGroup : Control
{
    private bool _hidden;

    public RibbonGroup()
    {
        SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint
            | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
    }

    /// <summary>Hidden by the user (ribbon menu); the tab closes up around it.</summary>
    public bool Hidden
    {
        get => _hidden;
        set { _hidden = value; Visible = !value; Parent?.PerformLayout(); }
    }

    /// <summary>Orders groups by their TabIndex.</summary>
    public static int CompareTabIndex(RibbonGroup a, RibbonGroup b) => a.TabIndex.CompareTo(b.TabIndex);

    protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Invalidate(); }

    private bool _arranging;

    /// <summary>
    /// Flows the group's controls left to right in TabIndex order: large buttons and panels side by
    /// side, small buttons stacked three to a column; the group then takes the width they need.
    /// </summary>
    protected override void OnLayout(LayoutEventArgs e)
    {
        base.OnLayout(e);
        if (_arranging) return;
        _arranging = true;
        try
        {
            var kids = new List<Control>();
            foreach (Control c in Controls) kids.Add(c);
            ListUtil.StableSort(kids, (a, b) => a.TabIndex.CompareTo(b.TabIndex));
            int x = 4, colX = 4, colW = 0, row = 0;
            foreach (Control c in kids)
            {
                if (c is RibbonButton { Large: false } small)
                {
                    if (row == 0) { colX = x; colW = 0; }
                    small.Location = new Point(colX, 3 + row * 25);
                    colW = Math.Max(colW, small.Width);
                    x = colX + colW + 2;
                    row = (row + 1) % 3;
                }
                else
                {
                    row = 0;
                    // A large button is at least as wide as its longest word, so no word is split.
                    if (c is RibbonButton large)
                        foreach (string word in large.Text.Split(' '))
                            large.Width = Math.Max(large.Width, TextRenderer.MeasureText(word, large.Font, Size.Empty, TextFormatFlags.NoPrefix).Width + 6);
                    c.Location = new Point(x, c is RibbonButton ? 15 : 3);
                    x += c.Width + 2;
                }
            }
            Width = Math.Max(x + 4, TextRenderer.MeasureText(Text, Font, Size.Empty, TextFormatFlags.NoPrefix).Width + 12);
        }
        finally { _arranging = false; }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        // The caption along the bottom and a separator at the right edge.
        var caption = new Rectangle(0, Height - 20, Width - 2, 18);
        TextRenderer.DrawText(e.Graphics, Text, Font, caption, Color.FromArgb(90, 95, 105),
            TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        using var pen = new Pen(Color.FromArgb(210, 214, 222));
        e.Graphics.DrawLine(pen, Width - 1, 6, Width - 1, Height - 6);
    }
}

/// <summary>
/// The ribbon's tab strip. Selecting the first tab opens ApplicationMenu below it instead of
/// showing the page; every page flows its RibbonGroups left to right by TabIndex.
/// </summary>
public class RibbonTabControl : TabControl
{
    private bool _flowing;

    /// <summary>The application menu (file stack) shown by the first tab.</summary>
    public ContextMenuStrip? ApplicationMenu { get; set; }

    protected override void OnControlAdded(ControlEventArgs e)
    {
        base.OnControlAdded(e);
        if (e.Control is TabPage page) page.Layout += (s, a) => FlowGroups(page);
    }

    protected override void OnSelecting(TabControlCancelEventArgs e)
    {
        if (ApplicationMenu != null && e.Action == TabControlAction.Selecting && e.TabPageIndex == 0)
        {
            e.Cancel = true;
            Rectangle r = GetTabRect(0);
            ApplicationMenu.Show(this, new Point(r.Left, r.Bottom));
            return;
        }
        base.OnSelecting(e);
    }

    private void FlowGroups(TabPage page)
    {
        if (_flowing) return;
        _flowing = true;
        try
        {
            var groups = new List<RibbonGroup>();
            foreach (Control c in page.Controls) if (c is RibbonGroup g) groups.Add(g);
            ListUtil.StableSort(groups, RibbonGroup.CompareTabIndex);
            int x = 2;
            foreach (RibbonGroup g in groups)
            {
                if (g.Hidden) continue;
                g.PerformLayout();
                g.Location = new Point(x, 0);
                x += g.Width + 2;
            }
        }
        finally { _flowing = false; }
    }
}
