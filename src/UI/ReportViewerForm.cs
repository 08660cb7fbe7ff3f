/*
 * Writes a report's HTML to a uniquely named temporary file, then shows it in a window hosting
 * WebView2, or hands the file to the default browser when no runtime version can be found.
 * ShowReport is the entry point. The private constructor stores the path and disables the page
 * buttons until OnShown has created the environment and the page has finished loading
 * successfully. Print and PDF first open every collapsed details section by script, then use the
 * page's print pipeline. The file is deleted on close unless it was opened in the browser, and
 * files older than a day are swept whenever a new report is written.
 */
#nullable disable warnings

using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace SOLLAVIK.Frame3D.UI;

//--------------------------------------
// A report window: the calculation report, shown inside the app's own window with the
//  Microsoft Edge WebView2 runtime (built into Windows 10/11), with its own Print and
//  Save as PDF buttons and zoom – the full print fidelity of a browser page, with no
//  browser involved. If the runtime is missing, the report opens in the web browser
//  instead.
public partial class ReportViewerForm : Form
{
  /// <summary>
  /// Temporary page shown in the view, copied by Save as HTML and deleted on close; a non-null
  /// value alone keeps Open in browser enabled.
  /// </summary>
  private readonly string _htmlPath;
  private readonly string _suggestedName;
  /// <summary>
  /// Set only in OnShown and reused by the PDF handler for print settings; that handler can run
  /// only after navigation succeeded, so it is set by then.
  /// </summary>
  private CoreWebView2Environment _env;
  /// <summary>
  /// True only after the last navigation completed successfully; the print and PDF handlers return
  /// at once while it is false.
  /// </summary>
  private bool _ready;
  /// <summary>
  /// Set once the page is handed to the browser, so closing the window leaves the file in place for
  /// the one-day sweep.
  /// </summary>
  private bool _keepFile;

  //--------------------------------------
  // Constructor (designer only)
  public ReportViewerForm()
  {
    InitializeComponent();
  }

  //--------------------------------------
  // Constructor: a page, its suggested file name (used in the save dialogs) and the
  //  window title (shown where the report came from)
  private ReportViewerForm(string htmlPath, string suggestedName, string title)
    : this()
  {
    _htmlPath      = htmlPath;
    _suggestedName = suggestedName;
    Text           = title;
    // Open in browser stays enabled here because the path is already set.
    SetReady(false);
  }

  //--------------------------------------
  // Show a report page in its own window (or in the browser when the runtime is missing)
  public static void ShowReport(Form owner, string html, string suggestedName, string title)
  {
    // Written before the runtime check so both branches use the same file; in the browser branch
    // no window exists to delete it, so only the sweep removes it.
    string path = WriteTemporary(html);
    if (!RuntimeAvailable())
    {
      MessageBox.Show(owner,
        "The report window needs the Microsoft Edge WebView2 Runtime, which is part of " +
        "Windows 10 and 11 (it can be installed from microsoft.com/edge/webview2).\n\n" +
        "The report opens in the web browser instead – print it or save it as PDF from there (Ctrl+P).",
        title, MessageBoxButtons.OK, MessageBoxIcon.Information);

      OpenInBrowser(path);
    }
    else
    {
      var viewer = new ReportViewerForm(path, suggestedName, title);
      viewer.Show(owner);
    }
  }

  //--------------------------------------
  // Is the WebView2 runtime installed?
  private static bool RuntimeAvailable()
  {
    try
    {
      // An empty version string and any exception both count as a missing runtime.
      string version = CoreWebView2Environment.GetAvailableBrowserVersionString(null, null);
      return !string.IsNullOrEmpty(version);
    }
    catch (Exception)
    {
      return false;
    }
  }

  //--------------------------------------
  // The report files we keep: a folder under the system temporary directory, cleared of
  //  files older than a day whenever a report opens
  private static string ReportFolder
  {
    get => Path.Combine(Path.GetTempPath(), "FrameCraft3D", "Reports");
  }

  //--------------------------------------
  // Write a report page to a (uniquely named) temporary file
  private static string WriteTemporary(string html)
  {
    Directory.CreateDirectory(ReportFolder);

    try
    {
      foreach (string old in Directory.GetFiles(ReportFolder, "*.html"))
      {
        // A file last written more than 24 hours ago is deleted; a failure stops the sweep but
        // never the writing of the new report.
        if (File.GetLastWriteTimeUtc(old) < DateTime.UtcNow.AddDays(-1))
          File.Delete(old);
      }
    }
    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
    {
      // Old files not swept: not fatal
    }

    // Format "N" gives 32 hex digits with no hyphens, so two reports opened at once never share a
    // file.
    string path = Path.Combine(ReportFolder, "report-" + Guid.NewGuid().ToString("N") + ".html");
    File.WriteAllText(path, html);
    return path;
  }

  //--------------------------------------
  // Open a report file in the default web browser
  private static void OpenInBrowser(string path)
  {
    try
    {
      // With shell execute the file opens in the program registered for its extension, so a saved
      // PDF opens in the PDF viewer.
      Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
    }
    catch
    {
      // No browser: not fatal (the page can still be opened by hand)
    }
  }

  //--------------------------------------
  // The window is up: create the web view and show the page
  protected override async void OnShown(EventArgs e)
  {
    base.OnShown(e);

    try
    {
      lblStatus.Text = "Opening the report …";

      // A user data folder of our own: the default holds the runtime next to the program,
      //  which may be read-only
      string data = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "FrameCraft3D", "WebView2");

      // The environment must exist before the control is initialised with it, and is kept for
      // CreatePrintSettings.
      _env = await CoreWebView2Environment.CreateAsync(null, data, null);
      await webView.EnsureCoreWebView2Async(_env);

      webView.CoreWebView2.Settings.IsStatusBarEnabled = false;

      // Attached before Navigate so the first completion is not missed; later navigations re-run
      // SetReady with their own result.
      webView.CoreWebView2.NavigationCompleted += (s, a) =>
      {
        SetReady(a.IsSuccess);
        lblStatus.Text = a.IsSuccess
          ? "Ctrl+wheel zooms the page."
          : "The report could not be shown.";
      };

      webView.CoreWebView2.Navigate(new Uri(_htmlPath).AbsoluteUri);
    }
    catch (Exception ex)
    {
      lblStatus.Text = "The report could not be shown here (" + ex.Message + ") – use Open in browser.";
      // OnShown is async void, so this catch is the only handler for a failed setup; the browser
      // button stays the way out.
      btnBrowser.Enabled = true;
    }
  }

  //--------------------------------------
  // Enable or disable the toolbar buttons that need the page (and its print pipeline)
  private void SetReady(bool ready)
  {
    _ready           = ready;
    btnPrint.Enabled = ready;
    btnPdf.Enabled   = ready;
    btnHtml.Enabled  = ready;
    btnZoomIn.Enabled    = ready;
    btnZoomOut.Enabled   = ready;
    btnZoomReset.Enabled = ready;
    btnLandscape.Enabled = ready;
    // Depends only on the path, so it stays enabled even while the page is not ready.
    btnBrowser.Enabled   = _htmlPath != null;
  }

  //--------------------------------------
  // Open every collapsed section of the page, so everything prints (the report page puts
  //  the calculation and the results behind collapsed sections)
  private System.Threading.Tasks.Task ExpandAll()
  {
    // The script's result is ignored; awaiting it only makes sure the sections are open before
    // printing starts.
    return webView.CoreWebView2.ExecuteScriptAsync(
      "document.querySelectorAll('details').forEach(function (d) { d.open = true; });");
  }

  //--------------------------------------
  // Print button: the system print dialog (page preview, copies, and its "printer" list
  //  also offers "Microsoft Print to PDF" for a real print-pipeline PDF)
  private async void BtnPrint_Click(object sender, EventArgs e)
  {
    if (!_ready) return;

    try
    {
      await ExpandAll();
      // The browser's own dialog, with preview, rather than the system one.
      webView.CoreWebView2.ShowPrintUI(CoreWebView2PrintDialogKind.Browser);
    }
    catch (Exception ex)
    {
      lblStatus.Text = "The report could not be printed: " + ex.Message;
    }
  }

  //--------------------------------------
  // Save as PDF button: the same print pipeline, straight to a file
  private async void BtnPdf_Click(object sender, EventArgs e)
  {
    if (!_ready) return;

    using (var dlg = new SaveFileDialog())
    {
      dlg.Filter   = "PDF document (*.pdf)|*.pdf";
      dlg.FileName = _suggestedName + ".pdf";

      if (dlg.ShowDialog(this) != DialogResult.OK)
        return;

      try
      {
        UseWaitCursor = true;
        lblStatus.Text = "Saving the PDF …";

        await ExpandAll();

        var settings = _env.CreatePrintSettings();
        // The Landscape button toggles itself on click, so its checked state picks the
        // orientation.
        settings.Orientation            = btnLandscape.Checked
                                            ? CoreWebView2PrintOrientation.Landscape
                                            : CoreWebView2PrintOrientation.Portrait;
        settings.ShouldPrintBackgrounds = true;
        settings.ShouldPrintHeaderAndFooter = false;
        // Paper size is not set, so the default applies.
        settings.MarginTop = settings.MarginBottom = 0.5;   // inches
        settings.MarginLeft = settings.MarginRight = 0.5;   // inches

        // Reports failure by returning false, e.g. when the target file is locked, rather than by
        // throwing.
        bool ok = await webView.CoreWebView2.PrintToPdfAsync(dlg.FileName, settings);

        lblStatus.Text = ok
          ? "PDF saved: " + dlg.FileName
          : "The PDF could not be saved (is the file open in another program?).";

        if (ok
            && MessageBox.Show(this, "PDF saved:\n" + dlg.FileName + "\n\nOpen it now?",
                 Text, MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
        {
          OpenInBrowser(dlg.FileName);
        }
      }
      catch (Exception ex)
      {
        lblStatus.Text = "The PDF could not be saved: " + ex.Message;
      }
      finally
      {
        // Runs on success, failure and exception alike, so the wait cursor never sticks.
        UseWaitCursor = false;
      }
    }
  }

  //--------------------------------------
  // Save as HTML button: the report page itself, down to one web page file
  private void BtnHtml_Click(object sender, EventArgs e)
  {
    using (var dlg = new SaveFileDialog())
    {
      dlg.Filter   = "Web page (*.html)|*.html";
      dlg.FileName = _suggestedName + ".html";

      if (dlg.ShowDialog(this) != DialogResult.OK)
        return;

      try
      {
        // A straight copy of the temporary file; overwrite is allowed because the save dialog
        // handles the choice of an existing file.
        File.Copy(_htmlPath, dlg.FileName, overwrite: true);
        lblStatus.Text = "Web page saved: " + dlg.FileName + " (one file, the pictures inside)";
      }
      catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
      {
        MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }
  }

  //--------------------------------------
  // Open in browser button: the same page in the default web browser
  private void BtnBrowser_Click(object sender, EventArgs e)
  {
    // Keep the temporary file: the browser is reading it
    _keepFile = true;
    // The flag is set first, so the file survives even if the window closes before the browser
    // reads it.
    OpenInBrowser(_htmlPath);
  }

  //--------------------------------------
  // Zoom buttons: the page zoom
  private void BtnZoomIn_Click(object sender, EventArgs e)    => Zoom(webView.ZoomFactor * 1.15);
  /// <summary>
  /// One step is a factor of 1.15: 1.0 goes to 1.15, then 1.3225; zooming out divides, so
  /// in-then-out returns to 1.0 up to rounding.
  /// </summary>
  private void BtnZoomOut_Click(object sender, EventArgs e)   => Zoom(webView.ZoomFactor / 1.15);
  private void BtnZoomReset_Click(object sender, EventArgs e) => Zoom(1);

  private void Zoom(double z)
  {
    // Clamped to 0.25–5, e.g. 4.5 × 1.15 = 5.175 becomes 5; the label rounds, so 1.3225 shows
    // "Zoom 132 %".
    webView.ZoomFactor = Math.Max(0.25, Math.Min(5, z));
    lblStatus.Text = $"Zoom {webView.ZoomFactor * 100:0} %";
  }

  //--------------------------------------
  // Closing the window: tidy up the temporary report file
  protected override void OnFormClosed(FormClosedEventArgs e)
  {
    base.OnFormClosed(e);

    // A locked file is left in place and removed by the next sweep once it is older than a day.
    if (!_keepFile && _htmlPath != null)
    {
      try
      {
        File.Delete(_htmlPath);
      }
      catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
      {
        // Busy or locked: old report files are swept later
      }
    }
  }
}
