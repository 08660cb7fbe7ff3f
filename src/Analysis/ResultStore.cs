/*
 * Keeps analysis result sets in one binary file and reads each set back only when it is asked for,
 * so memory holds just a few recent sets. Add turns a set's field data into a body appended at
 * _end, and puts its scalars and warnings into an Entry; a set that cannot be written stays in
 * memory inside its Entry. Finish or SaveAs writes a JSON index of the entries after the bodies.
 * Open reads that index, checks it against the model's hash, P-Δ setting and load cases, and
 * leaves the bodies unread. The indexer then reads a body on demand through Read, behind a small
 * least-recently-used cache. Writing and reading both use the node, member and area numbering that
 * BuildMaps builds from the current model's order.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Analysis;

/// <summary>
/// The analysis results, kept out of the main memory. The full field data - every element's nodal
/// displacements and end forces, the shell element results, the reactions, the element and joint
/// envelopes - is written to a file, which holds any number of sets. Only the requested set is
/// brought back, and only the most recently used ones are kept in a small cache.
///
/// The file is its own save format (*.sc3r): a fixed header, the result sets back to back, and an
/// index at the end - so sets are appended without rewriting the earlier ones.
///
/// Sets are written to a temporary file as they come, or to a part file beside the model that
/// Finish gives its final name.
///
/// Layout: "FC3R", the format version, the bodies, then a JSON index; the last 16 bytes
/// are the index's offset, its length, and the marker again. Opening reads the index and
/// leaves the bodies alone; each set is brought back in full, when it is wanted. Damaged
/// or incomplete files are refused, and so are results of another format version (Open).
/// </summary>
public sealed class ResultStore : IReadOnlyList<AnalysisResult>, IDisposable
{
    /// <summary>
    /// The four marker bytes open every file and close its trailer; IsStoreFile uses them to tell
    /// this format from the one ResultsFile reads.
    /// </summary>
    private static readonly byte[] Magic = { (byte)'F', (byte)'C', (byte)'3', (byte)'R' };
    /// <summary>
    /// Written as a four-byte integer right after the marker; Open refuses any file whose header
    /// holds another value.
    /// </summary>
    public const int FormatVersion = 2;
    private const int HeaderLength = 8;    // magic + version
    /// <summary>
    /// Example: bodies ending at byte 1000 with a 200-byte index give a file of exactly 1000 + 200
    /// + 16 = 1216 bytes, which is the length Open requires.
    /// </summary>
    private const int TrailerLength = 16;  // index offset, index length, magic

    /// <summary>One analysis: its scalars, its warnings, and where in the file its body is.</summary>
    public sealed class Entry
    {
        public string Title { get; set; } = "";
        public string TitleSuffix { get; set; } = "";
        /// <summary>
        /// Minus one marks a set held only in memory; OnDisk depends on it, and a write that fails
        /// leaves it at minus one.
        /// </summary>
        public long Offset { get; set; } = -1;
        /// <summary>
        /// The byte length of the body at Offset; Read takes exactly this many bytes from there.
        /// </summary>
        public long Length { get; set; }
        /// <summary>
        /// Set for results that carry a spectrum: these are never written as a body, but they stay
        /// in the index and Bind recomputes them on opening.
        /// </summary>
        public bool Rerun { get; set; }
        public bool IsEnvelope { get; set; }
        public bool IsModeShape { get; set; }
        /// <summary>
        /// The position of the load case or combination in the model's lists, or minus one for
        /// none; Bind checks that the item at this position still has the saved title.
        /// </summary>
        public int CaseIndex { get; set; } = -1;
        public int CombinationIndex { get; set; } = -1;
        public AnalysisMethod Method { get; set; }
        public int Iterations { get; set; }
        public int FreeDofs { get; set; }
        public int Bandwidth { get; set; }
        public bool PDelta { get; set; }
        public string Label { get; set; } = "";
        /// <summary>
        /// The applied total as X, Y, Z in a plain array, so the JSON index does not have to
        /// serialize the point type.
        /// </summary>
        public double[] AppliedTotal { get; set; } = new double[3];
        public List<string> Warnings { get; set; } = new();
        public List<string> MethodNotes { get; set; } = new();
        /// <summary>
        /// The offset of the shared shell geometry block, or minus one when the set has no shells;
        /// several bodies can point at one block.
        /// </summary>
        public long ShellGeometry { get; set; } = -1;

        /// <summary>
        /// Holds the set itself for in-memory and recomputed entries; JsonIgnore keeps it out of
        /// the index.
        /// </summary>
        [JsonIgnore] internal AnalysisResult? Memory;
        [JsonIgnore] public bool OnDisk => Offset >= 0;
        /// <summary>
        /// Not saved; Bind sets it again from the model using CaseIndex or CombinationIndex.
        /// </summary>
        [JsonIgnore] public LoadSet? Loads { get; internal set; }
    }

    /// <summary>
    /// The root of the JSON index at the end of the file; Open refuses the file unless ModelHash
    /// and PDelta match the current model.
    /// </summary>
    private sealed class IndexData
    {
        public int Version { get; set; } = FormatVersion;
        public string? ModelHash { get; set; }
        public bool PDelta { get; set; }
        /// <summary>
        /// Whatever was passed to Finish or SaveAs as the selection, handed back through Open's
        /// selected output.
        /// </summary>
        public string? Selected { get; set; }
        public List<Entry> Sets { get; set; } = new();
        public string? Extra { get; set; }
    }

    /// <summary>
    /// One entry per set, in Add order; positions in this list are the indexes used by the indexer,
    /// the cache and Pinned.
    /// </summary>
    private readonly List<Entry> _entries = new();
    /// <summary>
    /// The offset of the last shell geometry block written; WriteSet reuses that block for the next
    /// set whose mesh matches _shellKey.
    /// </summary>
    long _shellAt = -1;
    /// <summary>
    /// Cached indexes, most recently used first; Trim walks this list to drop the oldest.
    /// </summary>
    private readonly LinkedList<int> _recent = new();
    /// <summary>
    /// Sets read back from the file, keyed by index; entries held in memory never go into it.
    /// </summary>
    private readonly Dictionary<int, AnalysisResult> _cache = new();

    /// <summary>How many sets are kept in memory at any one time.</summary>
    public int CacheSize { get; set; } = 2;
    /// <summary>A set kept in the cache regardless of its size.</summary>
    public int Pinned { get; set; } = -1;

    /// <summary>
    /// Without a final path, sets go to a temporary file that Dispose deletes, and Finish does
    /// nothing.
    /// </summary>
    public ResultStore(DrawingModel model) => _model = model;

    /// <summary>The store over a results file in the same folder as the model.</summary>
    public ResultStore(DrawingModel model, string resultsPath)
    {
        _model = model;
        // Setting a final path makes EnsureFile start a part file beside the model instead of a
        // file in the temporary folder.
        _finalPath = resultsPath;
    }

    /// <summary>
    /// Not readonly because Rebind swaps it; the maps below number this model's nodes, members and
    /// areas.
    /// </summary>
    private DrawingModel _model;
    private FileStream? _fs;
    /// <summary>
    /// True while the open file is a temporary or part file; Add writes to the file only then, and
    /// Dispose deletes it.
    /// </summary>
    private bool _temporary;
    /// <summary>
    /// Set when Open could only get read access; SaveAs then refuses to write over this file.
    /// </summary>
    private bool _readOnly;
    private long _end;     // where the bodies end and the index belongs
    /// <summary>
    /// The numbering that bodies store in place of object references, built by BuildMaps; null
    /// means not yet built, and Rebind sets it back to null.
    /// </summary>
    private Dictionary<Node, int>? _nodeNo;
    private Dictionary<Member, int>? _memberNo;
    private Dictionary<AreaElement, int>? _areaNo;
    private List<Member>? _members;
    private List<AreaElement>? _areas;
    /// <summary>
    /// The area and node numbers of each shell in the last geometry block written, compared by
    /// SameMesh.
    /// </summary>
    private List<int[]>? _shellKey;

    /// <summary>Where the file is: the folder of the model once saved with it, else a temporary file.</summary>
    public string FilePath { get; private set; } = "";
    /// <summary>
    /// Null keeps the file in the temporary folder; EnsureFile also clears it when the part file
    /// cannot be created.
    /// </summary>
    private string? _finalPath;

    /// <summary>Free data saved with the index.</summary>
    public string? Extra { get; set; }

    /// <summary>How many times a set was read back from the file.</summary>
    public int Reads { get; private set; }

    /// <summary>True for a results file kept in the model's folder - it takes its final name on Finish.</summary>
    public bool InModelFolder => _finalPath != null;

    /// <summary>
    /// Thrown by the numbering lookups when a set refers to an object the model maps lack; Add
    /// catches it and keeps the set in memory.
    /// </summary>
    private sealed class UnknownObjectException : Exception { }

    /// <summary>Writes the index to the part file beside the model and gives the file its final name.</summary>
    public void Finish(string modelJson, string? selected)
    {
        // Does nothing unless a write has opened a part file; if no set was ever written there is
        // no file to finish.
        if (_finalPath == null || _fs == null || !_temporary) return;
        // This is the same hash Open compares, so the file opens only against the same model text.
        var index = IndexBytes(ResultsFile.Hash(modelJson), selected);
        // The index goes at _end, right after the last body, and WriteIndex cuts the file to
        // length there.
        WriteIndex(_fs, index, _end);
        _fs.Flush();
        _fs.Dispose();
        // The stream is closed first; the move then overwrites any earlier results file at the
        // final path.
        File.Move(FilePath, _finalPath, true);
        FilePath = _finalPath;
        // No longer temporary: Dispose keeps the file, and Add keeps later sets in memory instead
        // of appending to the finished file.
        _temporary = false;
        // Reopened so bodies can still be read back and SaveAs can rewrite the index in place.
        _fs = new FileStream(FilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read, 1 << 16);
    }

    public DrawingModel Model => _model;

    public int Count => _entries.Count;

    public Entry Info(int i) => _entries[i];

    /// <summary>The set's title: its loads' name, else the saved title, and its suffix.</summary>
    public string Title(int i)
    {
        var e = _entries[i];
        // After Bind, Loads comes from the model; when there are no loads, the saved title is used
        // instead.
        return (e.Loads?.Name ?? e.Title) + e.TitleSuffix;
    }

    public bool IsModeShape(int i) => _entries[i].IsModeShape;

    /// <summary>
    /// Mode shapes are recognised by title prefix; Add keeps them in memory only, so they never
    /// reach the index.
    /// </summary>
    public static bool IsModeShapeTitle(string? title)
        => title != null && (title.StartsWith("Mode ") || title.StartsWith("Buckling mode"));

    public int IndexOf(string title)
    {
        // Returns the first set whose full title, suffix included, matches exactly; -1 when none
        // does.
        for (int i = 0; i < _entries.Count; i++)
            if (Title(i) == title) return i;
        return -1;
    }

    public bool Exists(Predicate<int> match)
    {
        for (int i = 0; i < _entries.Count; i++)
            if (match(i)) return true;
        return false;
    }

    /// <summary>A set: from memory, from the cache, or read back from the file.</summary>
    public AnalysisResult this[int i]
    {
        get
        {
            var e = _entries[i];
            // In-memory sets bypass the cache and are never counted in it.
            if (!e.OnDisk) return e.Memory!;
            if (_cache.TryGetValue(i, out var r))
            {
                // A cache hit moves to the front, so Trim drops it last.
                _recent.Remove(i);
                _recent.AddFirst(i);
                return r;
            }
            // A miss reads the whole body from the file and adds one to Reads; the new set goes to
            // the front before Trim runs.
            r = Read(i);
            _cache[i] = r;
            _recent.AddFirst(i);
            Trim();
            return r;
        }
    }

    /// <summary>Drops the least recently used sets beyond the cache size; the pinned one stays.</summary>
    private void Trim()
    {
        // At least one set is always kept, even when CacheSize is zero or negative, so the set
        // just read survives.
        int keep = Math.Max(1, CacheSize);
        int count = 0;
        for (var node = _recent.First; node != null;)
        {
            // The next node is taken first because removing the current node unlinks it.
            var next = node.Next;
            // The pinned set is skipped: neither counted nor dropped. Example: with CacheSize 2,
            // recent order 7, 5, 3, 1 and Pinned 5, sets 7 and 3 count as one and two, and set 1
            // counts as three and is dropped.
            if (node.Value != Pinned)
            {
                count++;
                if (count > keep)
                {
                    _cache.Remove(node.Value);
                    _recent.Remove(node);
                }
            }
            node = next;
        }
    }

    public int CachedCount => _cache.Count;

    public void ClearCache()
    {
        // Both collections are cleared together so the order list names only cached sets.
        _cache.Clear();
        _recent.Clear();
    }

    public IEnumerator<AnalysisResult> GetEnumerator()
    {
        // Each step goes through the indexer, so enumerating reads every disk set in turn and
        // leaves only the last few cached.
        for (int i = 0; i < _entries.Count; i++) yield return this[i];
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>The sets the predicate keeps, read on demand like the store's own.</summary>
    public IReadOnlyList<AnalysisResult> Subset(Predicate<int> keep)
    {
        // The indexes are fixed here; the view does not see sets added or removed later.
        var idx = new List<int>();
        for (int i = 0; i < _entries.Count; i++)
            if (keep(i)) idx.Add(i);
        return new View(this, idx);
    }

    /// <summary>Adds a set: to the file where it can go there, else kept in memory.</summary>
    public void Add(AnalysisResult r)
    {
        var e = EntryOf(r);
        // Only plain results go to disk: mode shapes, recomputed spectrum results, spectrum-only
        // results and sets holding a system matrix stay in memory, as does every set once the file
        // is a finished or opened one.
        bool toDisk = !e.IsModeShape && !e.Rerun && !r.SpectrumOnly && r.KSystem == null && (_fs == null || _temporary);
        if (toDisk)
        {
            // WriteSet numbers every object before it touches the file, so an unknown object stops
            // it while the file and _end are still unchanged.
            try
            {
                WriteSet(r, e);
            }
            catch (UnknownObjectException)
            {
                // Kept at minus one so the set falls back to memory just below.
                e.Offset = -1;
            }
        }
        if (!e.OnDisk) e.Memory = r;
        _entries.Add(e);
    }

    /// <summary>
    /// Never writes to the file, whatever the set holds.
    /// </summary>
    public void AddInMemory(AnalysisResult r)
    {
        var e = EntryOf(r);
        e.Memory = r;
        _entries.Add(e);
    }

    /// <summary>Removes the mode shapes kept in memory.</summary>
    public void RemoveModeShapes()
    {
        // Runs backwards so that removing an entry does not shift the indexes still to be visited.
        for (int i = _entries.Count - 1; i >= 0; i--)
            if (_entries[i].IsModeShape && !_entries[i].OnDisk)
            {
                _entries.RemoveAt(i);
                ClearCache();
                if (Pinned > i) Pinned--;
                else if (Pinned == i) Pinned = -1;
            }
        // A pin that now points past the end of the shortened list is cleared.
        if (Pinned >= _entries.Count) Pinned = -1;
    }

    /// <summary>
    /// Copies the set's scalars so the index can describe the set without its body.
    /// </summary>
    private Entry EntryOf(AnalysisResult r)
    {
        var e = new Entry
        {
            Title = r.Loads?.Name ?? "",
            TitleSuffix = r.TitleSuffix ?? "",
            IsEnvelope = r.Envelope != null,
            IsModeShape = IsModeShapeTitle(r.Title),
            Rerun = r.Spectrum.Count > 0,
            Method = r.Method,
            Iterations = r.Iterations,
            FreeDofs = r.FreeDofs,
            Bandwidth = r.Bandwidth,
            PDelta = r.Options != null && r.Options.PDelta,
            Label = r.Options?.Label ?? "",
            AppliedTotal = new[] { r.AppliedTotal.X, r.AppliedTotal.Y, r.AppliedTotal.Z },
            Warnings = new List<string>(r.Warnings),
            MethodNotes = new List<string>(r.MethodNotes),
            Loads = r.Loads,
        };
        if (r.Loads != null)
        {
            // The position is stored instead of the object, so Bind can find it again in the
            // model.
            if (r.Loads.Combination != null) e.CombinationIndex = _model.Combinations.IndexOf(r.Loads.Combination);
            else if (r.Loads.Case != null) e.CaseIndex = _model.LoadCases.IndexOf(r.Loads.Case);
            else if (e.Rerun)
            {
                // For a rerun set whose loads are neither a case nor a combination, the position
                // is looked up by title, first among combinations and then among cases; if both
                // miss, both stay at minus one and Bind later refuses the set.
                e.CombinationIndex = _model.Combinations.FindIndex(c => c.Name == e.Title);
                if (e.CombinationIndex < 0) e.CaseIndex = _model.LoadCases.FindIndex(c => c.Name == e.Title);
            }
        }
        return e;
    }

    /// <summary>Whether the file is the program's results format (the first four bytes), not a model file.</summary>
    public static bool IsStoreFile(string path)
    {
        // Opened for reading with full sharing, so a file that is already open elsewhere, even by
        // this store, can still be tested.
        using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        var head = new byte[4];
        // A file shorter than four bytes is never taken as this format.
        return fs.Read(head, 0, 4) == 4 && head[0] == Magic[0] && head[1] == Magic[1]
            && head[2] == Magic[2] && head[3] == Magic[3];
    }

    /// <summary>Opens a results file - this format, or an earlier one read by ResultsFile.</summary>
    public static ResultStore? Open(string path, DrawingModel model, string modelJson, out string? selected, out string? message)
    {
        selected = null;
        message = null;
        // Any other file goes through ResultsFile; its sets are copied into a new store that
        // writes them to a temporary file.
        if (!IsStoreFile(path))
        {
            var legacy = ResultsFile.Load(path, modelJson, model, out selected, out message);
            if (legacy == null) return null;
            var s = new ResultStore(model);
            foreach (var r in legacy) s.Add(r);
            return s;
        }
        var store = new ResultStore(model);
        try
        {
            try
            {
                // Read-write access is tried first so that SaveAs can later rewrite the index in
                // place.
                store._fs = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read, 1 << 16);
            }
            catch (UnauthorizedAccessException)
            {
                // Without write permission the file is opened read-only, and SaveAs to this same
                // path is refused.
                store._fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 1 << 16);
                store._readOnly = true;
            }
            catch (IOException)
            {
                // On other IO errors the file is also opened read-only, this time allowing others
                // to write.
                store._fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1 << 16);
                store._readOnly = true;
            }
            store.FilePath = path;
            var fs = store._fs;
            // A valid file holds at least the 8-byte header and the 16-byte trailer.
            if (fs.Length < HeaderLength + TrailerLength)
            {
                message = "The saved results are incomplete.";
                store.Dispose();
                return null;
            }
            var header = new byte[HeaderLength];
            fs.Seek(0, SeekOrigin.Begin);
            fs.Read(header, 0, HeaderLength);
            // Only the version is checked here, because IsStoreFile has already matched the
            // marker.
            if (BitConverter.ToInt32(header, 4) != FormatVersion)
            {
                message = "The saved results are of another program version.";
                store.Dispose();
                return null;
            }
            var trailer = new byte[TrailerLength];
            fs.Seek(fs.Length - TrailerLength, SeekOrigin.Begin);
            fs.Read(trailer, 0, TrailerLength);
            // The trailer holds an 8-byte index offset, a 4-byte index length and then the marker.
            long indexAt = BitConverter.ToInt64(trailer, 0);
            int indexLength = BitConverter.ToInt32(trailer, 8);
            bool marked = trailer[12] == Magic[0] && trailer[15] == Magic[3];
            // The index must start after the header and end exactly where the trailer begins, so a
            // file cut short while saving fails here.
            if (!marked || indexAt < HeaderLength || indexAt + indexLength + TrailerLength != fs.Length)
            {
                message = "The saved results are incomplete (the program may have stopped while saving them).";
                store.Dispose();
                return null;
            }
            // ReadBlock bounds the length by the file size; a malformed index throws a
            // JsonException, which is caught below.
            var index = JsonSerializer.Deserialize<IndexData>(store.ReadBlock(indexAt, indexLength));
            if (index == null || index.Sets == null)
            {
                message = "The saved results are damaged.";
                store.Dispose();
                return null;
            }
            // The hash of the current model text must equal the saved one; any change to the model
            // refuses the results, since bodies refer to nodes, members and areas by their order
            // in the model.
            if (index.ModelHash != ResultsFile.Hash(modelJson))
            {
                message = "The saved results belong to another version of the model (it was changed after they were saved).";
                store.Dispose();
                return null;
            }
            if (index.PDelta != model.PDelta)
            {
                message = "The saved results are of another analysis (P-Δ on / off).";
                store.Dispose();
                return null;
            }
            // The bodies end where the index starts; SaveAs copies up to this point, and an
            // in-place save writes the index from here.
            store._end = indexAt;
            store._entries.AddRange(index.Sets);
            // Bind recomputes rerun sets, so opening can run analyses and fail with their message.
            if (!store.Bind(out message))
            {
                store.Dispose();
                return null;
            }
            selected = index.Selected;
            store.Extra = index.Extra;
            return store;
        }
        catch (Exception ex) when (ex is IOException or JsonException or InvalidDataException)
        {
            message = "The saved results could not be read: " + ex.Message;
            store.Dispose();
            return null;
        }
    }

    /// <summary>Binds the sets to another model: the mode shapes and the sets held only in memory are dropped, the loads looked up again; the bodies are untouched.</summary>
    public bool Rebind(DrawingModel model, out string message)
    {
        // The bodies keep their stored numbers, so they read back correctly only while the new
        // model keeps the same node, member and area order.
        _model = model;
        // Resetting _nodeNo makes BuildMaps renumber from the new model; resetting _shellKey and
        // _shellAt makes the next shell set write its own geometry block.
        _nodeNo = null; _shellKey = null; _shellAt = -1;
        ClearCache();
        Pinned = -1;
        RemoveModeShapes();
        // In-memory sets were built on the old model and are dropped; rerun sets stay, and Bind
        // recomputes them.
        for (int i = _entries.Count - 1; i >= 0; i--)
            if (!_entries[i].OnDisk && !_entries[i].Rerun)
                _entries.RemoveAt(i);
        return Bind(out message);
    }

    /// <summary>
    /// Restores each entry's Loads from the model by its stored position, and refuses the whole
    /// store when a position is past the end or names another title.
    /// </summary>
    private bool Bind(out string? message)
    {
        message = null;
        try
        {
            foreach (var e in _entries)
            {
                if (e.CombinationIndex >= 0)
                {
                    if (e.CombinationIndex >= _model.Combinations.Count
                        || _model.Combinations[e.CombinationIndex].Name != e.Title)
                    {
                        message = "The saved results do not match the load cases and combinations.";
                        return false;
                    }
                    e.Loads = LoadSet.ForCombination(_model.Combinations[e.CombinationIndex]);
                }
                else if (e.CaseIndex >= 0)
                {
                    if (e.CaseIndex >= _model.LoadCases.Count || _model.LoadCases[e.CaseIndex].Name != e.Title)
                    {
                        message = "The saved results do not match the load cases and combinations.";
                        return false;
                    }
                    e.Loads = LoadSet.ForCase(_model.LoadCases[e.CaseIndex]);
                }
                else e.Loads = null;
                // A rerun set must have found its loads; it is then analysed again and held in
                // Memory, and that analysis may throw AnalysisException.
                if (e.Rerun)
                {
                    if (e.Loads == null)
                    {
                        message = "The saved results do not match the load cases and combinations.";
                        return false;
                    }
                    e.Memory = StructuralAnalysis.Run(_model, e.Loads);
                }
            }
        }
        catch (AnalysisException ex)
        {
            message = ex.Message;
            return false;
        }
        return true;
    }

    /// <summary>The temporary files' folder.</summary>
    private static string TempFolder => Path.Combine(Path.GetTempPath(), "FrameCraft3D");

    /// <summary>Clears the program's own temporary results files left by earlier runs (the folder holds only these).</summary>
    public static void CleanTemporaryFiles()
    {
        try
        {
            // Only files with this format's extension that have not been written for more than 12
            // hours are deleted, so recently written files are left alone.
            if (!Directory.Exists(TempFolder)) return;
            foreach (var f in Directory.GetFiles(TempFolder, "*.sc3r"))
            {
                // A file that cannot be deleted is skipped; any other failure ends the cleanup
                // silently.
                try { if (File.GetLastWriteTimeUtc(f) < DateTime.UtcNow.AddHours(-12)) File.Delete(f); }
                catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Opens the file on the first write: a part file beside the model when possible, otherwise a
    /// new temporary file; either way it starts with the 8-byte header.
    /// </summary>
    private void EnsureFile()
    {
        if (_fs != null) return;
        if (_finalPath != null)
        {
            try
            {
                // The part suffix leaves any earlier results file at the final path untouched
                // until Finish moves this one over it.
                FilePath = _finalPath + ".part";
                _fs = new FileStream(FilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read, 1 << 16);
                _temporary = true;                     // a part file beside the model: the final name on Finish
                _fs.Write(Magic, 0, 4);
                _fs.Write(BitConverter.GetBytes(FormatVersion), 0, 4);
                _end = HeaderLength;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Clearing the final path also makes Finish a no-op and marks the store as no
                // longer in the model folder.
                _finalPath = null;                     // read-only folder etc.: a temporary file instead
                _fs?.Dispose();
                _fs = null;
            }
            if (_fs != null) return;
        }
        Directory.CreateDirectory(TempFolder);
        // The process id plus a GUID keeps names apart between runs, and CreateNew fails rather
        // than overwrite an existing file.
        FilePath = Path.Combine(TempFolder, $"results-{Environment.ProcessId}-{Guid.NewGuid():N}.sc3r");
        _fs = new FileStream(FilePath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read, 1 << 16);
        _temporary = true;
        _fs.Write(Magic, 0, 4);
        _fs.Write(BitConverter.GetBytes(FormatVersion), 0, 4);
        _end = HeaderLength;
    }

    /// <summary>
    /// Numbers nodes, members and areas by their position in the model's lists; built once and
    /// reused until Rebind resets it.
    /// </summary>
    private void BuildMaps()
    {
        if (_nodeNo != null) return;
        _nodeNo = new Dictionary<Node, int>();
        for (int i = 0; i < _model.Nodes.Count; i++) _nodeNo[_model.Nodes[i]] = i;
        _members = _model.Members();
        _memberNo = new Dictionary<Member, int>();
        for (int i = 0; i < _members.Count; i++) _memberNo[_members[i]] = i;
        _areas = _model.Areas();
        _areaNo = new Dictionary<AreaElement, int>();
        for (int i = 0; i < _areas.Count; i++) _areaNo[_areas[i]] = i;
    }

    private int NodeNo(Node n)
    {
        // A null or unmapped node throws, and Add turns that into an in-memory set.
        if (n == null || !_nodeNo!.TryGetValue(n, out int i)) throw new UnknownObjectException();
        return i;
    }
    private int MemberNo(Member? m)
    {
        // An element without a source member is stored as -1, and Read turns that back into null.
        if (m == null) return -1;
        if (!_memberNo!.TryGetValue(m, out int i)) throw new UnknownObjectException();
        return i;
    }
    private int AreaNo(AreaElement a)
    {
        if (a == null || !_areaNo!.TryGetValue(a, out int i)) throw new UnknownObjectException();
        return i;
    }

    /// <summary>
    /// Builds the whole body in memory first, then appends the optional geometry block and the body
    /// at _end; the entry records the body's offset and length.
    /// </summary>
    private void WriteSet(AnalysisResult r, Entry e)
    {
        EnsureFile();
        BuildMaps();
        var s = new MemoryStream();
        using var w = new BinaryWriter(s, System.Text.Encoding.UTF8, true);
        byte[]? geom = null;
        long geomAt = -1;
        if (r.Shells.Count > 0)
        {
            // Reuses the last geometry block when the mesh matches, so sets on one mesh share a
            // single copy.
            if (_shellAt >= 0 && SameMesh(r.Shells)) geomAt = _shellAt;
            else geom = ShellGeometry(r.Shells);
        }
        WriteBody(w, r);
        w.Flush();
        // Appending at _end writes over any index that was saved in place earlier.
        _fs!.Seek(_end, SeekOrigin.Begin);
        if (geom != null)
        {
            // The geometry block sits right before the body of the first set that uses it.
            geomAt = _end;
            _fs.Write(geom, 0, geom.Length);
            _end += geom.Length;
            _shellAt = geomAt;
            _shellKey = new List<int[]>();
            foreach (var sh in r.Shells) _shellKey.Add(KeyOf(sh));
        }
        e.Offset = _end;
        e.Length = s.Length;
        e.ShellGeometry = geomAt;
        s.Position = 0;
        s.CopyTo(_fs);
        _end += s.Length;
        _fs.Flush();
    }

    /// <summary>A shell's geometry key: its area, its four nodes - the mesh the written geometry block serves.</summary>
    private int[] KeyOf(ShellElement s) => new[] { AreaNo(s.Area), s.Nodes[0], s.Nodes[1], s.Nodes[2], s.Nodes[3] };

    /// <summary>Whether the shell elements keep the mesh the written geometry block serves.</summary>
    private bool SameMesh(List<ShellElement> shells)
    {
        // With no block written yet, or a different shell count, a new block is needed.
        if (_shellKey == null || _shellKey.Count != shells.Count) return false;
        for (int i = 0; i < shells.Count; i++)
        {
            var a = _shellKey[i]; var b = KeyOf(shells[i]);
            // Each key holds five values: the area number and the four node numbers.
            for (int k = 0; k < 5; k++) if (a[k] != b[k]) return false;
        }
        return true;
    }

    /// <summary>The shells' geometry, written once per mesh, by their area and nodes (ShellElement.Describe).</summary>
    private byte[] ShellGeometry(List<ShellElement> shells)
    {
        // This record layout must match ReadShellGeometry, which reads the count times a fixed
        // record size in one block.
        var s = new MemoryStream();
        using (var w = new BinaryWriter(s, System.Text.Encoding.UTF8, true))
        {
            w.Write(shells.Count);
            foreach (var sh in shells)
            {
                sh.Describe(out var wx, out var wy, out double mx, out double my, out double xy,
                    out bool zeroY, out bool nyield);
                w.Write(AreaNo(sh.Area));
                for (int i = 0; i < 4; i++) w.Write(sh.Nodes[i]);
                WriteFrame(w, sh.Axes);
                WriteP(w, sh.Centre);
                w.Write(sh.ElementArea);
                for (int i = 0; i < 4; i++) { w.Write(wx[i]); w.Write(wy[i]); }
                w.Write(mx); w.Write(my); w.Write(xy);
                // Bit 1 holds zeroY and bit 2 holds nyield.
                w.Write((byte)((zeroY ? 1 : 0) | (nyield ? 2 : 0)));
            }
        }
        return s.ToArray();
    }

    /// <summary>
    /// The field order here is the file format: Read takes the same fields in the same order, and
    /// Open checks the format only by FormatVersion.
    /// </summary>
    private void WriteBody(BinaryWriter w, AnalysisResult r)
    {
        w.Write(r.NodePositions.Count);
        foreach (var p in r.NodePositions) WriteP(w, p);
        WriteArray(w, r.U);
        w.Write(r.NodeIndex.Count);
        // Each node is stored by its BuildMaps number, followed by the value as given.
        foreach (var kv in r.NodeIndex) { w.Write(NodeNo(kv.Key)); w.Write(kv.Value); }

        // Numbers the written elements in order so that envelope entries can refer to them.
        var eIndex = new Dictionary<AnalysisElement, int>();
        w.Write(r.Elements.Count);
        foreach (var e in r.Elements)
        {
            eIndex[e] = eIndex.Count;
            w.Write(MemberNo(e.Source));
            w.Write(e.T0); w.Write(e.T1);
            w.Write(e.Ni); w.Write(e.Nj); w.Write(e.Ri); w.Write(e.Rj);
            WriteP(w, e.A); WriteP(w, e.B);
            w.Write(e.L);
            WriteFrame(w, e.Axes);
            w.Write(e.E); w.Write(e.G); w.Write(e.Area); w.Write(e.Iz); w.Write(e.Iy); w.Write(e.J);
            WriteP(w, e.Qi); WriteP(w, e.Qj);
            int released = 0;
            bool hasSprings = false;
            for (int k = 0; k < 6; k++)
            {
                // Twelve release flags are packed into one int: the first end uses bits 0 to 5 and
                // the second end bits 6 to 11. For example, releasing k = 5 at both ends gives 32
                // + 2048 = 2080.
                if (e.ReleaseI[k]) released |= 1 << k;
                if (e.ReleaseJ[k]) released |= 1 << (k + 6);
                // Springs are written only when at least one is nonzero, which saves 96 bytes for
                // each element without them.
                if (e.SpringI[k] != 0 || e.SpringJ[k] != 0) hasSprings = true;
            }
            w.Write(released);
            w.Write(hasSprings);
            if (hasSprings)
                for (int k = 0; k < 6; k++) { w.Write(e.SpringI[k]); w.Write(e.SpringJ[k]); }
            w.Write(e.ThermalStrain); w.Write(e.ThermalCurvatureY); w.Write(e.ThermalCurvatureZ);
            // Bit 1 marks a truss, bit 2 a rigid zone and bit 4 geometric consistency.
            w.Write((byte)((e.IsTruss ? 1 : 0) | (e.IsRigidZone ? 2 : 0) | (e.GeometricConsistent ? 4 : 0)));
            w.Write(e.GeometricN);
            for (int i = 0; i < 12; i++) w.Write(e.ULocal[i]);
            for (int i = 0; i < 12; i++) w.Write(e.FLocal[i]);
        }

        w.Write(r.Shells.Count);
        foreach (var s in r.Shells)
        {
            // Only the results go into the body; the shells' geometry lives in the shared block.
            for (int i = 0; i < 10; i++) w.Write(s.Forces[i]);
            w.Write(s.MemNxx); w.Write(s.MemNyy); w.Write(s.MemNxy);
        }

        w.Write(r.Reactions.Count);
        foreach (var kv in r.Reactions)
        {
            w.Write(NodeNo(kv.Key));
            for (int i = 0; i < 6; i++) w.Write(kv.Value.R[i]);
        }

        var env = r.Envelope;
        w.Write(env != null);
        // A boolean tells Read whether envelope data follows.
        if (env == null) return;
        w.Write(env.Sources.Count);
        foreach (var src in env.Sources) w.Write(src ?? "");
        w.Write(env.Elements.Count);
        foreach (var ee in env.Elements)
        {
            // An envelope element that is not among the written ones stops the write, as any
            // unknown object does.
            if (ee.Element == null || !eIndex.TryGetValue(ee.Element, out int ei)) throw new UnknownObjectException();
            w.Write(ei);
            int n = ee.X.Length;
            w.Write(n);
            for (int i = 0; i < n; i++) w.Write(ee.X[i]);
            // Per quantity and per point: the maximum, the minimum, and the source of each.
            for (int j = 0; j < 6; j++)
                for (int i = 0; i < n; i++)
                {
                    w.Write(ee.Max[j, i]); w.Write(ee.Min[j, i]);
                    w.Write(ee.MaxAt[j, i]); w.Write(ee.MinAt[j, i]);
                }
        }
        w.Write(env.Reactions.Count);
        foreach (var kv in env.Reactions)
        {
            w.Write(NodeNo(kv.Key));
            for (int i = 0; i < 6; i++) { w.Write(kv.Value.Max[i]); w.Write(kv.Value.Min[i]); }
        }
        w.Write(env.Displacements.Count);
        foreach (var kv in env.Displacements)
        {
            w.Write(NodeNo(kv.Key));
            for (int i = 0; i < 3; i++) { w.Write(kv.Value.Max[i]); w.Write(kv.Value.Min[i]); }
        }
    }

    private static void WriteP(BinaryWriter w, Point3D p) { w.Write(p.X); w.Write(p.Y); w.Write(p.Z); }
    private static void WriteFrame(BinaryWriter w, Frame3 f) { WriteP(w, f.Ex); WriteP(w, f.Ey); WriteP(w, f.Ez); }
    private static Point3D ReadP(BinaryReader r) { return new Point3D(r.ReadDouble(), r.ReadDouble(), r.ReadDouble()); }
    private static Frame3 ReadFrame(BinaryReader r) { return new Frame3(ReadP(r), ReadP(r), ReadP(r)); }

    /// <summary>
    /// Writes the length, then the raw bytes of the doubles without a further length prefix;
    /// ReadArray reverses this.
    /// </summary>
    private static void WriteArray(BinaryWriter w, double[] a)
    {
        w.Write(a.Length);
        var b = new byte[a.Length * 8];
        Buffer.BlockCopy(a, 0, b, 0, b.Length);
        w.Write(b);
    }
    private static double[] ReadArray(BinaryReader r)
    {
        // At eight bytes per item, the count is bounded by what is left of the body.
        int n = ReadCount(r, 8);
        var b = r.ReadBytes(n * 8);
        if (b.Length != n * 8) throw new EndOfStreamException();
        var a = new double[n];
        Buffer.BlockCopy(b, 0, a, 0, b.Length);
        return a;
    }

    /// <summary>A count of items of the given size each, which must fit in what is left of the body.</summary>
    private static int ReadCount(BinaryReader r, int bytesEach)
    {
        int n = r.ReadInt32();
        // Example: with 100 bytes left and 8 bytes per item, any count above 12 is refused, so a
        // damaged count cannot allocate a huge array.
        if (n < 0 || n > (r.BaseStream.Length - r.BaseStream.Position) / bytesEach)
            throw new InvalidDataException("The results file is damaged.");
        return n;
    }

    /// <summary>An index into a list of the given count.</summary>
    private static int ReadIndex(BinaryReader r, int count)
    {
        int i = r.ReadInt32();
        if (i < 0 || i >= count) throw new InvalidDataException("The results file is damaged.");
        return i;
    }

    /// <summary>
    /// Reads exactly length bytes at offset, after checking that the range lies inside the file.
    /// </summary>
    private byte[] ReadBlock(long offset, long length)
    {
        if (offset < 0 || length < 0 || length > _fs!.Length - offset)
            throw new InvalidDataException("The results file is damaged.");
        var data = new byte[length];
        _fs.Seek(offset, SeekOrigin.Begin);
        int got = 0;
        // FileStream.Read may return fewer bytes than asked for, so the loop continues until all
        // have arrived.
        while (got < length)
        {
            int n = _fs.Read(data, got, (int)(length - got));
            if (n <= 0) throw new EndOfStreamException("The results file is incomplete.");
            got += n;
        }
        return data;
    }

    /// <summary>
    /// Rebuilds a set from its entry's scalars and its body; every read must match WriteBody field
    /// for field.
    /// </summary>
    private AnalysisResult Read(int index)
    {
        var e = _entries[index];
        BuildMaps();
        Reads++;
        var r = new AnalysisResult
        {
            Loads = e.Loads,
            TitleSuffix = e.TitleSuffix,
            Method = e.Method,
            Iterations = e.Iterations,
            FreeDofs = e.FreeDofs,
            Bandwidth = e.Bandwidth,
            Options = new AnalysisOptions { PDelta = e.PDelta, Label = e.Label },
            AppliedTotal = new Point3D(e.AppliedTotal[0], e.AppliedTotal[1], e.AppliedTotal[2]),
        };
        r.Warnings.AddRange(e.Warnings);
        r.MethodNotes.AddRange(e.MethodNotes);
        // Shell elements come from the shared geometry block, and their forces are filled in from
        // the body below.
        List<ShellElement> shells = e.ShellGeometry >= 0 ? ReadShellGeometry(e.ShellGeometry) : new();
        // The whole body is loaded as one block and parsed from memory.
        using (var body = new BinaryReader(new MemoryStream(ReadBlock(e.Offset, e.Length))))
        {
            int np = body.ReadInt32();
            for (int i = 0; i < np; i++) r.NodePositions.Add(ReadP(body));
            r.U = ReadArray(body);
            int nidx = body.ReadInt32();
            for (int i = 0; i < nidx; i++)
            {
                // Stored node numbers are checked against the current model's node count.
                var n = _model.Nodes[ReadIndex(body, _model.Nodes.Count)];
                r.NodeIndex[n] = body.ReadInt32();
            }
            int ne = body.ReadInt32();
            for (int i = 0; i < ne; i++)
            {
                var el = new AnalysisElement();
                int m = body.ReadInt32();
                // Member numbers below zero are read as no source member.
                if (m >= _members!.Count) throw new InvalidDataException("The results file is damaged.");
                el.Source = m >= 0 ? _members[m] : null;
                el.T0 = body.ReadDouble(); el.T1 = body.ReadDouble();
                el.Ni = body.ReadInt32(); el.Nj = body.ReadInt32(); el.Ri = body.ReadInt32(); el.Rj = body.ReadInt32();
                el.A = ReadP(body); el.B = ReadP(body); el.L = body.ReadDouble();
                el.Axes = ReadFrame(body);
                el.E = body.ReadDouble(); el.G = body.ReadDouble(); el.Area = body.ReadDouble();
                el.Iz = body.ReadDouble(); el.Iy = body.ReadDouble(); el.J = body.ReadDouble();
                el.Qi = ReadP(body); el.Qj = ReadP(body);
                int released = body.ReadInt32();
                for (int k = 0; k < 6; k++)
                {
                    el.ReleaseI[k] = (released & (1 << k)) != 0;
                    el.ReleaseJ[k] = (released & (1 << (k + 6))) != 0;
                }
                if (body.ReadBoolean())
                    for (int k = 0; k < 6; k++) { el.SpringI[k] = body.ReadDouble(); el.SpringJ[k] = body.ReadDouble(); }
                el.ThermalStrain = body.ReadDouble(); el.ThermalCurvatureY = body.ReadDouble(); el.ThermalCurvatureZ = body.ReadDouble();
                byte flags = body.ReadByte();
                el.IsTruss = (flags & 1) != 0; el.IsRigidZone = (flags & 2) != 0; el.GeometricConsistent = (flags & 4) != 0;
                el.GeometricN = body.ReadDouble();
                for (int k = 0; k < 12; k++) el.ULocal[k] = body.ReadDouble();
                for (int k = 0; k < 12; k++) el.FLocal[k] = body.ReadDouble();
                // Called only after every field of the element has been read.
                el.ReleaseMatrices();
                r.Elements.Add(el);
            }
            int ns = body.ReadInt32();
            // The body's shell count must match the geometry block it points to.
            if (ns != shells.Count) throw new InvalidDataException("The results file does not match its shell mesh.");
            foreach (var s in shells)
            {
                for (int i = 0; i < 10; i++) s.Forces[i] = body.ReadDouble();
                s.MemNxx = body.ReadDouble(); s.MemNyy = body.ReadDouble(); s.MemNxy = body.ReadDouble();
            }
            // Runs only after all the shell forces have been filled in.
            if (shells.Count > 0) ShellElement.AverageToNodes(shells);
            r.Shells.AddRange(shells);
            int nr = body.ReadInt32();
            for (int i = 0; i < nr; i++)
            {
                var n = _model.Nodes[ReadIndex(body, _model.Nodes.Count)];
                var f = new double[6];
                for (int k = 0; k < 6; k++) f[k] = body.ReadDouble();
                r.Reactions[n] = new Reaction(f);
            }
            if (body.ReadBoolean())
            {
                var env = new EnvelopeData();
                int ns1 = body.ReadInt32();
                for (int i = 0; i < ns1; i++) env.Sources.Add(body.ReadString());
                int ne1 = body.ReadInt32();
                for (int i = 0; i < ne1; i++)
                {
                    var ee = new EnvelopeElement();
                    ee.Element = r.Elements[ReadIndex(body, r.Elements.Count)];
                    // Each point takes 152 bytes: its X double plus, for each of the six
                    // quantities, a maximum and a minimum double and two int sources (8 + 6 × 24).
                    int n = ReadCount(body, 8 + 6 * (8 + 8 + 4 + 4));
                    ee.X = new double[n];
                    for (int j = 0; j < n; j++) ee.X[j] = body.ReadDouble();
                    ee.Max = new double[6, n]; ee.Min = new double[6, n];
                    ee.MaxAt = new int[6, n]; ee.MinAt = new int[6, n];
                    for (int j = 0; j < 6; j++)
                        for (int k = 0; k < n; k++)
                        {
                            ee.Max[j, k] = body.ReadDouble(); ee.Min[j, k] = body.ReadDouble();
                            ee.MaxAt[j, k] = body.ReadInt32(); ee.MinAt[j, k] = body.ReadInt32();
                        }
                    env.Elements.Add(ee);
                }
                int nrs = body.ReadInt32();
                for (int i = 0; i < nrs; i++)
                {
                    var rr = new ReactionRange();
                    var n = _model.Nodes[ReadIndex(body, _model.Nodes.Count)];
                    for (int j = 0; j < 6; j++) { rr.Max[j] = body.ReadDouble(); rr.Min[j] = body.ReadDouble(); }
                    env.Reactions[n] = rr;
                }
                int nd = body.ReadInt32();
                for (int i = 0; i < nd; i++)
                {
                    var d = new DisplacementRange();
                    var n = _model.Nodes[ReadIndex(body, _model.Nodes.Count)];
                    for (int j = 0; j < 3; j++) { d.Max[j] = body.ReadDouble(); d.Min[j] = body.ReadDouble(); }
                    env.Displacements[n] = d;
                }
                r.Envelope = env;
            }
        }
        // A set without loads gets a placeholder named after its saved title.
        if (r.Loads == null) r.Loads = new LoadSet { Name = e.Title };
        return r;
    }

    /// <summary>
    /// Reads the shared geometry block at offset: a 4-byte count followed by that many fixed-size
    /// records.
    /// </summary>
    private List<ShellElement> ReadShellGeometry(long offset)
    {
        var list = new List<ShellElement>();
        _fs!.Seek(offset, SeekOrigin.Begin);
        var head = new byte[4];
        if (_fs.Read(head, 0, 4) != 4) throw new EndOfStreamException("The results file is incomplete.");
        // The block size is computed as a long, and ReadBlock refuses a count that would run past
        // the end of the file.
        int count = BitConverter.ToInt32(head, 0);
        // The geometry block's layout is fixed: the area's number, four nodes, the axes, the centroid,
        // the area, four corners, three moments, the flags - 213 bytes a shell; it is read as one buffer.
        using var s = new BinaryReader(new MemoryStream(ReadBlock(offset + 4, (long)count * (4 + 16 + 72 + 24 + 8 + 64 + 24 + 1))));
        for (int k = 0; k < count; k++)
        {
            // Area numbers are checked against the current model's areas.
            var area = _areas![ReadIndex(s, _areas.Count)];
            int[] nodes = new int[4];
            for (int i = 0; i < 4; i++) nodes[i] = s.ReadInt32();
            var axes = ReadFrame(s);
            var centre = ReadP(s);
            double a = s.ReadDouble();
            double[] wx = new double[4], wy = new double[4];
            for (int i = 0; i < 4; i++) { wx[i] = s.ReadDouble(); wy[i] = s.ReadDouble(); }
            double mx = s.ReadDouble(), my = s.ReadDouble(), mxy = s.ReadDouble();
            byte flags = s.ReadByte();
            list.Add(new ShellElement(area, nodes, axes, centre, a, wx, wy, mx, my, mxy,
                (flags & 1) != 0, (flags & 2) != 0));
        }
        return list;
    }

    /// <summary>Whether any set can be saved - one in the file, or one recomputed on opening.</summary>
    public bool CanSave
    {
        get
        {
            // In-memory sets other than rerun ones cannot be saved.
            foreach (var e in _entries)
                if (e.OnDisk || e.Rerun) return true;
            return false;
        }
    }

    /// <summary>
    /// Only disk and rerun entries go into the index; all others are gone once the file is
    /// reopened.
    /// </summary>
    private byte[] IndexBytes(string? modelHash, string? selected)
    {
        var index = new IndexData { ModelHash = modelHash, PDelta = _model.PDelta, Selected = selected, Extra = Extra };
        foreach (var e in _entries)
            if (e.OnDisk || e.Rerun) index.Sets.Add(e);
        return JsonSerializer.SerializeToUtf8Bytes(index);
    }

    /// <summary>Writes the index and the trailer at the end of the bodies, and cuts the file there.</summary>
    private static void WriteIndex(Stream s, byte[] index, long at)
    {
        s.Seek(at, SeekOrigin.Begin);
        s.Write(index, 0, index.Length);
        s.Write(BitConverter.GetBytes(at), 0, 8);
        s.Write(BitConverter.GetBytes(index.Length), 0, 4);
        s.Write(Magic, 0, 4);
        // Cutting the file here removes any longer, older index or stale bytes left beyond the new
        // trailer.
        s.SetLength(s.Position);
    }

    /// <summary>Saves the results: in place over the store's own file, else through a part file renamed at the end.</summary>
    public void SaveAs(string path, string modelJson, string? selected)
    {
        // The hash is taken from the model text, exactly as in Finish.
        var index = IndexBytes(ResultsFile.Hash(modelJson), selected);
        // Full paths are compared ignoring case; when they are equal, only the index after the
        // bodies is rewritten.
        if (_fs != null && string.Equals(Path.GetFullPath(path), Path.GetFullPath(FilePath), StringComparison.OrdinalIgnoreCase))
        {
            if (_readOnly) throw new IOException("The results file is read-only: " + path);
            WriteIndex(_fs, index, _end);
            _fs.Flush();
            return;
        }
        // A different path is written as a part file first, so the target is replaced only once
        // the new file is complete.
        string part = path + ".part";
        using (var fs = new FileStream(part, FileMode.Create, FileAccess.Write, FileShare.None, 1 << 16))
        {
            if (_fs != null)
            {
                _fs.Seek(0, SeekOrigin.Begin);
                var buffer = new byte[1 << 20];
                // Copies the header and the bodies, everything before _end, in 1 MiB pieces.
                long left = _end;
                while (left > 0)
                {
                    int n = _fs.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                    if (n <= 0) throw new EndOfStreamException();
                    fs.Write(buffer, 0, n);
                    left -= n;
                }
                WriteIndex(fs, index, _end);
            }
            else
            {
                // With no file every set is in memory, so the saved file holds just the header and
                // an index of the rerun sets.
                fs.Write(Magic, 0, 4);
                fs.Write(BitConverter.GetBytes(FormatVersion), 0, 4);
                WriteIndex(fs, index, HeaderLength);
            }
        }
        // The old target is deleted before the part file takes its name.
        if (File.Exists(path)) File.Delete(path);
        File.Move(part, path);
    }

    /// <summary>Closes the file; a temporary one is deleted.</summary>
    public void Dispose()
    {
        // Cached sets are dropped even when no file was ever opened.
        ClearCache();
        if (_fs == null) return;
        _fs.Dispose();
        _fs = null;
        if (_temporary)
        {
            // A failed deletion is ignored; a leftover in the temporary folder is removed by
            // CleanTemporaryFiles once it is old enough.
            try { File.Delete(FilePath); }
            catch (Exception) { }
        }
    }

    /// <summary>A selection of the store's sets, read through the store.</summary>
    private sealed class View : IReadOnlyList<AnalysisResult>
    {
        private readonly ResultStore _s;
        private readonly List<int> _idx;

        public View(ResultStore s, List<int> idx)
        {
            _s = s;
            _idx = idx;
        }

        public int Count => _idx.Count;

        /// <summary>
        /// Maps the view's position to the store's index and reads through the store, sharing its
        /// cache.
        /// </summary>
        public AnalysisResult this[int i] => _s[_idx[i]];

        public IEnumerator<AnalysisResult> GetEnumerator()
        {
            foreach (int i in _idx) yield return _s[i];
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
