using System.Windows.Forms;

namespace SOLLAVIK.Frame3D.UI;

partial class DocumentForm
{
    private System.ComponentModel.IContainer components = null;

    private DrawingCanvas canvas;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        canvas = new DrawingCanvas();
        SuspendLayout();

        canvas.BackColor = System.Drawing.Color.FromArgb(18, 19, 23);
        canvas.Dock = DockStyle.Fill;
        canvas.Location = new System.Drawing.Point(0, 0);
        canvas.Name = "canvas";
        canvas.Size = new System.Drawing.Size(884, 561);
        canvas.TabIndex = 0;
        canvas.Click += canvas_Click;

        AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(884, 561);
        Controls.Add(canvas);
        Name = "DocumentForm";
        Text = "Untitled";
        ResumeLayout(false);
    }
}
