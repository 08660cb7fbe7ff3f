/*
 * Collects an email and password in a modal dialog and passes them to the licensing service,
 * closing with OK only when sign-in succeeds. Ask builds the form, pre-fills it, shows it and
 * turns the dialog result into a bool. The click handlers check the fields, call the service
 * asynchronously and report each outcome through one shared message label. Busy wraps every
 * service call so the fields and action links stay locked until the call returns. An outcome
 * message of "NOT_VERIFIED", whether passed to Ask as the reason or returned by a sign-in attempt,
 * is replaced by a fixed explanation and reveals the resend link.
 */
using SOLLAVIK.Frame3D.Licensing;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// Dialog, blocking and centered, that signs in against the licensing
/// service.
/// </summary>
public class SignInForm : Form
{
    // Text shown while waiting for the email to be confirmed.
    private const string NotVerifiedText =
        "Confirm your email address first: open the link in the email we " +
        "sent you, then sign in again.";
    private Label titleLabel = null!;
    private Label emailLabel = null!;
    private TextBox emailBox = null!;
    private Label passwordLabel = null!;
    private TextBox passwordBox = null!;
    private Label messageLabel = null!;
    private LinkLabel createLink = null!;
    private LinkLabel forgotLink = null!;
    private LinkLabel resendLink = null!;
    private Label noteLabel = null!;
    private Button signInButton = null!;
    private Button exitButton = null!;
    private ToolTip tips = null!;
    private System.ComponentModel.IContainer? components = null;

    public SignInForm()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Shows the dialog. Returns true when the sign-in succeeded.
    /// </summary>
    public static bool Ask(string? email, string? reason)
    {
        // The using releases the form and its tooltip container once ShowDialog returns, because a
        // form shown modally is not disposed when it closes.
        using var form = new SignInForm();
        if (!string.IsNullOrEmpty(email)) form.emailBox.Text = email;
        if (!string.IsNullOrEmpty(reason))
        {
            form.ShowMessage(
                reason == "NOT_VERIFIED" ? NotVerifiedText : reason, error: true);
        }
        // This is set every time, so the link stays hidden for any other reason or for none.
        form.resendLink.Visible = reason == "NOT_VERIFIED";
        form.noteLabel.Text =
            "SOLLAVIK.Frame 3D needs a free account. Click Create Account to make " +
            "one on the web site, confirm your email address with the link in " +
            "the email you receive, then sign in here.\n\n" +
            $"The program checks the account every time it starts. Without " +
            $"internet it keeps working for {7} " +
            "days after the last successful check; after that it asks you to " +
            "sign in again.";
        FormHelp.Attach(form, form.noteLabel, false);
        form.tips.SetToolTip(form.emailBox,
            "The email address of your SOLLAVIK.Frame 3D account.");
        form.tips.SetToolTip(form.passwordBox,
            "The password of your SOLLAVIK.Frame 3D account.");
        form.tips.SetToolTip(form.createLink,
            "Opens the sign-up page on the web site.");
        form.tips.SetToolTip(form.forgotLink,
            "Sends an email with a link to choose a new password.");
        form.tips.SetToolTip(form.resendLink,
            "Sends the email with the confirmation link again.");
        // When the email is already filled in, typing starts in the password box; otherwise tab
        // order (TabIndex 0) starts in the email box.
        if (!string.IsNullOrEmpty(email))
            form.ActiveControl = form.passwordBox;
        // Only SignInButton_Click sets OK; Exit, Escape (the CancelButton) and closing the window
        // all give Cancel, so Ask returns false.
        return form.ShowDialog() == DialogResult.OK;
    }

    private void ShowMessage(string text, bool error)
    {
        messageLabel.ForeColor = error ? Color.Firebrick : Color.DarkGreen;
        messageLabel.Text = text;
    }

    /// <summary>
    /// createLink and exitButton stay enabled, so the user can still open the sign-up page or leave
    /// while a call is pending.
    /// </summary>
    private void Busy(bool busy)
    {
        UseWaitCursor = busy;
        signInButton.Enabled = !busy;
        emailBox.Enabled = !busy;
        passwordBox.Enabled = !busy;
        forgotLink.Enabled = !busy;
        resendLink.Enabled = !busy;
    }

    private async void SignInButton_Click(object? sender, EventArgs e)
    {
        string email = emailBox.Text.Trim();
        string password = passwordBox.Text;
        // This check is deliberately loose: "bob" fails for lack of '@', while "bob@x" passes and
        // the service judges the rest.
        if (email.Length == 0 || !email.Contains('@'))
        {
            ShowMessage("Enter your email address.", error: true);
            emailBox.Focus();
            return;
        }
        if (password.Length == 0)
        {
            ShowMessage("Enter your password.", error: true);
            passwordBox.Focus();
            return;
        }
        Busy(true);
        ShowMessage("Checking your account…", error: false);
        LicenseService.Outcome o = await LicenseService.SignInAsync(email, password);
        // Busy(false) runs before the result is handled so the Focus calls below act on enabled
        // boxes; Focus does nothing on a disabled control.
        Busy(false);
        if (o.Ok)
        {
            // Setting DialogResult on a modal form closes it, and Ask then returns true.
            DialogResult = DialogResult.OK;
            return;
        }
        bool notVerified = o.Message == "NOT_VERIFIED";
        resendLink.Visible = notVerified;
        ShowMessage(notVerified ? NotVerifiedText : o.Message, error: true);
        // For an unconfirmed address the password was accepted, so it is kept for the resend link,
        // which sends it again.
        if (!notVerified)
        {
            passwordBox.SelectAll();
            passwordBox.Focus();
        }
    }

    private void CreateLink_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {
        try
        {
            // UseShellExecute hands the address to the shell so the default browser opens it;
            // without it, starting a web address as a process fails.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                "https://account.example/framecraft3d-account.html")
            { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            ShowMessage("Could not open the web browser: " + ex.Message, error: true);
        }
    }

    private async void ForgotLink_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {
        string email = emailBox.Text.Trim();
        if (email.Length == 0 || !email.Contains('@'))
        {
            ShowMessage("Enter your email address first, then click " +
                        "Forgot Password.", error: true);
            emailBox.Focus();
            return;
        }
        Busy(true);
        LicenseService.Outcome o = await LicenseService.SendPasswordResetAsync(email);
        Busy(false);
        // The success text opens with "If an account exists", so it reads the same whether or not
        // the address is registered.
        ShowMessage(o.Ok
            ? "If an account exists for " + email + ", an email with a link " +
              "to reset the password is on its way."
            : o.Message, error: !o.Ok);
    }

    private async void ResendLink_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {
        string email = emailBox.Text.Trim();
        string password = passwordBox.Text;
        // Only empty fields are rejected here, with no '@' test as in sign-in; the password goes
        // to the service together with the email.
        if (email.Length == 0 || password.Length == 0)
        {
            ShowMessage("Enter your email and password, then click " +
                        "Resend Verification Email.", error: true);
            return;
        }
        Busy(true);
        LicenseService.Outcome o =
            await LicenseService.ResendVerificationAsync(email, password);
        Busy(false);
        ShowMessage(o.Ok
            ? "The confirmation email has been sent to " + email +
              ". Open the link in it, then sign in."
            : o.Message, error: !o.Ok);
    }

    #region Windows form designer code

    /// <summary>
    /// components owns the tooltip, and base.Dispose disposes the child controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// AcceptButton makes Enter run SignInButton_Click. Positions are in pixels for a 7×15 font,
    /// and AutoScaleMode.Font rescales them for other fonts and DPI settings.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        this.titleLabel = new System.Windows.Forms.Label();
        this.emailLabel = new System.Windows.Forms.Label();
        this.emailBox = new System.Windows.Forms.TextBox();
        this.passwordLabel = new System.Windows.Forms.Label();
        this.passwordBox = new System.Windows.Forms.TextBox();
        this.messageLabel = new System.Windows.Forms.Label();
        this.createLink = new System.Windows.Forms.LinkLabel();
        this.forgotLink = new System.Windows.Forms.LinkLabel();
        this.resendLink = new System.Windows.Forms.LinkLabel();
        this.noteLabel = new System.Windows.Forms.Label();
        this.signInButton = new System.Windows.Forms.Button();
        this.exitButton = new System.Windows.Forms.Button();
        this.tips = new System.Windows.Forms.ToolTip(this.components);
        this.SuspendLayout();
        //
        // titleLabel
        //
        this.titleLabel.Location = new System.Drawing.Point(12, 12);
        this.titleLabel.Name = "titleLabel";
        this.titleLabel.Size = new System.Drawing.Size(396, 20);
        this.titleLabel.Text = "Sign in with your SOLLAVIK.Frame 3D account.";
        //
        // emailLabel
        //
        this.emailLabel.AutoSize = true;
        this.emailLabel.Location = new System.Drawing.Point(12, 47);
        this.emailLabel.Name = "emailLabel";
        this.emailLabel.Size = new System.Drawing.Size(36, 15);
        this.emailLabel.Text = "Email";
        //
        // emailBox
        //
        this.emailBox.Location = new System.Drawing.Point(90, 44);
        this.emailBox.Name = "emailBox";
        this.emailBox.Size = new System.Drawing.Size(318, 23);
        this.emailBox.TabIndex = 0;
        //
        // passwordLabel
        //
        this.passwordLabel.AutoSize = true;
        this.passwordLabel.Location = new System.Drawing.Point(12, 79);
        this.passwordLabel.Name = "passwordLabel";
        this.passwordLabel.Size = new System.Drawing.Size(57, 15);
        this.passwordLabel.Text = "Password";
        //
        // passwordBox
        //
        this.passwordBox.Location = new System.Drawing.Point(90, 76);
        this.passwordBox.Name = "passwordBox";
        this.passwordBox.Size = new System.Drawing.Size(318, 23);
        this.passwordBox.TabIndex = 1;
        this.passwordBox.UseSystemPasswordChar = true;
        //
        // messageLabel
        //
        this.messageLabel.Location = new System.Drawing.Point(12, 108);
        this.messageLabel.Name = "messageLabel";
        this.messageLabel.Size = new System.Drawing.Size(396, 48);
        //
        // createLink
        //
        this.createLink.AutoSize = true;
        this.createLink.Location = new System.Drawing.Point(12, 162);
        this.createLink.Name = "createLink";
        this.createLink.Size = new System.Drawing.Size(88, 15);
        this.createLink.TabIndex = 4;
        this.createLink.TabStop = true;
        this.createLink.Text = "Create Account";
        this.createLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.CreateLink_LinkClicked);
        //
        // forgotLink
        //
        this.forgotLink.AutoSize = true;
        this.forgotLink.Location = new System.Drawing.Point(118, 162);
        this.forgotLink.Name = "forgotLink";
        this.forgotLink.Size = new System.Drawing.Size(100, 15);
        this.forgotLink.TabIndex = 5;
        this.forgotLink.TabStop = true;
        this.forgotLink.Text = "Forgot Password?";
        this.forgotLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ForgotLink_LinkClicked);
        //
        // resendLink
        //
        this.resendLink.AutoSize = true;
        this.resendLink.Location = new System.Drawing.Point(236, 162);
        this.resendLink.Name = "resendLink";
        this.resendLink.Size = new System.Drawing.Size(144, 15);
        this.resendLink.TabIndex = 6;
        this.resendLink.TabStop = true;
        this.resendLink.Text = "Resend Verification Email";
        this.resendLink.Visible = false;
        this.resendLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ResendLink_LinkClicked);
        //
        // noteLabel
        //
        this.noteLabel.Location = new System.Drawing.Point(12, 186);
        this.noteLabel.Name = "noteLabel";
        this.noteLabel.Size = new System.Drawing.Size(200, 15);
        this.noteLabel.Visible = false;
        //
        // signInButton
        //
        this.signInButton.Location = new System.Drawing.Point(236, 192);
        this.signInButton.Name = "signInButton";
        this.signInButton.Size = new System.Drawing.Size(80, 27);
        this.signInButton.TabIndex = 2;
        this.signInButton.Text = "Sign In";
        this.signInButton.UseVisualStyleBackColor = true;
        this.signInButton.Click += new System.EventHandler(this.SignInButton_Click);
        //
        // exitButton
        //
        this.exitButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.exitButton.Location = new System.Drawing.Point(328, 192);
        this.exitButton.Name = "exitButton";
        this.exitButton.Size = new System.Drawing.Size(80, 27);
        this.exitButton.TabIndex = 3;
        this.exitButton.Text = "Exit";
        this.exitButton.UseVisualStyleBackColor = true;
        //
        // tips
        //
        this.tips.AutoPopDelay = 15000;
        this.tips.InitialDelay = 400;
        this.tips.ReshowDelay = 100;
        //
        // SignInForm
        //
        this.AcceptButton = this.signInButton;
        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.exitButton;
        this.ClientSize = new System.Drawing.Size(420, 231);
        this.Controls.Add(this.titleLabel);
        this.Controls.Add(this.emailLabel);
        this.Controls.Add(this.emailBox);
        this.Controls.Add(this.passwordLabel);
        this.Controls.Add(this.passwordBox);
        this.Controls.Add(this.messageLabel);
        this.Controls.Add(this.createLink);
        this.Controls.Add(this.forgotLink);
        this.Controls.Add(this.resendLink);
        this.Controls.Add(this.noteLabel);
        this.Controls.Add(this.signInButton);
        this.Controls.Add(this.exitButton);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "SignInForm";
        this.ShowInTaskbar = true;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "SOLLAVIK.Frame 3D – Sign In";
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion
}
