/*
 * Gates program start on two things: a build-age limit, and a cached account that is refreshed
 * against Firebase. EnsureLicensed loads the DPAPI-encrypted cache, checks copy age, then has
 * CheckAccount refresh the stored token before it falls back on the sign-in form. Every request
 * goes through RefreshAsync or PostJsonAsync. These record the response Date header in
 * serverTimeUtc and map failures to an Outcome whose Offline flag separates an unreachable server
 * from a refusal. TrustedNowUtc combines that server time with the cached last-check time, so the
 * second expiry check benefits from the requests made before it. Successful checks rewrite the
 * cache and set Email and ValidUntilUtc through Save.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace SOLLAVIK.Frame3D.Licensing;

/// <summary>
/// License and copy-expiry check.
///
/// On startup the cached account is refreshed against Firebase; when the license server cannot be
/// reached, the last successful check is trusted for <see cref="OfflineDays"/> days. The account needs
/// a verified email. The email and rotated refresh token are kept encrypted under
/// %LocalAppData%\FrameCraft3D\license.dat (DPAPI).
/// </summary>
public static class LicenseService
{
    /// <summary>Days without a network check after which offline start is refused.</summary>
    private const int OfflineDays = 7;

    /// <summary>
    /// One client is shared by every request. The 8-second timeout surfaces as
    /// TaskCanceledException, which the request helpers treat as offline rather than as a refusal.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(8) };

    /// <summary>Extra DPAPI entropy so the file is not readable by other applications as-is.</summary>
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("FrameCraft3D license v1");

    /// <summary>
    /// Null until a response carries a Date header. Each such response overwrites it, whatever its
    /// value.
    /// </summary>
    private static DateTime? serverTimeUtc;

    /// <summary>Email of the signed-in, verified user, or <c>null</c> before sign-in.</summary>
    public static string? Email { get; private set; }

    /// <summary>How long the last successful network check is trusted (UTC).</summary>
    public static DateTime ValidUntilUtc { get; private set; }

    /// <summary>
    /// Per-user local data path. Save creates the folder; Load and Delete only touch the file.
    /// </summary>
    private static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "FrameCraft3D", "license.dat");

    /// <summary>
    /// A clock that cannot go backwards: the latest of the system clock, server time from the auth
    /// responses and the time of the last successful check. This blocks evading the expiry by
    /// winding the clock back.
    /// </summary>
    private static DateTime TrustedNowUtc(LicenseFile? lic = null)
    {
        // Takes the latest of three times. If the system clock is two days behind a server Date
        // just seen, the server time wins; a cached last check later than both wins over both.
        var now = DateTime.UtcNow;
        if (serverTimeUtc is { } server && server > now) now = server;
        if (lic is not null && lic.LastCheckUtc > now) now = lic.LastCheckUtc;
        return now;
    }

    /// <summary>
    /// Build date of this program (UTC), read from the assembly metadata <c>BuildDateUtc</c>;
    /// <c>null</c> when it is missing — then the copy-expiry mechanism is off.
    /// </summary>
    public static DateTime? BuildDateUtc
    {
        get
        {
            // When no metadata entry has the key BuildDateUtc, attr is null, TryParseExact fails
            // and the property returns null.
            var attr = typeof(LicenseService).Assembly.GetCustomAttributes<System.Reflection.AssemblyMetadataAttribute>()
                .FirstOrDefault(a => a.Key == "BuildDateUtc")?.Value;
            // AssumeUniversal plus AdjustToUniversal yields midnight UTC with Kind Utc, so the
            // result compares directly with UTC clocks. Any text not in year-month-day form also
            // yields null.
            return DateTime.TryParseExact(attr, "yyyy-MM-dd",
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal,
                    out var d)
                ? d
                : null;
        }
    }

    /// <summary>
    /// When this copy stops starting: the build date plus 365 days (UTC), or <c>null</c>
    /// when the build date is unknown.
    /// </summary>
    public static DateTime? CopyExpiresUtc => BuildDateUtc?.AddDays(365);

    /// <summary>
    /// Copy age handling: from 14 days before expiry a start with <paramref name="remind"/> shows a
    /// reminder with the remaining days; past expiry the start is refused and the download page is offered.
    /// </summary>
    /// <returns>True when the copy is expired (start-up must stop).</returns>
    private static bool CopyExpired(DateTime nowUtc, bool remind)
    {
        var expires = CopyExpiresUtc;
        // Without a build date the copy never expires and no reminder is shown.
        if (expires is null) return false;
        // Formatted only for the messages, in local time with an invariant-culture month name.
        var expiresLocal = expires.Value.ToLocalTime().ToString("MMMM d, yyyy", System.Globalization.CultureInfo.InvariantCulture);

        // The expired test runs first, so an expired copy always stops start-up and never gets the
        // reminder instead.
        if (nowUtc >= expires.Value)
        {
            var go = MessageBox.Show(
                $"This copy of SOLLAVIK.Frame 3D expired on {expiresLocal}.\n\n" +
                "Download and install the latest version to keep using the program. " +
                "Open the download page now?",
                "SOLLAVIK.Frame 3D – Copy Expired", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
            if (go == DialogResult.Yes) OpenDownloadPage();
            return true;
        }

        // The reminder window is the last 14 days before expiry, and only calls with remind set
        // enter it.
        if (remind && nowUtc >= expires.Value.AddDays(-14))
        {
            // Rounds the remaining time up. 3.2 days left shows 4, and 0.1 days shows 1; Max keeps
            // the shown count at least 1.
            var daysLeft = Math.Max(1, (int)Math.Ceiling((expires.Value - nowUtc).TotalDays));
            var go = MessageBox.Show(
                $"This copy of SOLLAVIK.Frame 3D stops working on {expiresLocal} ({daysLeft} day{(daysLeft == 1 ? "" : "s")} left).\n\n" +
                "Download and install the latest version before then. Open the download page now?",
                "SOLLAVIK.Frame 3D – Update Needed", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
            if (go == DialogResult.Yes) OpenDownloadPage();
        }
        return false;
    }

    private static void OpenDownloadPage()
    {
        try
        {
            // UseShellExecute lets the shell open the address in the default browser. Any failure
            // is swallowed, so it never changes the caller's result.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                "https://downloads.example/software.html") { UseShellExecute = true });
        }
        catch (Exception)
        {
        }
    }

    /// <summary>Makes sure there is a valid license before the main window opens.</summary>
    /// <returns>False when the program must not start.</returns>
    public static bool EnsureLicensed()
    {
        // Without license configuration no cache is read, and only copy age is enforced.
        var lic = LicenseConfig.Configured ? Load() : null;
        // Runs before any network call, so only the system clock and the cached last check count.
        // It stops an expired copy without offering a reminder.
        if (CopyExpired(TrustedNowUtc(lic), remind: false)) return false;
        if (!CheckAccount(lic)) return false;
        // Runs after CheckAccount, whose requests may have set serverTimeUtc, and now allows the
        // reminder. A copy that only turns out expired here still refuses to start.
        return !CopyExpired(TrustedNowUtc(lic), remind: true);
    }

    /// <returns>False when sign-in is required and was not completed (no cached account, declined).</returns>
    private static bool CheckAccount(LicenseFile? lic)
    {
        if (!LicenseConfig.Configured) return true; // build without license config: account check off

        string? note = null;
        if (lic is not null)
        {
            // Run blocks until the async refresh finishes. Any exception escaping it becomes an
            // offline outcome.
            var result = Run(() => RefreshAsync(lic.RefreshToken));
            if (result.Ok)
            {
                // Rewrites the cache with the rotated refresh token and keeps the old email when
                // the lookup gave none. Save also sets Email and ValidUntilUtc.
                Save(new LicenseFile
                {
                    Email = result.Email ?? lic.Email,
                    UserId = result.UserId,
                    RefreshToken = result.RefreshToken,
                    LastCheckUtc = TrustedNowUtc()
                });
                return true;
            }
            // Offline covers an unreachable host, a timeout, a 5xx and errors caught by Run. Only
            // these may fall back on the cached check.
            if (result.Offline)
            {
                var now = DateTime.UtcNow;
                // Accepts the cache from one hour before LastCheckUtc up to seven days after it. A
                // check at noon allows offline starts until noon a week later, and a system clock
                // more than an hour before the last check is refused.
                if (now >= lic.LastCheckUtc.AddHours(-1) && now < lic.LastCheckUtc.AddDays(OfflineDays))
                {
                    Email = lic.Email;
                    ValidUntilUtc = lic.LastCheckUtc.AddDays(OfflineDays);
                    return true; // within the offline grace period
                }
                note = $"SOLLAVIK.Frame 3D could not reach the license server, and it has been more " +
                       $"than {OfflineDays} days since the last check. Connect to the internet and sign in.";
            }
            else
            {
                Delete(); // expired session / deleted account / disabled account
                note = result.Message;
            }
        }
        // Reached when there is no cache, the offline window has passed or the account was
        // refused. The form gets the cached email, if any, plus the reason, and its answer decides
        // start-up.
        return UI.SignInForm.Ask(lic?.Email, note);
    }

    // ---------------------------------------------------------------- login

    /// <summary>
    /// Signs in with email and password and makes sure the account has a verified email.
    /// On failure no files are written.
    /// </summary>
    public static async Task<Outcome> SignInAsync(string email, string password)
    {
        // Password sign-in returns the id token used by the lookup below and the refresh token
        // that gets cached.
        var sign = await PostJsonAsync(
            "https://identitytoolkit.googleapis.com/v1/accounts:signInWithPassword?key=" + LicenseConfig.FirebaseApiKey,
            new Dictionary<string, object?> { ["email"] = email, ["password"] = password, ["returnSecureToken"] = true },
            doc => new Outcome
            {
                Ok = true,
                IdToken = Str(doc, "idToken"),
                RefreshToken = Str(doc, "refreshToken"),
                UserId = Str(doc, "localId"),
                Email = Str(doc, "email")
            });
        if (!sign.Ok) return sign;

        // The lookup refuses unverified, disabled or deleted accounts before anything is written,
        // so a failed attempt leaves any existing cache untouched.
        var check = await VerifiedAsync(sign.IdToken!);
        if (!check.Ok) return check;

        // Written only after both calls succeed; Save also updates Email and ValidUntilUtc.
        Save(new LicenseFile
        {
            Email = sign.Email ?? email,
            UserId = sign.UserId,
            RefreshToken = sign.RefreshToken,
            LastCheckUtc = TrustedNowUtc()
        });
        // Returns the sign-in outcome, which carries the tokens and user id.
        return sign;
    }

    /// <summary>Requests a password-reset email.</summary>
    public static Task<Outcome> SendPasswordResetAsync(string email) => PostJsonAsync(
        "https://identitytoolkit.googleapis.com/v1/accounts:sendOobCode?key=" + LicenseConfig.FirebaseApiKey,
        new Dictionary<string, object?> { ["requestType"] = "PASSWORD_RESET", ["email"] = email },
        _ => new Outcome { Ok = true });

    /// <summary>
    /// Resends the verification email: signs in with the password once, requests the mail with the
    /// short-lived id token and does not keep a session.
    /// </summary>
    public static async Task<Outcome> ResendVerificationAsync(string email, string password)
    {
        // Only the id token is kept and nothing is saved, so the cached account stays as it was.
        var sign = await PostJsonAsync(
            "https://identitytoolkit.googleapis.com/v1/accounts:signInWithPassword?key=" + LicenseConfig.FirebaseApiKey,
            new Dictionary<string, object?> { ["email"] = email, ["password"] = password, ["returnSecureToken"] = true },
            doc => new Outcome { Ok = true, IdToken = Str(doc, "idToken") });
        if (!sign.Ok) return sign;

        return await PostJsonAsync(
            "https://identitytoolkit.googleapis.com/v1/accounts:sendOobCode?key=" + LicenseConfig.FirebaseApiKey,
            new Dictionary<string, object?> { ["requestType"] = "VERIFY_EMAIL", ["idToken"] = sign.IdToken },
            _ => new Outcome { Ok = true });
    }

    /// <summary>Deletes the cached account.</summary>
    public static void SignOut()
    {
        Delete();
        // Only Email is cleared; ValidUntilUtc keeps its last value.
        Email = null;
    }

    // ---------------------------------------------------------------- Firebase network

    private static async Task<Outcome> RefreshAsync(string? refreshToken)
    {
        string? idToken, newRefresh, uid;
        try
        {
            // The token endpoint takes form-encoded fields. A null refresh token is sent as an
            // empty string.
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "refresh_token",
                ["refresh_token"] = refreshToken ?? ""
            });
            using var r = await Http.PostAsync(
                "https://securetoken.googleapis.com/v1/token?key=" + LicenseConfig.FirebaseApiKey, form);
            // Recorded before the status check, so even a refused response updates the trusted
            // clock.
            NoteServerTime(r);
            var body = await r.Content.ReadAsStringAsync();
            if (!r.IsSuccessStatusCode) return Refused(r, body);
            using var doc = JsonDocument.Parse(body);
            // This endpoint answers with snake_case names, unlike the JSON account endpoints used
            // elsewhere.
            idToken = Str(doc.RootElement, "id_token");
            newRefresh = Str(doc.RootElement, "refresh_token");
            uid = Str(doc.RootElement, "user_id");
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            // Only network failures and timeouts are handled here. Other exceptions, such as a
            // JsonException from a malformed body, propagate to Run, which also reports them as
            // offline.
            return Outcome.Fail("Could not reach the license server.", offline: true);
        }

        // A refreshed token must still belong to a verified, active account. The lookup's failure
        // passes through unchanged, including its offline flag.
        var check = await VerifiedAsync(idToken!);
        if (!check.Ok) return check;
        // The email comes from the lookup, not from the token response.
        var o = new Outcome { Ok = true, IdToken = idToken, RefreshToken = newRefresh, UserId = uid, Email = check.Email };
        return o;
    }

    /// <summary>
    /// Looks up the account with the id token: refuses deleted and disabled accounts and accounts
    /// whose email is not verified.
    /// </summary>
    private static Task<Outcome> VerifiedAsync(string idToken) => PostJsonAsync(
        "https://identitytoolkit.googleapis.com/v1/accounts:lookup?key=" + LicenseConfig.FirebaseApiKey,
        new Dictionary<string, object?> { ["idToken"] = idToken },
        doc =>
        {
            // A missing or empty users array means the token's account no longer exists.
            if (!doc.TryGetProperty("users", out var users) || users.GetArrayLength() == 0)
                return Outcome.Fail("This account no longer exists. Create an account or contact the publisher.");
            var user = users[0];
            // Only a JSON true counts; a missing or non-boolean flag means unverified.
            var verified = user.TryGetProperty("emailVerified", out var ev) && ev.ValueKind == JsonValueKind.True;
            // Checked before verification, so a disabled account gets this message even if its
            // email is unverified.
            if (user.TryGetProperty("disabled", out var dis) && dis.ValueKind == JsonValueKind.True)
                return Outcome.Fail("This account is disabled. Contact the publisher of SOLLAVIK.Frame 3D.");
            // Message holds the bare code NOT_VERIFIED rather than a sentence.
            if (!verified) return Outcome.Fail("NOT_VERIFIED");
            return new Outcome { Ok = true, Email = Str(user, "email") };
        });

    /// <summary>
    /// Serializes the dictionary as the JSON body and hands the root of a 2xx response to ok. Other
    /// statuses go to Refused, and network failures and timeouts become offline outcomes.
    /// </summary>
    private static async Task<Outcome> PostJsonAsync(string url, Dictionary<string, object?> body, Func<JsonElement, Outcome> ok)
    {
        try
        {
            var json = JsonSerializer.Serialize(body);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            using var r = await Http.PostAsync(url, content);
            NoteServerTime(r);
            var text = await r.Content.ReadAsStringAsync();
            if (!r.IsSuccessStatusCode) return Refused(r, text);
            // doc is disposed when the method returns, so ok must copy out what it needs. Str
            // returns strings, which stay valid afterwards.
            using var doc = JsonDocument.Parse(text);
            return ok(doc.RootElement);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            return Outcome.Fail("Could not reach the license server. Check the internet connection and try again.", offline: true);
        }
    }

    /// <summary>Network date (UTC) from the response header, clamping the system clock (backdating defense).</summary>
    private static void NoteServerTime(HttpResponseMessage r)
    {
        // A response without a Date header leaves the previous value.
        if (r.Headers.Date is { } d) serverTimeUtc = d.UtcDateTime;
    }

    /// <summary>
    /// Error response (4xx) vs server problem (5xx): only 4xx means
    /// "password/account is wrong" — with a 5xx the message must not drive a sign-out later.
    /// </summary>
    private static Outcome Refused(HttpResponseMessage r, string body)
    {
        // A 5xx counts as offline, so during a refresh CheckAccount keeps the cache and may allow
        // an offline start instead of deleting it.
        if ((int)r.StatusCode >= 500)
            return Outcome.Fail("The license server is not available right now. Try again later.", offline: true);

        string code = "";
        try
        {
            // A non-JSON or differently shaped body leaves code empty, which falls through to the
            // generic message.
            using var doc = JsonDocument.Parse(body);
            if (doc.RootElement.TryGetProperty("error", out var err) &&
                err.TryGetProperty("message", out var msg)) code = msg.GetString() ?? "";
        }
        catch (JsonException)
        {
        }
        code = code.Split(' ', ':')[0]; // e.g. "TOO_MANY_ATTEMPTS_TRY_LATER : ..." -> code
        // Every result below is non-offline. During a refresh, any of them makes CheckAccount
        // delete the cache.
        return code switch
        {
            "INVALID_LOGIN_CREDENTIALS" or "EMAIL_NOT_FOUND" or "INVALID_PASSWORD" =>
                Outcome.Fail("The email or password is wrong."),
            "USER_DISABLED" => Outcome.Fail("This account is disabled. Contact the publisher of SOLLAVIK.Frame 3D."),
            "USER_NOT_FOUND" => Outcome.Fail("This account no longer exists. Create an account or contact the publisher."),
            "TOKEN_EXPIRED" or "INVALID_REFRESH_TOKEN" or "INVALID_ID_TOKEN" =>
                Outcome.Fail("Your sign-in has expired (for example, the password was changed). Sign in again."),
            "TOO_MANY_ATTEMPTS_TRY_LATER" =>
                Outcome.Fail("Too many attempts. Wait a few minutes and try again."),
            "INVALID_EMAIL" or "MISSING_EMAIL" => Outcome.Fail("Enter a valid email address."),
            "MISSING_PASSWORD" => Outcome.Fail("Enter the password."),
            "API_KEY_INVALID" or "PROJECT_NOT_FOUND" or "CONFIGURATION_NOT_FOUND" =>
                Outcome.Fail($"The license settings of this copy are wrong ({code}). Contact the publisher."),
            _ => Outcome.Fail("The license server refused the request" + (code.Length > 0 ? $" ({code})." : "."))
        };
    }

    /// <summary>
    /// Null for a missing property or a non-string value.
    /// </summary>
    private static string? Str(JsonElement e, string name) =>
        e.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.String ? p.GetString() : null;

    private static Outcome Run(Func<Task<Outcome>> call)
    {
        try
        {
            // Task.Run runs the call on the thread pool, so its continuations do not need the
            // caller's synchronization context while the caller waits.
            return Task.Run(call).GetAwaiter().GetResult();
        }
        catch (Exception e)
        {
            return Outcome.Fail("License check failed: " + e.Message, offline: true);
        }
    }

    // ---------------------------------------------------------------- storage

    private static LicenseFile? Load()
    {
        try
        {
            if (!File.Exists(FilePath)) return null;
            // CurrentUser scope means only the same Windows user can decrypt the file. The entropy
            // must match the value Save used.
            var plain = ProtectedData.Unprotect(File.ReadAllBytes(FilePath), Entropy, DataProtectionScope.CurrentUser);
            // A cache without a non-empty refresh token counts as no cache.
            return JsonSerializer.Deserialize<LicenseFile>(plain) is { RefreshToken.Length: > 0 } f ? f : null;
        }
        catch (Exception)
        {
            return null; // unreadable (other user, damaged file) — sign in again
        }
    }

    private static void Save(LicenseFile f)
    {
        // Set before writing, so they reflect the successful check even when the file cannot be
        // written.
        Email = f.Email;
        ValidUntilUtc = f.LastCheckUtc.AddDays(OfflineDays);
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            // Serialized as JSON, then encrypted with the same entropy and scope Load expects.
            var enc = ProtectedData.Protect(JsonSerializer.SerializeToUtf8Bytes(f), Entropy, DataProtectionScope.CurrentUser);
            File.WriteAllBytes(FilePath, enc);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or CryptographicException)
        {
            // no cache — the program puts the user behind the sign-in form next time
        }
    }

    private static void Delete()
    {
        // A missing file is ignored. A locked or denied delete is swallowed and leaves the old
        // cache in place.
        try { if (File.Exists(FilePath)) File.Delete(FilePath); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }

    /// <summary>
    /// Its property names form the stored JSON. Renaming RefreshToken would make existing files
    /// load without a token, which Load treats as no cache.
    /// </summary>
    private sealed class LicenseFile
    {
        public string? Email { get; set; }
        public string? UserId { get; set; }
        public string? RefreshToken { get; set; }
        public DateTime LastCheckUtc { get; set; }
    }

    /// <summary>One request to the license server: success data or a fail message.</summary>
    public sealed class Outcome
    {
        /// <summary>
        /// Ok false with Offline true means the server was not reached or had a problem; Ok false
        /// alone is a refusal whose Message is shown.
        /// </summary>
        public bool Ok;
        public bool Offline;
        public string? Message;
        /// <summary>
        /// Internal, so callers outside this assembly see only the flags and the message.
        /// </summary>
        internal string? IdToken, RefreshToken, UserId, Email;

        public static Outcome Fail(string message, bool offline = false) => new() { Message = message, Offline = offline };
    }
}
