/*
 * Registers, under the current user's classes key, the .sc3d extension and a ProgId whose open
 * command runs the current executable with the clicked file as its argument, then tells the shell
 * that associations have changed. It returns early on non-NT platforms, when the path is not an
 * .exe, or when the stored command already matches the one it would write, so repeated calls write
 * nothing. Any exception is swallowed.
 */
namespace SOLLAVIK.Frame3D.UI;

using Microsoft.Win32;

/// <summary>
/// Per-user association of the .sc3d extension with FrameCraft 3D, so double-clicking a model
/// in Explorer opens it (the exe already takes a .sc3d as its first argument). HKCU only - no
/// admin, removable with the app. Best-effort; never throws.
/// </summary>
public static class FileAssociation
{
    private const string ProgId = "FrameCraft3D.Model";

    public static void EnsureRegistered()
    {
        if (Environment.OSVersion.Platform != PlatformID.Win32NT) return;
        try
        {
            string exe = Application.ExecutablePath;
            if (string.IsNullOrEmpty(exe) || !exe.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) return;
            // Both the exe path and %1 are quoted so that paths with spaces arrive as single
            // arguments.
            string command = "\"" + exe + "\" \"%1\"";

            // already pointing at this copy? then do nothing
            using (RegistryKey? k = Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + ProgId + @"\shell\open\command"))
                if (k != null && k.GetValue(null) as string == command) return;

            // The extension's default value names the ProgId, and the shell looks up the open
            // command under that ProgId.
            using (RegistryKey ext = Registry.CurrentUser.CreateSubKey(@"Software\Classes\.sc3d"))
            {
                ext.SetValue(null, ProgId);
                ext.SetValue("Content Type", "application/json");
                ext.SetValue("PerceivedType", "text");
            }
            using (RegistryKey pid = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + ProgId))
            {
                pid.SetValue(null, "SOLLAVIK.Frame 3D model");
                // ",0" selects the first icon in the executable.
                using (RegistryKey ic = pid.CreateSubKey("DefaultIcon")) ic.SetValue(null, "\"" + exe + "\",0");
                using (RegistryKey sh = pid.CreateSubKey(@"shell\open\command")) sh.SetValue(null, command);
            }
            // Without this notification the shell may keep showing the old icons and handlers
            // until it refreshes.
            SHChangeNotify(0x08000000 /*SHCNE_ASSOCCHANGED*/, 0 /*SHCNF_IDLIST*/, IntPtr.Zero, IntPtr.Zero);
        }
        catch { }
    }

    [System.Runtime.InteropServices.DllImport("shell32.dll")]
    private static extern void SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);
}
