/*
 * A modeless window showing a text report (analysis results, modes, influence lines) in a fixed
 * pitch font, so its columns line up; the text can be selected and copied.
 */
namespace SOLLAVIK.Frame3D.UI;

public sealed class ResultsReportForm : Form
{
    public ResultsReportForm(string title, string text)
    {
        Text = title;
        Size = new Size(900, 640);
        StartPosition = FormStartPosition.CenterParent;
        ShowInTaskbar = false;
        var box = new TextBox
        {
            Dock = DockStyle.Fill,
            Multiline = true,
            ReadOnly = true,
            WordWrap = false,
            ScrollBars = ScrollBars.Both,
            BackColor = Color.White,
            Font = new Font(FontFamily.GenericMonospace, 9f),
            Text = (text ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n"),
        };
        box.Select(0, 0);
        Controls.Add(box);
    }
}
