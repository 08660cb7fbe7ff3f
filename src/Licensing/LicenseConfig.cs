namespace SOLLAVIK.Frame3D.Licensing;

/// <summary>
/// Settings of the account-bound licensing: the license is checked online against the account of the signed-in user.
/// </summary>
public static class LicenseConfig
{
    /// <summary>Firebase Web API key.</summary>
    public const string FirebaseApiKey = "YOUR-FIREBASE-WEB-API-KEY";

    /// <summary>Website page for the account: there the customer creates the login and reads the terms.</summary>
    public const string SignUpUrl = "https://www.vendor.example/account.html";

    /// <summary>A verified online check stands for this many days if the server is unreachable.</summary>
    public const int OfflineDays = 7;

    /// <summary>True: activation only with a confirmed e-mail address.</summary>
    public const bool RequireVerifiedEmail = true;

    /// <summary>Validity when the license from the backend carries no end date of its own.</summary>
    public const int CopyValidDays = 365;

    /// <summary>From this many days left on, renewing is recommended (banner in the dialog, nothing else is blocked).</summary>
    public const int ExpiryWarningDays = 14;

    /// <summary>Where the newest versions are offered for download – for the "Renew / update" button in the dialog.</summary>
    public const string DownloadUrl = "https://www.vendor.example/software.html";

    /// <summary>True once an API key was set – without it the licensing remains off.</summary>
    public static bool Configured => !FirebaseApiKey.StartsWith("PASTE-");
}
