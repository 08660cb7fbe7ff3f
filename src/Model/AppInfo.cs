/*
 * Holds the program's name, credit, contact and licence text and the model-file extensions as
 * constants. It also derives a model's display name from a file name and reads the version from
 * the assembly.
 */
using System;

namespace SOLLAVIK.Frame3D.Model
{
    /// <summary>
    /// Application identity — name, author, contact and licence terms. Single source of
    /// truth for the title bar, About dialog, window titles and file dialogs.
    /// </summary>
    public static class AppInfo
    {
        public const string Name    = "SOLLAVIK.Frame 3D";
        public const string Tagline = "3D frame and shell modelling, analysis and design";

        public const string Author      = "Dr. Jane Doe";
        public const string Institution = "Example State University (ESU)";
        public const string Email       = "author@university.example";

        public const string License = "Freeware for teaching purposes";
        public const string Credit  = "Developed by Dr. Jane Doe, ESU – freeware for teaching purposes";
        public const string Contact = "Contact: author@university.example";

        /// <summary>
        /// The 3D and 2D extensions are both checked when stripping a model's name.
        /// </summary>
        public const string FileExtension    = ".sc3d";
        public const string File2DExtension  = ".sc2d";     // same format, 2D frame type

        // The extension of models saved before the extension became .sc3d.
        public const string OldFileExtension = ".fed.json";
        /// <summary>
        /// Built from Name at compile time, so renaming the program renames the file type too.
        /// </summary>
        public const string FileTypeName     = Name + " model";

        /// <summary>
        /// A model's NAME — the file name with every extension the program has used
        /// removed.
        /// </summary>
        public static string BaseName(string fileName)
        {
            // Trailing asterisks and spaces are trimmed before the directory is dropped, so
            // "bridge.sc3d *" still ends with the extension. A null fileName throws here.
            string n = System.IO.Path.GetFileName(fileName.TrimEnd('*', ' '));
            // The longer ".fed.json" is tried before the plain ".json", so "old.fed.json" gives
            // "old" and not "old.fed". Matching ignores case.
            foreach (string ext in new[] { FileExtension, File2DExtension, OldFileExtension, ".json" })
                if (n.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                    return n.Substring(0, n.Length - ext.Length);
            // A name with none of the known extensions loses only the part after its last dot.
            return System.IO.Path.GetFileNameWithoutExtension(n);
        }

        /// <summary>Version as "MAJOR.MINOR", read from the assembly so it never drifts.</summary>
        public static string Version
        {
            get
            {
                Version v = typeof(AppInfo).Assembly.GetName().Version;
                // Build and revision numbers are dropped, and an assembly with no version reads as
                // "1.0".
                return v == null ? "1.0" : $"{v.Major}.{v.Minor}";
            }
        }
    }
}
