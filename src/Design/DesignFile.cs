/*
 * Writes a model's design, meaning its analysis sets and code checks, to a design file and reads
 * it back onto the open model. Save adds the strength sets and then the service sets to a
 * ResultStore. It records how many strength sets there are and flattens the checks into a graph of
 * ids and plain numbers, which becomes the store's Extra JSON. Open reverses this:
 * ResultStore.Open reads the container, the JSON is deserialised, and FromDto resolves every saved
 * id against the model's members, areas and nodes before UseStore attaches the store. An id that
 * no longer resolves rejects the file, while a differing RulesVersion only flags the opened
 * design.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// The design file: the saved analyses of a model (strength and service sets; a response
/// spectrum is not kept) together with the code checks of them.
/// </summary>
public static class DesignFile
{
    /// <summary>The extension of the saved design.</summary>
    public const string Extension = ".sc3c";

    /// <summary>The format version of this file.</summary>
    private const int Version = 1;

    /// <summary>The version of the code behind the checks – a file saved with an earlier one is flagged when it is opened.</summary>
    public const int RulesVersion = 4;

    /// <summary>The design-file path of a model (the analyses and the code checks it has been run with).</summary>
    public static string PathFor(string modelPath)
    {
        // Only the extension changes, so folder and base name are kept: frame.model becomes
        // frame.sc3c.
        return Path.ChangeExtension(modelPath, Extension);
    }

    /// <summary>False – with a reason – for the results a file cannot keep; a response spectrum is the one kind a design carries that a result file doesn't.</summary>
    public static bool CanSave(DesignResults d, out string? why)
    {
        // Starts null so that a true return never carries a reason.
        why = null;
        // The first strength set with a non-empty Spectrum decides the refusal; service sets are
        // not looked at.
        foreach (AnalysisResult r in d.Strength)
            if (r.Spectrum.Count > 0)
            {
                why = "designs with a response spectrum are not kept in a file";
                return false;
            }
        // A design with a Scope set is refused too, so only whole designs are written.
        if (d.Scope is not null)
        {
            why = "a part of the design";
            return false;
        }
        return true;
    }

    /// <summary>
    /// Saves a model's analyses and code checks to the design-file format: the design goes
    /// through <see cref="ResultStore"/>'s container, the checks as its extra data in JSON –
    /// a failure while writing is passed on. Saving to the file the design's store already
    /// has reuses that store.
    /// </summary>
    public static bool Save(
        string path, DrawingModel model, DesignResults d, string? modelJson)
    {
        // A refused design returns false before anything is written or any store is touched; the
        // reason is dropped here, and callers who need it call CanSave themselves.
        if (!CanSave(d, out _)) return false;
        // Both paths go through GetFullPath and are compared ignoring case, so a relative path or
        // a differently cased name of the same file still takes this branch. The store's sets are
        // already in it, and only the checks JSON is refreshed before SaveAs.
        if (d.Store is not null && d.Store.FilePath is not null
            && string.Equals(
                Path.GetFullPath(d.Store.FilePath), Path.GetFullPath(path),
                StringComparison.OrdinalIgnoreCase))
        {
            // Without a count, ToJson takes the strength count from the design's own StrengthSets.
            d.Store.Extra = ToJson(d);
            d.Store.SaveAs(path, modelJson, null);
            return true;
        }
        IReadOnlyList<AnalysisResult> all = d.StrengthSets;
        IReadOnlyList<AnalysisResult> real = d.ServiceSets;
        // Taken before any set is added, because strength sets go in first: store indices 0 to
        // strength-1 are strength sets and the rest are service sets. Open relies on this order
        // through StrengthCount.
        int strength = all.Count;
        // A fresh store for the target path; the design's current store is left alone until
        // UseStore below.
        var store = new ResultStore(model, path);
        try
        {
            // Order matters here: all strength sets, then all service sets, matching the count
            // recorded above.
            foreach (AnalysisResult set in all) store.Add(set);
            foreach (AnalysisResult set in real) store.Add(set);
            // A set that is not on disk declines the save; the caller keeps the store it had.
            for (int i = 0; i < store.Count; i++)
                if (!store.Info(i).OnDisk)
                {
                    // The half-built store is released before returning, and d keeps the store it
                    // had because UseStore is never reached.
                    store.Dispose();
                    return false;
                }
            // Extra must be set before Finish so that the checks JSON is part of the finished
            // file, and the explicit count matches the sets just added.
            store.Extra = ToJson(d, strength);
            store.Finish(modelJson, null);
            // The file must be the model's design file at the given path.
            if (!store.InModelFolder || store.FilePath is null
                || !string.Equals(
                       Path.GetFullPath(store.FilePath), Path.GetFullPath(path),
                       StringComparison.OrdinalIgnoreCase))
            {
                // A store that did not end up as the model's design file at the requested path is
                // released, and false is returned with d still on its previous store.
                store.Dispose();
                return false;
            }
        }
        catch
        {
            // Any exception while adding or finishing releases the store and is rethrown
            // unchanged, so the caller sees the original failure.
            store.Dispose();
            throw;
        }
        // Only after every test has passed does the design switch to the new store; strength tells
        // it where the service sets begin.
        d.UseStore(store, strength);
        return true;
    }

    /// <summary>
    /// A design file back onto the open model: its sets are read back, the checks come with
    /// the model's member sizes and the saved reinforcement detail – and are flagged when the
    /// rules have changed since.  Null with a message for a file that cannot be read.
    /// </summary>
    public static DesignResults? Open(
        string path,
        DrawingModel model,
        string? modelJson,
        out string? message)
    {
        // When the container cannot be read, ResultStore.Open fills in the message and that
        // message is returned as it is.
        ResultStore? store = ResultStore.Open(
            path, model, modelJson, out string? modelPath, out message);
        if (store is null) return null;
        try
        {
            // A store without Extra gives a null dto, which falls into the version message below.
            Dto? dto = store.Extra is not null
                ? JsonSerializer.Deserialize<Dto>(store.Extra, Json)
                : null;
            // The format version must match exactly; both older and newer files are refused.
            if (dto is null || dto.Version != Version)
            {
                message = "The saved design is of another program version.";
                store.Dispose();
                return null;
            }
            // Different rules are not fatal. The flag is kept and applied only after the design
            // has been built, so a failure message below is never replaced by the rules message.
            bool staleRules = dto.Rules != RulesVersion;
            // Example: a store with 5 sets and StrengthCount 3 gives sets 0–2 as strength and 3–4
            // as service. A count of 0, or of 6, is reported as damaged.
            if (dto.StrengthCount < 1 || dto.StrengthCount > store.Count)
            {
                message = "The saved design is damaged.";
                store.Dispose();
                return null;
            }
            // FromDto sets its own message naming the kind of item that failed to match.
            DesignResults? d = FromDto(dto, model, out message);
            if (d is null)
            {
                store.Dispose();
                return null;
            }
            // The store is handed to the design only once the whole DTO has resolved; every
            // earlier exit disposes it here.
            d.UseStore(store, dto.StrengthCount);
            if (staleRules)
            {
                // On success FromDto leaves message null, so this rules message is the only one
                // the caller sees for an opened file.
                d.OldRules = true;
                message = "The saved design was checked with earlier design rules of the program – "
                        + "Design → Check (F6) checks it again with its saved analyses.";
            }
            return d;
        }
        catch (Exception ex) when (ex is IOException or JsonException
                                      or KeyNotFoundException or ArgumentException)
        {
            // Only these four exception types become a message; any other exception passes to the
            // caller.
            message = "The saved design could not be read: " + ex.Message;
            store.Dispose();
            return null;
        }
    }

    /// <summary>
    /// A strengthCount of -1, the default, means the count is taken from d.StrengthSets; Save
    /// passes the number of sets it actually added to the new store.
    /// </summary>
    private static string ToJson(DesignResults d, int strengthCount = -1)
    {
        // Lists and dictionaries are copied into new ones, so the DTO shares no collection with
        // the design. Model objects are stored only by id, for example SectionChanged as member
        // ids.
        var o = new Dto
        {
            Version = Version,
            Rules = RulesVersion,
            StrengthCount = strengthCount >= 0 ? strengthCount : d.StrengthSets.Count,
            Time = d.Time,
            Method = d.Method,
            LeftOut = d.LeftOutCombinations,
            DriftRatio = d.DriftRatio,
            DriftRatioOf = d.DriftRatioOf,
            Warnings = new List<string>(d.Warnings),
            MethodNotes = new List<string>(d.MethodNotes),
            AnalysisKey = d.AnalysisKey,
            AnalysedSections = new Dictionary<int, string>(d.AnalysedSections),
            AnalysedSectionNames = new Dictionary<int, string>(d.AnalysedSectionNames),
            Rechecked = d.Rechecked,
            SectionChanged = d.SectionChanged.ConvertAll(m => m.Id)
        };
        // Each member design is stored by the member's Id; FromDto fails the whole open when that
        // id is missing from the model.
        foreach (var m in d.Members)
            o.Members.Add(new MemberDto
            {
                Member = m.Member.Id,
                Code = m.Code,
                Supported = m.Supported,
                Reason = m.NotSupportedReason,
                Checks = Checks(m.Checks),
                Info = new List<string>(m.Info),
                Notes = new List<string>(m.Notes)
            });
        foreach (AreaDesign a in d.Areas)
        {
            // IsComposite and IsStudWall are written as null when false, so with WhenWritingNull
            // they are left out of the JSON and read back as false. Every array is cloned rather
            // than shared.
            var ao = new AreaDto
            {
                Area = a.Area.Id,
                IsWall = a.IsWall,
                IsComposite = a.IsComposite ? true : null,
                IsStudWall = a.IsStudWall ? true : null,
                Supported = a.Supported,
                Reason = a.NotSupportedReason,
                Cells = new List<CellDto>(),
                Checks = Checks(a.Checks),
                Info = new List<string>(a.Info),
                Notes = new List<string>(a.Notes),
                D = a.D,
                H = a.H,
                AsMin = (double[])a.AsMin.Clone(),
                DLayer = (double[])a.DLayer.Clone(),
                Provided = (double[])a.Provided.Clone(),
                AsMax = (double[])a.AsMax.Clone(),
                AsMaxCombo = (string[])a.AsMaxCombo.Clone(),
                VerticalAxis = a.VerticalAxis,
                Section = a.Section?.Id
            };
            // Ply, Interlaminar and Modes are filled only for composite areas; for other areas
            // they are null and omitted. The centre is stored as a one-point array of three
            // numbers.
            foreach (SlabCell c in a.Cells)
                ao.Cells.Add(new CellDto
                {
                    Index = c.Index,
                    Corners = Flat(c.Corners),
                    Centre = Flat(new[] { c.Centre }),
                    As = (double[])c.As.Clone(),
                    AsForces = (double[])c.AsForces.Clone(),
                    Shear = c.ShearRatio,
                    WallShear = c.WallShearRatio,
                    Compression = c.CompressionRatio,
                    Ductility = c.DuctilityRatio,
                    Reinforcement = c.ReinforcementRatio,
                    Ply = a.IsComposite ? c.PlyRatio : null,
                    Interlaminar = a.IsComposite ? c.InterlaminarRatio : null,
                    Modes = a.IsComposite ? (double[])c.Modes.Clone() : null
                });
            o.Areas.Add(ao);
        }
        foreach (PunchingCheck p in d.Punching)
        {
            // A missing column or slab is written as -1, the same default PunchDto has, and
            // FromDto treats any negative id as absent.
            var po = new PunchDto
            {
                Node = p.Node.Id,
                Column = p.Column?.Id ?? -1,
                Slab = p.Slab?.Id ?? -1,
                Position = p.Position,
                B0 = p.B0, D = p.D, B1 = p.B1, B2 = p.B2,
                Sides = new List<double[]>(),
                Vu = p.Vu, Mua = p.Mua, Mub = p.Mub, StressU = p.StressU,
                PhiVc = p.PhiVc, Ratio = p.Ratio, Combination = p.Combination,
                Steps = new List<string>(p.Steps)
            };
            // Each side polygon is flattened on its own, so Sides becomes a list of X,Y,Z arrays
            // with one array per side.
            foreach (Point3D[] s in p.Sides) po.Sides.Add(Flat(s));
            o.Punching.Add(po);
        }
        // The list is created only when there are base plates, so a design without any leaves the
        // property null and it is omitted. The connection lists below follow the same rule.
        if (d.BasePlates.Count > 0)
        {
            o.BasePlates = new List<BasePlateDto>();
            foreach (BasePlateDesign b in d.BasePlates)
                o.BasePlates.Add(new BasePlateDto
                {
                    Node = b.Node.Id,
                    Column = b.Column?.Id ?? -1,
                    Code = b.Code,
                    Supported = b.Supported,
                    Reason = b.NotSupportedReason,
                    Checks = Checks(b.Checks),
                    Info = new List<string>(b.Info),
                    Notes = new List<string>(b.Notes)
                });
        }
        if (d.Connections.Count > 0)
        {
            o.Connections = new List<ConnectionDto>();
            foreach (ConnectionDesign c in d.Connections)
                o.Connections.Add(new ConnectionDto
                {
                    Beam = c.Beam.Id,
                    Node = c.Node.Id,
                    Column = c.Column?.Id ?? -1,
                    ToFlange = c.ToFlange,
                    Code = c.Code,
                    Supported = c.Supported,
                    Reason = c.NotSupportedReason,
                    Checks = Checks(c.Checks),
                    Info = new List<string>(c.Info),
                    Notes = new List<string>(c.Notes)
                });
        }
        if (d.BraceConnections.Count > 0)
        {
            o.BraceConnections = new List<BraceConnectionDto>();
            foreach (BraceConnectionDesign b in d.BraceConnections)
                o.BraceConnections.Add(new BraceConnectionDto
                {
                    Brace = b.Brace.Id,
                    Node = b.Node.Id,
                    Support = b.Support?.Id ?? -1,
                    Code = b.Code,
                    Supported = b.Supported,
                    Reason = b.NotSupportedReason,
                    Checks = Checks(b.Checks),
                    Info = new List<string>(b.Info),
                    Notes = new List<string>(b.Notes)
                });
        }
        // The shared options write NaN and infinities as named literals and leave out every null
        // property.
        return JsonSerializer.Serialize(o, Json);
    }

    /// <summary>
    /// Gives one CheckDto per check in the same order; each Steps list is copied.
    /// </summary>
    private static List<CheckDto> Checks(List<DesignCheck> list)
    {
        var l = new List<CheckDto>();
        foreach (DesignCheck c in list)
            l.Add(new CheckDto
            {
                Name = c.Name,
                Clause = c.Clause,
                Combination = c.Combination,
                Group = c.Group,
                Demand = c.Demand,
                Capacity = c.Capacity,
                Ratio = c.Ratio,
                Steps = new List<string>(c.Steps)
            });
        return l;
    }

    /// <summary>
    /// Null strings from a file become "" so that every check has non-null text; Group is passed
    /// through as it is and may stay null.
    /// </summary>
    private static DesignCheck Check(CheckDto c) => new()
    {
        Name = c.Name ?? "",
        Clause = c.Clause ?? "",
        Combination = c.Combination ?? "",
        Group = c.Group,
        Demand = c.Demand ?? "",
        Capacity = c.Capacity ?? "",
        Ratio = c.Ratio,
        Steps = c.Steps != null ? new List<string>(c.Steps) : new List<string>()
    };

    /// <summary>
    /// Coordinates are interleaved per point: (1,2,3) and (4,5,6) become [1,2,3,4,5,6]. Null gives
    /// null and an empty array gives an empty array.
    /// </summary>
    private static double[]? Flat(Point3D[]? pts)
    {
        if (pts is null) return null;
        var a = new double[pts.Length * 3];
        for (int i = 0; i < pts.Length; i++)
        {
            a[3 * i] = pts[i].X;
            a[3 * i + 1] = pts[i].Y;
            a[3 * i + 2] = pts[i].Z;
        }
        return a;
    }

    /// <summary>
    /// The inverse of Flat. The length is divided by three with integer division, so a 7-number
    /// array gives 2 points and its last number is ignored.
    /// </summary>
    private static Point3D[]? Points(double[]? a)
    {
        if (a is null) return null;
        var p = new Point3D[a.Length / 3];
        for (int i = 0; i < p.Length; i++)
            p[i] = new Point3D(a[3 * i], a[3 * i + 1], a[3 * i + 2]);
        return p;
    }

    /// <summary>
    /// Copies only the overlap. A 6-long source into a 4-long target fills all 4 entries, a 2-long
    /// source changes only the first 2, and a null source leaves the target as it was.
    /// </summary>
    private static void CopyInto(double[]? from, double[] to)
    {
        if (from is not null) Array.Copy(from, to, Math.Min(from.Length, to.Length));
    }

    /// <summary>
    /// Lookups by id are built from the open model first, and a later duplicate id replaces an
    /// earlier one. The first saved item that cannot be matched returns null with a message, and
    /// the partly built design is dropped.
    /// </summary>
    private static DesignResults? FromDto(Dto o, DrawingModel model, out string? message)
    {
        message = null;
        var members = new Dictionary<int, Member>();
        foreach (Member m in model.Members()) members[m.Id] = m;
        var areas = new Dictionary<int, AreaElement>();
        foreach (AreaElement a in model.Areas()) areas[a.Id] = a;
        var nodes = new Dictionary<int, Node>();
        foreach (Node n in model.Nodes) nodes[n.Id] = n;
        // Only Time, warnings, notes and analysis keys come from the file; materials and sections
        // below are taken from the current model.
        var d = new DesignResults
        {
            Method = o.Method,
            LeftOutCombinations = o.LeftOut,
            DriftRatio = o.DriftRatio,
            DriftRatioOf = o.DriftRatioOf
        };
        // The moment of the analyses.
        d.Time = o.Time;
        if (o.Warnings != null) d.Warnings.AddRange(o.Warnings);
        if (o.MethodNotes != null) d.MethodNotes.AddRange(o.MethodNotes);
        d.AnalysisKey = o.AnalysisKey;
        if (o.AnalysedSections != null)
            foreach (KeyValuePair<int, string> e in o.AnalysedSections)
                d.AnalysedSections[e.Key] = e.Value;
        if (o.AnalysedSectionNames != null)
            foreach (KeyValuePair<int, string> e in o.AnalysedSectionNames)
                d.AnalysedSectionNames[e.Key] = e.Value;
        d.Rechecked = o.Rechecked;
        // Unlike member designs, a SectionChanged id that no longer exists in the model is skipped
        // without failing the open.
        if (o.SectionChanged != null)
            foreach (int id in o.SectionChanged)
                if (members.TryGetValue(id, out Member? memberOfChange))
                    d.SectionChanged.Add(memberOfChange);

        foreach (MemberDto m in o.Members)
        {
            if (!members.TryGetValue(m.Member, out Member? member))
            {
                message = "The saved design does not match the model's members.";
                return null;
            }
            // Material and Section come from the model as it is now, not from the file, so the
            // design shows the member's current section.
            var md = new MemberDesign
            {
                Member = member,
                Material = DesignEngine.DesignMaterialOf(model, member),
                Section = model.GetSection(member.SectionId),
                Code = m.Code ?? "",
                Supported = m.Supported,
                NotSupportedReason = m.Reason
            };
            if (m.Checks != null)
                foreach (CheckDto c in m.Checks) md.Checks.Add(Check(c));
            if (m.Info != null) md.Info.AddRange(m.Info);
            if (m.Notes != null) md.Notes.AddRange(m.Notes);
            d.Members.Add(md);
        }
        foreach (AreaDto a in o.Areas)
        {
            if (!areas.TryGetValue(a.Area, out AreaElement? area))
            {
                message = "The saved design does not match the model's areas.";
                return null;
            }
            // The area's material and shell section are looked up in the model; without a saved
            // Section id the design has no shell section. Missing flags read as false, and a
            // missing axis reads as "".
            var ad = new AreaDesign
            {
                Area = area,
                Material = model.GetMaterial(area.MaterialId),
                IsWall = a.IsWall, IsComposite = a.IsComposite ?? false,
                IsStudWall = a.IsStudWall ?? false,
                Supported = a.Supported, NotSupportedReason = a.Reason,
                D = a.D, H = a.H,
                Section = a.Section.HasValue ? model.GetShellSection(a.Section.Value) : null,
                VerticalAxis = a.VerticalAxis ?? ""
            };
            // Array sizes are fixed by AreaDesign; CopyInto fits the saved values into them
            // without resizing.
            CopyInto(a.AsMin, ad.AsMin);
            CopyInto(a.DLayer, ad.DLayer);
            CopyInto(a.Provided, ad.Provided);
            CopyInto(a.AsMax, ad.AsMax);
            // At most the first four combination names are taken, and a null name becomes "".
            if (a.AsMaxCombo != null)
                for (int i = 0; i < Math.Min(4, a.AsMaxCombo.Length); i++)
                    ad.AsMaxCombo[i] = a.AsMaxCombo[i] ?? "";
            if (a.Cells != null)
                foreach (CellDto c in a.Cells)
                {
                    // The centre was saved as a one-point array; a missing or empty one leaves the
                    // cell centre at the default point.
                    Point3D[]? cp = Points(c.Centre);
                    var cell = new SlabCell { Index = c.Index, Corners = Points(c.Corners)! };
                    cell.Centre = cp is { Length: > 0 } ? cp[0] : default;
                    cell.ShearRatio = c.Shear;
                    cell.WallShearRatio = c.WallShear;
                    cell.CompressionRatio = c.Compression;
                    cell.DuctilityRatio = c.Ductility;
                    cell.ReinforcementRatio = c.Reinforcement;
                    // Non-composite areas never wrote these ratios, so they come back as 0.
                    cell.PlyRatio = c.Ply ?? 0;
                    cell.InterlaminarRatio = c.Interlaminar ?? 0;
                    CopyInto(c.As, cell.As);
                    CopyInto(c.AsForces, cell.AsForces);
                    // Without saved Modes the cell keeps the Modes values it was created with.
                    if (c.Modes != null) CopyInto(c.Modes, cell.Modes);
                    ad.Cells.Add(cell);
                }
            if (a.Checks != null)
                foreach (CheckDto c in a.Checks) ad.Checks.Add(Check(c));
            if (a.Info != null) ad.Info.AddRange(a.Info);
            if (a.Notes != null) ad.Notes.AddRange(a.Notes);
            d.Areas.Add(ad);
        }
        foreach (PunchDto p in o.Punching)
        {
            // The node is required, while column and slab are optional: -1 skips the lookup, and
            // any other id must exist.
            if (!nodes.TryGetValue(p.Node, out Node? node))
            {
                message = "The saved design does not match the model's nodes.";
                return null;
            }
            Member? column = null;
            AreaElement? slab = null;
            if (p.Column >= 0 && !members.TryGetValue(p.Column, out column))
            {
                message = "The saved design does not match the model's members.";
                return null;
            }
            if (p.Slab >= 0 && !areas.TryGetValue(p.Slab, out slab))
            {
                message = "The saved design does not match the model's areas.";
                return null;
            }
            var pd = new PunchingCheck
            {
                Node = node,
                Column = column,
                Slab = slab,
                Position = p.Position ?? "",
                B0 = p.B0, D = p.D, B1 = p.B1, B2 = p.B2,
                Vu = p.Vu, Mua = p.Mua, Mub = p.Mub, StressU = p.StressU,
                PhiVc = p.PhiVc, Ratio = p.Ratio, Combination = p.Combination ?? ""
            };
            // Each saved side is turned back into its own point array, in the saved order.
            if (p.Sides != null)
                foreach (double[] s in p.Sides) pd.Sides.Add(Points(s)!);
            if (p.Steps != null) pd.Steps.AddRange(p.Steps);
            d.Punching.Add(pd);
        }
        if (o.BasePlates != null)
        {
            foreach (BasePlateDto b in o.BasePlates)
            {
                // Both the node and a base plate at that node must still exist in the model;
                // otherwise the file is rejected.
                if (!nodes.TryGetValue(b.Node, out Node? node))
                {
                    message = "The saved design does not match the model's nodes.";
                    return null;
                }
                if (model.BasePlateAt(node) is not { } bp)
                {
                    message = "The saved design does not match the model's base plates.";
                    return null;
                }
                Member? column = null;
                if (b.Column >= 0 && !members.TryGetValue(b.Column, out column))
                {
                    message = "The saved design does not match the model's members.";
                    return null;
                }
                // Section, material and base section are derived from the column when one was
                // saved, and stay null without one.
                var pd = new BasePlateDesign
                {
                    Node = node, Column = column, Plate = bp,
                    Code = b.Code ?? "", Supported = b.Supported, NotSupportedReason = b.Reason,
                    Section = column is not null ? model.GetSection(column.SectionId) : null,
                    Material = column is not null ? model.MaterialOf(column) : null,
                    BaseSection = column is not null ? BasePlateDesigner.BaseSectionOf(model, column, node) : null
                };
                if (b.Checks != null)
                    foreach (CheckDto c in b.Checks) pd.Checks.Add(Check(c));
                if (b.Info != null) pd.Info.AddRange(b.Info);
                if (b.Notes != null) pd.Notes.AddRange(b.Notes);
                d.BasePlates.Add(pd);
            }
        }
        if (o.Connections != null)
        {
            foreach (ConnectionDto c in o.Connections)
            {
                // Node, beam and, when given, the column must all resolve; any failure gives the
                // same members message.
                if (!nodes.TryGetValue(c.Node, out Node? node)
                    || !members.TryGetValue(c.Beam, out Member? beam)
                    || (c.Column >= 0 && !members.TryGetValue(c.Column, out _)))
                {
                    message = "The saved design does not match the model's members.";
                    return null;
                }
                // The indexer cannot throw here, because the condition above has already returned
                // when the column id is absent.
                Member? column = c.Column >= 0 ? members[c.Column] : null;
                // The model must still hold a connection for this beam at this node.
                if (model.ConnectionAt(beam, node) is not { } conn)
                {
                    message = "The saved design does not match the model's connections.";
                    return null;
                }
                Section? colSec = column is not null ? model.GetSection(column.SectionId) : null;
                // For a tapered column the section at the joint's end is used: TaperStart when the
                // node is the column's N1, and TaperEnd otherwise.
                if (colSec is { IsTapered: true })
                    colSec = ReferenceEquals(column!.N1, node)
                        ? TaperedSection.Of(colSec).TaperStart
                        : TaperedSection.Of(colSec).TaperEnd;
                var cd = new ConnectionDesign
                {
                    Beam = beam,
                    Node = node,
                    Column = column,
                    Connection = conn,
                    ToFlange = c.ToFlange,
                    Code = c.Code ?? "",
                    Supported = c.Supported,
                    NotSupportedReason = c.Reason,
                    BeamSection = ConnectionDesigner.BeamSectionAt(model, beam, node),
                    ColumnSection = colSec
                };
                // Without a column: the apex joint's partner and the plate's angle, re-derived
                // from the model.
                if (column is null)
                {
                    // PlateCos is set only when an apex partner is found, so a columnless joint
                    // without a partner keeps its default value.
                    cd.Partner = ConnectionDesigner.ApexPartner(model, beam, node);
                    if (cd.Partner is not null) cd.PlateCos = ConnectionDesigner.SlopeCos(beam, node);
                }
                if (c.Checks != null)
                    foreach (CheckDto k in c.Checks) cd.Checks.Add(Check(k));
                if (c.Info != null) cd.Info.AddRange(c.Info);
                if (c.Notes != null) cd.Notes.AddRange(c.Notes);
                d.Connections.Add(cd);
            }
        }
        if (o.BraceConnections != null)
        {
            foreach (BraceConnectionDto b in o.BraceConnections)
            {
                // Node, brace and, when given, the support member must all resolve before the
                // brace connection is looked up.
                if (!nodes.TryGetValue(b.Node, out Node? node)
                    || !members.TryGetValue(b.Brace, out Member? brace)
                    || (b.Support >= 0 && !members.TryGetValue(b.Support, out _)))
                {
                    message = "The saved design does not match the model's members.";
                    return null;
                }
                // As for connections, the indexer runs only after the existence check above has
                // passed.
                Member? support = b.Support >= 0 ? members[b.Support] : null;
                // The model must still hold a brace connection for this brace at this node.
                if (model.BraceConnectionAt(brace, node) is not { } conn)
                {
                    message = "The saved design does not match the model's brace connections.";
                    return null;
                }
                // The brace section is the member's own section, while the support's section is
                // taken at the end that meets the node.
                var bd = new BraceConnectionDesign
                {
                    Brace = brace,
                    Node = node,
                    Support = support,
                    Connection = conn,
                    Code = b.Code ?? "",
                    Supported = b.Supported,
                    NotSupportedReason = b.Reason,
                    BraceSection = model.GetSection(brace.SectionId),
                    SupportSection = support is not null
                        ? ConnectionDesigner.EndSection(model, support, node)
                        : null
                };
                if (b.Checks != null)
                    foreach (CheckDto k in b.Checks) bd.Checks.Add(Check(k));
                if (b.Info != null) bd.Info.AddRange(b.Info);
                if (b.Notes != null) bd.Notes.AddRange(b.Notes);
                d.BraceConnections.Add(bd);
            }
        }
        return d;
    }

    /// <summary>
    /// The shape of the Extra JSON. Version must match exactly, Rules only flags a mismatch, and
    /// StrengthCount marks where the service sets begin in the store.
    /// </summary>
    private sealed class Dto
    {
        public int Version { get; set; }
        /// <summary>The code version of the checks.</summary>
        public int Rules { get; set; }

        public int StrengthCount { get; set; }
        public DateTime Time { get; set; }
        public AnalysisMethod Method { get; set; }
        public double DriftRatio { get; set; }
        public string? DriftRatioOf { get; set; }
        public int LeftOut { get; set; }
        public List<string> Warnings { get; set; } = new();
        public List<string> MethodNotes { get; set; } = new();
        public List<MemberDto> Members { get; set; } = new();
        public List<AreaDto> Areas { get; set; } = new();
        public List<PunchDto> Punching { get; set; } = new();
        /// <summary>
        /// These lists stay null, and so are omitted, when the design has none of the item.
        /// </summary>
        public List<BasePlateDto>? BasePlates { get; set; }
        public List<ConnectionDto>? Connections { get; set; }
        public List<BraceConnectionDto>? BraceConnections { get; set; }
        public string? AnalysisKey { get; set; }
        public Dictionary<int, string>? AnalysedSections { get; set; }
        public Dictionary<int, string>? AnalysedSectionNames { get; set; }
        public bool Rechecked { get; set; }
        public List<int>? SectionChanged { get; set; }
    }

    /// <summary>
    /// All text is nullable so that files missing a field still read; Check turns null text into
    /// "".
    /// </summary>
    private sealed class CheckDto
    {
        public string? Name { get; set; }
        public string? Clause { get; set; }
        public string? Combination { get; set; }
        public string? Group { get; set; }
        public string? Demand { get; set; }
        public string? Capacity { get; set; }
        public double Ratio { get; set; }
        public List<string>? Steps { get; set; }
    }

    private sealed class MemberDto
    {
        public int Member { get; set; }
        public string? Code { get; set; }
        public bool Supported { get; set; }
        public string? Reason { get; set; }
        public List<CheckDto>? Checks { get; set; }
        public List<string>? Info { get; set; }
        public List<string>? Notes { get; set; }
    }

    private sealed class CellDto
    {
        public int Index { get; set; }
        public double[]? Corners { get; set; }
        public double[]? Centre { get; set; }
        public double[]? As { get; set; }
        public double[]? AsForces { get; set; }
        public double Shear { get; set; }
        public double WallShear { get; set; }
        public double Compression { get; set; }
        public double Ductility { get; set; }
        public double Reinforcement { get; set; }
        /// <summary>
        /// Ply, Interlaminar and Modes are nullable because they are written only for composite
        /// areas.
        /// </summary>
        public double? Ply { get; set; }
        public double? Interlaminar { get; set; }
        public double[]? Modes { get; set; }
    }

    private sealed class AreaDto
    {
        public int Area { get; set; }
        public bool IsWall { get; set; }
        /// <summary>
        /// These flags are nullable so that false can be omitted; reading treats a missing value as
        /// false.
        /// </summary>
        public bool? IsComposite { get; set; }
        public bool? IsStudWall { get; set; }
        public bool Supported { get; set; }
        public string? Reason { get; set; }
        public List<CellDto>? Cells { get; set; }
        public List<CheckDto>? Checks { get; set; }
        public List<string>? Info { get; set; }
        public List<string>? Notes { get; set; }
        public double D { get; set; }
        public double H { get; set; }
        public double[]? AsMin { get; set; }
        public double[]? DLayer { get; set; }
        public double[]? Provided { get; set; }
        public double[]? AsMax { get; set; }
        public string[]? AsMaxCombo { get; set; }
        public string? VerticalAxis { get; set; }
        /// <summary>
        /// The shell section id, which is null when the area had no shell section.
        /// </summary>
        public int? Section { get; set; }
    }

    private sealed class BasePlateDto
    {
        public int Node { get; set; }
        /// <summary>
        /// Defaults to -1, so a file without the property reads as having no column.
        /// </summary>
        public int Column { get; set; } = -1;
        public string? Code { get; set; }
        public bool Supported { get; set; }
        public string? Reason { get; set; }
        public List<CheckDto>? Checks { get; set; }
        public List<string>? Info { get; set; }
        public List<string>? Notes { get; set; }
    }

    private sealed class BraceConnectionDto
    {
        public int Brace { get; set; }
        public int Node { get; set; }
        /// <summary>
        /// Defaults to -1, so a missing property reads as having no support member.
        /// </summary>
        public int Support { get; set; } = -1;
        public string? Code { get; set; }
        public bool Supported { get; set; }
        public string? Reason { get; set; }
        public List<CheckDto>? Checks { get; set; }
        public List<string>? Info { get; set; }
        public List<string>? Notes { get; set; }
    }

    private sealed class ConnectionDto
    {
        public int Beam { get; set; }
        public int Node { get; set; }
        public int Column { get; set; } = -1;
        /// <summary>
        /// Defaults to true when the property is missing from the file.
        /// </summary>
        public bool ToFlange { get; set; } = true;
        public string? Code { get; set; }
        public bool Supported { get; set; }
        public string? Reason { get; set; }
        public List<CheckDto>? Checks { get; set; }
        public List<string>? Info { get; set; }
        public List<string>? Notes { get; set; }
    }

    private sealed class PunchDto
    {
        public int Node { get; set; }
        /// <summary>
        /// Both default to -1, meaning no column or no slab, the same value ToJson writes for an
        /// absent one.
        /// </summary>
        public int Column { get; set; } = -1;
        public int Slab { get; set; } = -1;
        public string? Position { get; set; }
        public double B0 { get; set; }
        public double D { get; set; }
        public double B1 { get; set; }
        public double B2 { get; set; }
        public List<double[]>? Sides { get; set; }
        public double Vu { get; set; }
        public double Mua { get; set; }
        public double Mub { get; set; }
        public double StressU { get; set; }
        public double PhiVc { get; set; }
        public double Ratio { get; set; }
        public string? Combination { get; set; }
        public List<string>? Steps { get; set; }
    }

    /// <summary>
    /// Named floating-point literals let NaN and infinities be written and read as "NaN",
    /// "Infinity" and "-Infinity". WhenWritingNull omits null properties, which the nullable DTO
    /// fields depend on.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new()
    {
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };
}
