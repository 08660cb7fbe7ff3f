/*
 * The strip of document tabs above the MDI area: one tab per open document, the active one
 * highlighted. A click on a tab asks the host to activate that document, a click on its cross (or
 * a middle click) asks to close it. Sync is called on every idle pass and repaints only when the
 * documents, their titles or the active one changed.
 */
namespace SOLLAVIK.Frame3D.UI;

public class DocumentTabs : Control
{
    private readonly List<Form> _docs = new List<Form>();
    private readonly List<string> _titles = new List<string>();
    private readonly List<Rectangle> _tabs = new List<Rectangle>();
    private Form? _active;

    public event Action<Form>? ActivateRequested;
    public event Action<Form>? CloseRequested;

    public DocumentTabs()
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
            | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        BackColor = Color.FromArgb(45, 46, 50);
    }

    /// <summary>Brings the tabs in line with the open documents and the active one.</summary>
    public void Sync(List<DocumentForm> docs, DocumentForm? active)
    {
        bool same = docs.Count == _docs.Count && ReferenceEquals(active, _active);
        for (int i = 0; same && i < docs.Count; i++)
            same = ReferenceEquals(docs[i], _docs[i]) && docs[i].Text == _titles[i];
        if (same) return;
        _docs.Clear(); _titles.Clear();
        foreach (DocumentForm d in docs) { _docs.Add(d); _titles.Add(d.Text); }
        _active = active;
        Invalidate();
    }

    private static Rectangle CloseBox(Rectangle tab) => new Rectangle(tab.Right - 18, tab.Top + (tab.Height - 12) / 2, 12, 12);

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        _tabs.Clear();
        int x = 2;
        for (int i = 0; i < _docs.Count; i++)
        {
            int w = TextRenderer.MeasureText(g, _titles[i], Font).Width + 34;
            var r = new Rectangle(x, 3, w, Height - 3);
            _tabs.Add(r);
            bool on = ReferenceEquals(_docs[i], _active);
            using (var b = new SolidBrush(on ? Color.FromArgb(18, 19, 23) : Color.FromArgb(62, 64, 70)))
                g.FillRectangle(b, r);
            TextRenderer.DrawText(g, _titles[i], Font, new Rectangle(r.X + 8, r.Y, r.Width - 28, r.Height),
                on ? Color.White : Color.FromArgb(190, 194, 202), TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            Rectangle cb = CloseBox(r);
            using (var pen = new Pen(Color.FromArgb(170, 174, 182), 1.5f))
            {
                g.DrawLine(pen, cb.Left + 2, cb.Top + 2, cb.Right - 2, cb.Bottom - 2);
                g.DrawLine(pen, cb.Right - 2, cb.Top + 2, cb.Left + 2, cb.Bottom - 2);
            }
            x += w + 2;
        }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        for (int i = 0; i < _tabs.Count && i < _docs.Count; i++)
        {
            if (!_tabs[i].Contains(e.Location)) continue;
            Form doc = _docs[i];
            if (e.Button == MouseButtons.Middle || (e.Button == MouseButtons.Left && CloseBox(_tabs[i]).Contains(e.Location)))
                CloseRequested?.Invoke(doc);
            else if (e.Button == MouseButtons.Left)
                ActivateRequested?.Invoke(doc);
            return;
        }
    }
}
