/*
 * Saves analysis results as JSON beside the model and restores them only when they still fit it.
 * Save filters the sets through IsKept, turns each into a SetData with DataOf, base64-encodes the
 * displacements and writes the file. Load reads the file, checks its version and the model hash,
 * and decodes the displacements. It then hands off to the private Rebuild, which checks the P-Δ
 * flag and matches the saved sets with AllLoadSets by count, position and name. Each set is re-run
 * or rebuilt, and envelopes are appended. Every failing step returns null and puts the reason in
 * message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Analysis
{
    // Results kept between sessions, saved next to the model (<model>.sc3r).
    //
    // A results file is recognised or not at all. It stores:
    //  - the hash of the model JSON it was computed from, so it never attaches to a model
    //    that has changed since;
    //  - the P-Δ flag; a file saved with another setting than the model's is refused;
    //  - one entry per load case / combination - a solved set keeps its displacements and
    //    is rebuilt through Rebuild (the three envelopes are recomputed), a spectrum set is
    //    just re-run;
    //  - which load case / combination was selected.
    //
    // mode shapes and buckling modes are not kept: they are the most bulky part and are
    // recomputed in a moment when their solution tab is opened.
    public static class ResultsFile
    {
        public const string Extension = ".sc3r";

        public static string PathFor(string modelPath)
        {
            // Only the extension is replaced, so "frame.json" gives "frame.sc3r" in the same
            // folder.
            return Path.ChangeExtension(modelPath, Extension);
        }

        // A change of ANY single coordinate or property changes the text and so the hash
        public static string Hash(string modelJson)
        {
            using (var sha = SHA256.Create())
                return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(modelJson ?? "")));
        }

        // the sets worth keeping: the user's load cases and combinations with something to show
        static bool IsKept(AnalysisResult r)
        {
            // A set without a load set name could not be matched by name in Rebuild, so it is
            // dropped.
            if (r == null || r.Loads == null || r.Loads.Name == null) return false;

            // mode and buckling results: recomputed on demand when their tab is opened
            if (r.Title.StartsWith("Mode ") || r.Title.StartsWith("Buckling mode")) return false;

            // a result with neither a spectrum nor displacements has nothing to save
            return r.Spectrum.Count > 0 || (r.Envelope == null && r.U != null && r.U.Length > 0);
        }

        static SetData DataOf(AnalysisResult r)
        {
            // Spectrum sets keep only their name and the Rerun flag. Solved sets keep the
            // iteration count, and Values is r.U itself, not a copy.
            return r.Spectrum.Count > 0
                ? new SetData { Name = r.Loads.Name, Rerun = true }
                : new SetData { Name = r.Loads.Name, Iterations = r.Iterations, Values = r.U };
        }

        // whether Save would change anything at all
        public static bool CanSave(IReadOnlyList<AnalysisResult> sets)
        {
            // A null or empty list gives false.
            if (sets != null)
                foreach (var r in sets) if (IsKept(r)) return true;
            return false;
        }

        // keeps the user's load cases and combinations (solved sets with their displacements,
        // spectrum sets as markers so they are re-run on the next opening). Envelopes are NOT
        // kept: they are recomputed from the rebuilt sets.
        public static void Save(string path, string modelJson, bool pDelta,
            IReadOnlyList<AnalysisResult> sets, string selected)
        {
            var file = new FileData
            {
                ModelHash = Hash(modelJson),
                PDelta = pDelta,
                Selected = selected
            };

            // Sets are written in the order given, and Rebuild later compares them position by
            // position with AllLoadSets.
            foreach (var r in sets)
            {
                if (!IsKept(r)) continue;
                var d = DataOf(r);
                // Values is JsonIgnore, so only the encoded U reaches the file; Rerun sets leave U
                // null.
                if (d.Values != null) d.U = Encode(d.Values);
                file.Sets.Add(d);
            }

            // UTF-8 WITHOUT a byte order mark
            File.WriteAllText(path, JsonSerializer.Serialize(file), new UTF8Encoding(false));
        }

        // Reads a results file attached to the model it accompanies. Null with the reason in
        // message when the file is of another version, of another model, or damaged - the
        // caller runs the analysis again rather than show results of a model that has meanwhile
        // changed. selected returns the load case / combination the file was saved with.
        public static List<AnalysisResult> Load(string path, string modelJson, DrawingModel model,
            out string selected, out string message)
        {
            // selected stays null on every failure path.
            selected = null;
            FileData file;
            try
            {
                // Read and parse errors of any kind become a message rather than an exception.
                file = JsonSerializer.Deserialize<FileData>(File.ReadAllText(path));
            }
            catch (Exception ex)
            {
                message = "The saved results could not be read: " + ex.Message;
                return null;
            }

            // A file with no Version property still reads as 1 through the FileData initializer. A
            // missing Sets likewise stays an empty list, so only an explicit null fails here.
            if (file == null || file.Version != 1 || file.Sets == null)
            {
                message = "The saved results are of another program version.";
                return null;
            }
            if (file.ModelHash != Hash(modelJson))
            {
                message = "The saved results belong to another version of the model (it was changed after they were saved).";
                return null;
            }

            try
            {
                // Spectrum sets are skipped. A null U decodes to an empty array, and bad base64 or
                // a length that is not a whole number of doubles throws.
                foreach (var d in file.Sets) if (!d.Rerun) d.Values = Decode(d.U);
            }
            catch (Exception)
            {
                message = "The saved results are damaged.";
                return null;
            }

            selected = file.Selected;
            // On failure the private Rebuild sets message and returns null.
            return Rebuild(model, file.PDelta, file.Sets, out message);
        }

        // solved sets are rebuilt from their saved DISPLACEMENTS - only the solve is saved.
        //
        // Used by Load (through a results file), and directly by callers that hold sets whose
        // load set names may have changed; rebuilding from the sets in hand is what a file
        // saved with the new numbering would have restored at the next opening.
        public static List<AnalysisResult> Rebuild(DrawingModel model, IReadOnlyList<AnalysisResult> old, out string message)
        {
            var saved = new List<SetData>();
            // Uses the same filter as Save, so this yields exactly what a file saved now would
            // hold.
            foreach (var r in old) if (IsKept(r)) saved.Add(DataOf(r));

            // modal-only results carry nothing worth rebuilding them as
            if (saved.Count == 0) { message = "only mode shapes were shown; they are not kept"; return null; }

            // Passing model.PDelta means the flag check in the private Rebuild always passes on
            // this path.
            return Rebuild(model, model.PDelta, saved, out message);
        }

        static List<AnalysisResult> Rebuild(DrawingModel model, bool pDelta, List<SetData> saved, out string message)
        {
            message = null;
            // Displacements solved with or without P-Δ are not interchangeable, so a mismatch
            // refuses the whole file.
            if (pDelta != model.PDelta)
            {
                message = "The saved results are of another analysis (P-Δ on / off).";
                return null;
            }

            var sets = StructuralAnalysis.AllLoadSets(model);
            // Both the count and each name at the same index must agree. A renamed, added or
            // reordered load set therefore fails, even if the old results would fit another
            // position.
            if (sets.Count != saved.Count)
            {
                message = "The saved results do not match the load cases and combinations.";
                return null;
            }

            var results = new List<AnalysisResult>();
            try
            {
                for (int k = 0; k < sets.Count; k++)
                {
                    var saved1 = saved[k];
                    if (saved1.Name != sets[k].Name)
                    {
                        message = "The saved results do not match the load cases and combinations.";
                        return null;
                    }
                    // Spectrum sets are solved again; the others are rebuilt from the stored
                    // vector and iteration count.
                    results.Add(saved1.Rerun
                        ? StructuralAnalysis.Run(model, sets[k])
                        : StructuralAnalysis.Rebuild(model, sets[k], saved1.Values, saved1.Iterations));
                }
            }
            catch (AnalysisException ex)
            {
                // Only AnalysisException becomes a message, and one failing set discards the whole
                // list.
                message = ex.Message;
                return null;
            }

            // envelopes are built from the rebuilt sets of their own type
            AddEnvelope(results, CombinationType.Strength, "Envelope – strength combinations");
            AddEnvelope(results, CombinationType.Service, "Envelope – service combinations");
            AddEnvelope(results, CombinationType.Allowable, "Envelope – ASD combinations");

            // The list holds the sets in AllLoadSets order, followed by up to three envelopes in
            // the order strength, service, ASD.
            return results;
        }

        static void AddEnvelope(List<AnalysisResult> results, CombinationType type, string title)
        {
            var ofSet = new List<AnalysisResult>();
            foreach (var r in results)
                if (r.Loads != null && r.Loads.Combination != null && r.Loads.Combination.Type == type)
                    ofSet.Add(r);
            // One combination has nothing to envelope. For example, two strength combinations give
            // one strength envelope, while a single service combination gives none.
            if (ofSet.Count < 2) return;

            var envelope = Envelope.Build(ofSet, title);
            // A null from Envelope.Build is skipped, so fewer than three envelopes may be added.
            if (envelope != null) results.Add(envelope);
        }

        static string Encode(double[] u)
        {
            // Eight bytes per double are copied raw in the machine's byte order. For example, 6
            // values give 48 bytes and 64 base64 characters, with no rounding.
            var bytes = new byte[u.Length * sizeof(double)];
            Buffer.BlockCopy(u, 0, bytes, 0, bytes.Length);
            return Convert.ToBase64String(bytes);
        }

        static double[] Decode(string s)
        {
            var bytes = Convert.FromBase64String(s ?? "");
            // For example, 20 bytes cannot be whole doubles and throw, which Load reports as
            // damaged; 24 bytes give 3 values.
            if (bytes.Length % sizeof(double) != 0) throw new FormatException();
            var u = new double[bytes.Length / sizeof(double)];
            Buffer.BlockCopy(bytes, 0, u, 0, bytes.Length);
            return u;
        }

        /// <summary>
        /// One saved set: Name is matched to the load set, Iterations goes to
        /// StructuralAnalysis.Rebuild, and Rerun marks a set to be solved again.
        /// </summary>
        public sealed class SetData
        {
            public string Name { get; set; }
            public int Iterations { get; set; }
            public bool Rerun { get; set; }

            // the displacement vector, base64-encoded raw doubles: exact (no rounding)
            public string U { get; set; }
            /// <summary>
            /// Holds the decoded vector in memory only; Save encodes it into U and Load fills it
            /// from U.
            /// </summary>
            [JsonIgnore] public double[] Values { get; set; }
        }

        public sealed class FileData
        {
            public string ModelHash { get; set; }
            public bool PDelta { get; set; }
            public string Selected { get; set; }
            /// <summary>
            /// Load accepts only 1, and the default means new files are always written as 1.
            /// </summary>
            public int Version { get; set; } = 1;
            public List<SetData> Sets { get; set; } = new List<SetData>();
        }
    }
}
