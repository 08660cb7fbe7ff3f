using System.Reflection;
using SOLLAVIK.Frame3D.Licensing;
using SOLLAVIK.Frame3D.UI;
using Xunit;

namespace SOLLAVIK.Frame3D.Tests.Licensing;

[Collection("WinForms")]
public class LicenseTests
{
    /// <summary>
    /// Copy expiry rests on the date the build stamps: a build that drops the stamp turns expiry off.
    /// </summary>
    [Fact]
    public void BuildDateIsTheStampedOne()
    {
        Assembly program = typeof(LicenseService).Assembly;
        DateTime? built = LicenseService.BuildDateUtc;
        Assert.NotNull(built);
        Assert.Equal(DateTimeKind.Utc, built!.Value.Kind);
        // The stamp is the UTC day the assembly was compiled, so the file is no older than that day.
        DateTime written = File.GetLastWriteTimeUtc(program.Location).Date;
        Assert.InRange(built.Value, written.AddDays(-1), written);
        Assert.Equal(built.Value.AddDays(365), LicenseService.CopyExpiresUtc);
    }

    /// <summary>Signing in with an empty field is refused by the form itself, before any request.</summary>
    [Fact]
    public void SignInRefusesEmptyFields()
    {
        using var form = new SignInForm();
        form.Show();
        T Get<T>(string name) => (T)typeof(SignInForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(form)!;
        var message = Get<Label>("messageLabel");

        Get<TextBox>("emailBox").Text = "";
        Get<TextBox>("passwordBox").Text = "secret";
        Get<Button>("signInButton").PerformClick();
        Assert.Equal("Enter your email address.", message.Text);

        Get<TextBox>("emailBox").Text = "someone@example.com";
        Get<TextBox>("passwordBox").Text = "";
        Get<Button>("signInButton").PerformClick();
        Assert.Equal("Enter your password.", message.Text);
        Assert.Equal(DialogResult.None, form.DialogResult);
        Assert.True(Get<Button>("signInButton").Enabled);
    }
}
