/*
 * Shows a fixed-size about dialog. The constructor fills the labels with the product name, the
 * version from AppInfo, the credit and the terms of use, and puts the executable's associated icon
 * in the picture box. Clicking the e-mail link starts a mailto request through the shell, and if
 * that throws, the address is copied to the clipboard instead. OK is both the accept and the
 * cancel button, so Enter and Esc both close the dialog.
 */
namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// About box: icon, version and the credit, with a close button.
/// </summary>
public class AboutForm : Form
{
    private PictureBox iconBox = null!;
    private Label nameLabel = null!;
    private Label taglineLabel = null!;
    private Label authorLabel = null!;
    private Label contactLabel = null!;
    private LinkLabel emailLink = null!;
    private Label licenseLabel = null!;
    private Button okButton = null!;
    private System.ComponentModel.IContainer components = null!;

    /// <summary>Builds the form.</summary>
    public AboutForm()
    {
        InitializeComponent();
        // Returns before the runtime texts when DesignMode is set, which leaves the placeholder
        // texts from InitializeComponent.
        if (DesignMode) return;

        Text = "About SOLLAVIK.Frame 3D";
        nameLabel.Text = "SOLLAVIK.Frame 3D" + "  " + SOLLAVIK.Frame3D.Model.AppInfo.Version;
        taglineLabel.Text = "3D frame and shell modelling, analysis and design";
        authorLabel.Text = "Developed by Dr. Jane Roe\nNorthwind Institute of Technology";
        licenseLabel.Text = "Freeware for teaching purposes.\n" + "Free to use and share for teaching and learning. The results are for checking and education and must be verified by a qualified engineer before they are used for design or construction.";
        emailLink.Text = "jane.roe@northwind.example";
        // If icon extraction throws or returns null, the picture box stays empty and the dialog
        // still opens.
        try
        {
            Icon? icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            if (icon != null) iconBox.Image = icon.ToBitmap();
        }
        catch { /* the application has no icon */ }
    }

    /// <summary>Opens a mail to the developer; without an e-mail program the address is copied instead.</summary>
    private void EmailLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        try
        {
            string inquiry = "SOLLAVIK.Frame 3D";
            // UseShellExecute passes the mailto URI to the shell's mail handler, and the subject
            // is escaped so its spaces are percent-encoded.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mailto:jane.roe@northwind.example?subject=" + Uri.EscapeDataString(inquiry)) { UseShellExecute = true });
        }
        catch
        {
            // Any failure to start the mail handler lands here, including the case where no
            // handler is registered.
            Clipboard.SetText("jane.roe@northwind.example");
            MessageBox.Show(this, "No e-mail program is set up. The address jane.roe@northwind.example was copied to the clipboard.", Text);
        }
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        iconBox = new PictureBox();
        nameLabel = new Label();
        taglineLabel = new Label();
        authorLabel = new Label();
        contactLabel = new Label();
        emailLink = new LinkLabel();
        licenseLabel = new Label();
        okButton = new Button();
        ((System.ComponentModel.ISupportInitialize)iconBox).BeginInit();
        SuspendLayout();
        // 
        // iconBox
        // 
        iconBox.Location = new Point(16, 16);
        iconBox.Name = "iconBox";
        iconBox.Size = new Size(48, 48);
        iconBox.SizeMode = PictureBoxSizeMode.Zoom;
        iconBox.TabStop = false;
        // 
        // nameLabel
        // 
        nameLabel.AutoSize = true;
        nameLabel.Font = new Font("Segoe UI", 14f, FontStyle.Bold);
        nameLabel.Location = new Point(76, 14);
        nameLabel.Name = "nameLabel";
        nameLabel.Text = "SOLLAVIK.Frame 3D";
        // 
        // taglineLabel
        // 
        taglineLabel.AutoSize = true;
        taglineLabel.ForeColor = Color.DimGray;
        taglineLabel.Location = new Point(78, 44);
        taglineLabel.Name = "taglineLabel";
        taglineLabel.Text = "3D frame and shell modelling, analysis and design";
        // 
        // authorLabel
        // 
        authorLabel.AutoSize = true;
        authorLabel.Font = new Font("Segoe UI", 10f);
        authorLabel.Location = new Point(78, 80);
        authorLabel.Name = "authorLabel";
        authorLabel.Text = "Developed by";
        // 
        // contactLabel
        // 
        contactLabel.AutoSize = true;
        contactLabel.Location = new Point(78, 128);
        contactLabel.Name = "contactLabel";
        contactLabel.Text = "Contact:";
        // 
        // emailLink
        // 
        emailLink.AutoSize = true;
        emailLink.Location = new Point(136, 128);
        emailLink.Name = "emailLink";
        emailLink.TabIndex = 1;
        emailLink.TabStop = true;
        emailLink.Text = "e-mail";
        emailLink.LinkClicked += EmailLink_LinkClicked;
        // 
        // licenseLabel
        // 
        licenseLabel.Location = new Point(78, 158);
        licenseLabel.Name = "licenseLabel";
        licenseLabel.Size = new Size(340, 80);
        licenseLabel.Text = "Freeware";
        // 
        // okButton
        // 
        okButton.DialogResult = DialogResult.OK;
        okButton.Location = new Point(338, 246);
        okButton.Name = "okButton";
        okButton.Size = new Size(80, 27);
        okButton.TabIndex = 0;
        okButton.Text = "OK";
        okButton.UseVisualStyleBackColor = true;
        // 
        // AboutForm
        // 
        AcceptButton = okButton;
        AutoScaleDimensions = new SizeF(7f, 15f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = okButton;
        ClientSize = new Size(436, 288);
        Controls.Add(iconBox);
        Controls.Add(nameLabel);
        Controls.Add(taglineLabel);
        Controls.Add(authorLabel);
        Controls.Add(contactLabel);
        Controls.Add(emailLink);
        Controls.Add(licenseLabel);
        Controls.Add(okButton);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "AboutForm";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "About";
        ((System.ComponentModel.ISupportInitialize)iconBox).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
