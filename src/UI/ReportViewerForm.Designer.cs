#nullable disable warnings

namespace SOLLAVIK.Frame3D.UI;

partial class ReportViewerForm
{
  private System.ComponentModel.IContainer components = null;

  //--------------------------------------
  // Clean up
  protected override void Dispose(bool disposing)
  {
    if (disposing && components != null)
    {
      components.Dispose();
    }
    base.Dispose(disposing);
  }

  #region Component Designer generated code
  private void InitializeComponent()
  {
    this.toolBar = new System.Windows.Forms.ToolStrip();
    this.btnPrint = new System.Windows.Forms.ToolStripButton();
    this.btnPdf = new System.Windows.Forms.ToolStripButton();
    this.btnLandscape = new System.Windows.Forms.ToolStripButton();
    this.sep1 = new System.Windows.Forms.ToolStripSeparator();
    this.btnHtml = new System.Windows.Forms.ToolStripButton();
    this.btnBrowser = new System.Windows.Forms.ToolStripButton();
    this.sep2 = new System.Windows.Forms.ToolStripSeparator();
    this.btnZoomOut = new System.Windows.Forms.ToolStripButton();
    this.btnZoomReset = new System.Windows.Forms.ToolStripButton();
    this.btnZoomIn = new System.Windows.Forms.ToolStripButton();
    this.statusBar = new System.Windows.Forms.StatusStrip();
    this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
    this.webView = new Microsoft.Web.WebView2.WinForms.WebView2();
    this.toolBar.SuspendLayout();
    this.statusBar.SuspendLayout();
    ((System.ComponentModel.ISupportInitialize)(this.webView)).BeginInit();
    this.SuspendLayout();
    // 
    // toolBar
    // 
    this.toolBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
    this.toolBar.ImageScalingSize = new System.Drawing.Size(20, 20);
    this.toolBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.btnPrint,
      this.btnPdf,
      this.btnLandscape,
      this.sep1,
      this.btnHtml,
      this.btnBrowser,
      this.sep2,
      this.btnZoomOut,
      this.btnZoomReset,
      this.btnZoomIn
    });
    this.toolBar.Location = new System.Drawing.Point(0, 0);
    this.toolBar.Name = "toolBar";
    this.toolBar.Padding = new System.Windows.Forms.Padding(6, 2, 6, 2);
    this.toolBar.Size = new System.Drawing.Size(1000, 29);
    this.toolBar.TabIndex = 0;
    // 
    // btnPrint
    // 
    this.btnPrint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
    this.btnPrint.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
    this.btnPrint.Name = "btnPrint";
    this.btnPrint.Size = new System.Drawing.Size(48, 22);
    this.btnPrint.Text = "Print…";
    this.btnPrint.ToolTipText = "Print the report: the print dialog with a preview (its printer list also has Save as PDF)";
    this.btnPrint.Click += new System.EventHandler(this.BtnPrint_Click);
    // 
    // btnPdf
    // 
    this.btnPdf.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
    this.btnPdf.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
    this.btnPdf.Name = "btnPdf";
    this.btnPdf.Size = new System.Drawing.Size(88, 22);
    this.btnPdf.Text = "Save as PDF…";
    this.btnPdf.ToolTipText = "Save the report as a PDF document (letter / A4 by the system setting, 0.5 in margins, calculation steps opened)";
    this.btnPdf.Click += new System.EventHandler(this.BtnPdf_Click);
    // 
    // btnLandscape
    // 
    this.btnLandscape.CheckOnClick = true;
    this.btnLandscape.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
    this.btnLandscape.Name = "btnLandscape";
    this.btnLandscape.Size = new System.Drawing.Size(66, 22);
    this.btnLandscape.Text = "Landscape";
    this.btnLandscape.ToolTipText = "Save the PDF in landscape pages (pressed) or portrait pages";
    // 
    // sep1
    // 
    this.sep1.Name = "sep1";
    this.sep1.Size = new System.Drawing.Size(6, 25);
    // 
    // btnHtml
    // 
    this.btnHtml.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
    this.btnHtml.Name = "btnHtml";
    this.btnHtml.Size = new System.Drawing.Size(94, 22);
    this.btnHtml.Text = "Save as HTML…";
    this.btnHtml.ToolTipText = "Save the report as one web page file (the pictures inside)";
    this.btnHtml.Click += new System.EventHandler(this.BtnHtml_Click);
    // 
    // btnBrowser
    // 
    this.btnBrowser.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
    this.btnBrowser.Name = "btnBrowser";
    this.btnBrowser.Size = new System.Drawing.Size(103, 22);
    this.btnBrowser.Text = "Open in browser";
    this.btnBrowser.ToolTipText = "Open the report in the web browser";
    this.btnBrowser.Click += new System.EventHandler(this.BtnBrowser_Click);
    // 
    // sep2
    // 
    this.sep2.Name = "sep2";
    this.sep2.Size = new System.Drawing.Size(6, 25);
    // 
    // btnZoomOut
    // 
    this.btnZoomOut.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
    this.btnZoomOut.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
    this.btnZoomOut.Name = "btnZoomOut";
    this.btnZoomOut.Size = new System.Drawing.Size(23, 22);
    this.btnZoomOut.Text = "−";
    this.btnZoomOut.ToolTipText = "Zoom out";
    this.btnZoomOut.Click += new System.EventHandler(this.BtnZoomOut_Click);
    // 
    // btnZoomReset
    // 
    this.btnZoomReset.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
    this.btnZoomReset.Name = "btnZoomReset";
    this.btnZoomReset.Size = new System.Drawing.Size(39, 22);
    this.btnZoomReset.Text = "100 %";
    this.btnZoomReset.ToolTipText = "Actual size";
    this.btnZoomReset.Click += new System.EventHandler(this.BtnZoomReset_Click);
    // 
    // btnZoomIn
    // 
    this.btnZoomIn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
    this.btnZoomIn.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
    this.btnZoomIn.Name = "btnZoomIn";
    this.btnZoomIn.Size = new System.Drawing.Size(23, 22);
    this.btnZoomIn.Text = "+";
    this.btnZoomIn.ToolTipText = "Zoom in";
    this.btnZoomIn.Click += new System.EventHandler(this.BtnZoomIn_Click);
    // 
    // statusBar
    // 
    this.statusBar.ImageScalingSize = new System.Drawing.Size(20, 20);
    this.statusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.lblStatus
    });
    this.statusBar.Location = new System.Drawing.Point(0, 718);
    this.statusBar.Name = "statusBar";
    this.statusBar.Size = new System.Drawing.Size(1000, 22);
    this.statusBar.TabIndex = 2;
    // 
    // lblStatus
    // 
    this.lblStatus.Name = "lblStatus";
    this.lblStatus.Size = new System.Drawing.Size(985, 17);
    this.lblStatus.Spring = true;
    this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
    // 
    // webView
    // 
    this.webView.AllowExternalDrop = false;
    this.webView.DefaultBackgroundColor = System.Drawing.Color.White;
    this.webView.Dock = System.Windows.Forms.DockStyle.Fill;
    this.webView.Location = new System.Drawing.Point(0, 29);
    this.webView.Name = "webView";
    this.webView.Size = new System.Drawing.Size(1000, 689);
    this.webView.TabIndex = 1;
    this.webView.ZoomFactor = 1D;
    // 
    // ReportViewerForm
    // 
    this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    this.ClientSize = new System.Drawing.Size(1000, 740);
    this.Controls.Add(this.webView);
    this.Controls.Add(this.statusBar);
    this.Controls.Add(this.toolBar);
    this.Font = new System.Drawing.Font("Segoe UI", 9F);
    this.MinimizeBox = true;
    this.MinimumSize = new System.Drawing.Size(520, 360);
    this.Name = "ReportViewerForm";
    this.ShowIcon = false;
    this.ShowInTaskbar = true;
    this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
    this.Text = "Design report";
    this.toolBar.ResumeLayout(false);
    this.toolBar.PerformLayout();
    this.statusBar.ResumeLayout(false);
    this.statusBar.PerformLayout();
    ((System.ComponentModel.ISupportInitialize)(this.webView)).EndInit();
    this.ResumeLayout(false);
    this.PerformLayout();
  }

  #endregion

  private System.Windows.Forms.ToolStrip toolBar;
  private System.Windows.Forms.ToolStripButton btnPrint;
  private System.Windows.Forms.ToolStripButton btnPdf;
  private System.Windows.Forms.ToolStripButton btnLandscape;
  private System.Windows.Forms.ToolStripSeparator sep1;
  private System.Windows.Forms.ToolStripButton btnHtml;
  private System.Windows.Forms.ToolStripButton btnBrowser;
  private System.Windows.Forms.ToolStripSeparator sep2;
  private System.Windows.Forms.ToolStripButton btnZoomOut;
  private System.Windows.Forms.ToolStripButton btnZoomReset;
  private System.Windows.Forms.ToolStripButton btnZoomIn;
  private System.Windows.Forms.StatusStrip statusBar;
  private System.Windows.Forms.ToolStripStatusLabel lblStatus;
  private Microsoft.Web.WebView2.WinForms.WebView2 webView;
}
