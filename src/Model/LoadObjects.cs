/*
 * Lets single loads be picked and moved the way a user sees them. LoadRef names one load by owner
 * object, case id, part and list index, and LoadObjects lists, checks, describes, deletes, copies
 * and places the loads these refs point at. A ref holds no load data, so changes to a member's
 * lists can leave it stale; every read or change first checks Exists and skips stale refs rather
 * than failing. Copying goes through Take, which snapshots a load into a Packet with no owner and
 * no case, and Put, which writes a packet onto a chosen item and case and returns a ref to the
 * placed load. Capture/Paste and Transfer are both built from this Take-then-Put pair.
 */
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Model;

/// <summary>
/// A load object, addressed the way the user sees it for ONE case.
/// <para>
/// Equality is <i>(owner identity, case, part, Index)</i>. <see cref="Index"/> is the position
/// in the patch/point list; every other kind has it pinned to 0.
/// </para>
/// </summary>
public sealed class LoadRef : IEquatable<LoadRef>
{
    public LoadRef(IModelItem owner, int caseId, LoadPart part, int index = 0)
    { Owner = owner ?? throw new ArgumentNullException(nameof(owner)); CaseId = caseId; Part = part;
      // Index is forced to 0 for every part except Patch and Point, so two refs to the same
      // uniform, temperature, joint or area load are equal whatever index was passed.
      Index = part == LoadPart.Patch || part == LoadPart.Point ? index : 0; }

    public IModelItem Owner { get; }
    public int CaseId { get; }
    public LoadPart Part { get; }
    /// <summary>The position in <see cref="MemberLoad.Patches"/>/<see cref="MemberLoad.Points"/>
    /// (0 for every other kind).</summary>
    public int Index { get; }
    public Node?  Node   => Owner as Node;
    public Member? Member => Owner as Member;
    public AreaElement? Area => Owner as AreaElement;
    /// <summary>
    /// Derived from Part, not from the owner's runtime type; Accepts compares it with a target when
    /// loads are placed.
    /// </summary>
    public LoadOwnerKind OwnerKind => KindOf(Part);

    public static LoadOwnerKind KindOf(LoadPart p) => p == LoadPart.Nodal ? LoadOwnerKind.Node
                                              : p == LoadPart.Area  ? LoadOwnerKind.Area
                                              : LoadOwnerKind.Member;

    public bool Equals(LoadRef? o) => o is not null && ReferenceEquals(Owner, o.Owner)
        && CaseId == o.CaseId && Part == o.Part && Index == o.Index;
    public override bool Equals(object? obj) => Equals(obj as LoadRef);
    /// <summary>
    /// Uses the identity hash of Owner, so hashing agrees with the reference comparison of owners
    /// in Equals.
    /// </summary>
    public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(Owner) * 31
                                       + CaseId * 7 + (int)Part * 1009 + Index;
    /// <summary>
    /// No model is passed, so this text never includes the case name.
    /// </summary>
    public override string ToString() => LoadObjects.Describe(this, null);
}

/// <summary>
/// A load clipboard. It carries load content only – joint loads, member uniform / distributed /
/// point loads, temperature, area loads – with no owner and no case, which Paste chooses afresh.
/// </summary>
public sealed class LoadClipboard
{
    internal readonly List<LoadObjects.Packet> Items = new();
    public int Count => Items.Count;
    /// <summary>The owner kind of the first copied load.</summary>
    public LoadOwnerKind FirstKind => Items.Count > 0 ? LoadRef.KindOf(Items[0].Part) : LoadOwnerKind.Member;
    public bool Has(LoadOwnerKind kind) { foreach (var p in Items) if (LoadRef.KindOf(p.Part) == kind) return true; return false; }
}

/// <summary>
/// The single place that knows how a load value is ADDRESSED:
/// <para>
/// · <b>Joint load</b> – <see cref="NodalLoad"/> in <c>Node.Loads[case]</c>.
/// </para>
/// <para>
/// · <b>Uniform load</b> – not a type of its own: <c>MemberLoad.Wx/Wy/Wz</c> + axes.
/// </para>
/// <para>
/// · <b>Distributed load</b> – <see cref="DistributedPatch"/>.
/// </para>
/// <para>
/// · <b>Temperature load</b> – the single <c>DeltaT/DeltaTGradient/DeltaTGradientZ</c> triple.
/// </para>
/// </summary>
public static class LoadObjects
{
    /// <summary>The loads one item carries for a case (a member may carry several
    /// distributed/point loads in the same case).</summary>
    public static List<LoadRef> On(IModelItem item, int caseId)
    {
        var n = new List<LoadRef>();
        // A zero joint load gives no ref, and a member with no record for the case gives none at
        // all.
        if (item is Node nd) { if (nd.Loads.TryGetValue(caseId, out var l) && !l.IsZero) n.Add(new LoadRef(nd, caseId, LoadPart.Nodal)); }
        else if (item is Member m)
        { if (!m.Loads.TryGetValue(caseId, out var ml)) return n;
          if (ml.HasUniform) n.Add(new LoadRef(m, caseId, LoadPart.Uniform));
          // i counts every patch, zero ones included, so Index is the real list position: with
          // patches [zero, load] the single ref has Index 1.
          for (int i = 0; i < ml.Patches.Count; i++) if (!ml.Patches[i].IsZero) n.Add(new LoadRef(m, caseId, LoadPart.Patch, i));
          for (int i = 0; i < ml.Points.Count; i++) if (!ml.Points[i].IsZero) n.Add(new LoadRef(m, caseId, LoadPart.Point, i));
          if (ml.HasTemperature) n.Add(new LoadRef(m, caseId, LoadPart.Temperature)); }
        else if (item is AreaElement a)
        { if (a.Loads.TryGetValue(caseId, out var al) && !al.IsZero) n.Add(new LoadRef(a, caseId, LoadPart.Area)); }
        return n;
    }

    /// <summary>Every load on every item (nodes, members, areas) for a case.</summary>
    public static List<LoadRef> InCase(DrawingModel model, int caseId)
    {
        var r = new List<LoadRef>();
        // Refs come grouped as nodes, then members, then areas, each in the model's own
        // enumeration order.
        foreach (var n in model.Nodes)     r.AddRange(On(n, caseId));
        foreach (var m in model.Members()) r.AddRange(On(m, caseId));
        foreach (var a in model.Areas())   r.AddRange(On(a, caseId));
        return r;
    }

    /// <summary>Does the load still exist? (a stale row can outlive the load it points at).</summary>
    public static bool Exists(LoadRef r, DrawingModel? model = null)
    {
        if (r == null) return false;
        // When a model is given, an owner it does not contain counts as gone; without a model,
        // only the load record itself is checked.
        if (model != null && !model.Contains(r.Owner)) return false;
        if (r.Part == LoadPart.Nodal) return r.Node is { } nd && nd.Loads.TryGetValue(r.CaseId, out var l) && !l.IsZero;
        if (r.Part == LoadPart.Area)  return r.Area is { } ae && ae.Loads.TryGetValue(r.CaseId, out var a) && !a.IsZero;
        var ml = MemberLoadOf(r); if (ml == null) return false;
        return r.Part switch
        {
            LoadPart.Uniform     => ml.HasUniform,
            LoadPart.Temperature => ml.HasTemperature,
            LoadPart.Patch       => r.Index >= 0 && r.Index < ml.Patches.Count && !ml.Patches[r.Index].IsZero,
            LoadPart.Point       => r.Index >= 0 && r.Index < ml.Points.Count  && !ml.Points[r.Index].IsZero,
            _                    => false,
        };
    }

    /// <summary>The member load record for this ref, or null.</summary>
    private static MemberLoad? MemberLoadOf(LoadRef r)
        => r.Member is { } m && m.Loads.TryGetValue(r.CaseId, out var ml) ? ml : null;

    /// <summary>The row name Load Information shows for a part.</summary>
    public static string PartName(LoadPart p) => p switch
    {
        LoadPart.Nodal       => "Joint load",
        LoadPart.Uniform     => "Uniform load",
        LoadPart.Patch       => "Partial / trapezoidal load",
        LoadPart.Point       => "Point load",
        LoadPart.Temperature => "Temperature load",
        _                    => "Area load",
    };

    /// <summary>The owner kind's name, singular or plural.</summary>
    public static string KindName(LoadOwnerKind k, bool plural = false) => k switch
    {
        LoadOwnerKind.Node => plural ? "nodes" : "node",
        LoadOwnerKind.Member => plural ? "members" : "member",
        _ => plural ? "areas" : "area",
    };

    /// <summary>One load, named as the user knows it.</summary>
    public static string Describe(LoadRef r, DrawingModel? model)
    {
        // The case name is appended only when a model is given and finds the case, for example
        // "Uniform load on member 4 – D".
        string? cn = null; var c = model?.GetLoadCase(r.CaseId); if (c is not null) cn = c.Name;
        return $"{PartName(r.Part)} on {KindName(r.OwnerKind)} {r.Owner.Id}" + (cn is not null ? " – " + cn : "");
    }

    /// <summary>Delete loads: zero the uniform/temperature load, remove the joint/area case entry or
    /// the patch/point at its index, and drop a member's case once it is empty. Works in DESCENDING
    /// index order so the remaining indices stay valid. Duplicate-/stale-safe; returns how many were removed.</summary>
    public static int Delete(IEnumerable<LoadRef> refs)
    {
        var ops = new List<LoadRef>();
        // Duplicates are dropped using LoadRef equality, so a load listed twice is removed once.
        foreach (var r in refs) if (r != null && !ops.Contains(r)) ops.Add(r);
        // Example: patches 1 and 3 of one member are removed as 3, then 1. Removing 1 first would
        // shift the old patch 3 down to index 2.
        ops.Sort((a, b) => b.Index.CompareTo(a.Index));
        if (ops.Count == 0) return 0;
        int removed = 0;
        foreach (var r in ops)
        {
            // Skips stale refs, including refs made stale earlier in this loop when a member's
            // case entry was removed; these are not counted.
            if (!Exists(r)) continue;
            switch (r.Part)
            {
                case LoadPart.Nodal:   r.Node!.Loads.Remove(r.CaseId); break;
                case LoadPart.Area:    r.Area!.Loads.Remove(r.CaseId); break;
                case LoadPart.Uniform:
                { var l = MemberLoadOf(r)!; l.Wx = l.Wy = l.Wz = 0; l.Axes = LoadAxes.Global; } break;
                case LoadPart.Temperature:
                { var l = MemberLoadOf(r)!; l.DeltaT = l.DeltaTGradient = l.DeltaTGradientZ = 0; } break;
                case LoadPart.Patch: MemberLoadOf(r)!.Patches.RemoveAt(r.Index); break;
                case LoadPart.Point: MemberLoadOf(r)!.Points.RemoveAt(r.Index); break;
            }
            // Once the member's record is zero, the whole case entry is removed, so On and Exists
            // find nothing more for that case.
            if (r.Member is { } m) { var l = MemberLoadOf(r); if (l != null && l.IsZero) m.Loads.Remove(r.CaseId); }
            removed++;
        }
        return removed;
    }

    internal sealed class Packet
    {   // one load, content only – no owner, no case
        /// <summary>
        /// Part selects which fields hold data. A uniform load is kept as a full-length Patch with
        /// equal ends, and a temperature load is kept in T0, Ty and Tz.
        /// </summary>
        public LoadPart Part; public NodalLoad? Nodal; public AreaLoad? AreaLoad; public DistributedPatch? Patch; public MemberPointLoad? Point;
        public double T0, Ty, Tz;    // temperature
    }

    /// <summary>Snapshot the loads the references identify (skips any that no longer exist).</summary>
    public static LoadClipboard Capture(IEnumerable<LoadRef> refs)
    {
        var clip = new LoadClipboard();
        // Take returns null for a load that no longer exists, so that ref adds nothing; a ref
        // listed twice is captured twice.
        foreach (var r in refs) { var p = Take(r); if (p is not null) clip.Items.Add(p); }
        return clip;
    }

    /// <summary>Paste the clipboard's loads onto <paramref name="target"/> in <paramref name="caseId"/>.
    /// <paramref name="position"/> places a point load only when the clipboard holds exactly one.</summary>
    public static List<LoadRef> Paste(LoadClipboard clip, IModelItem target, int caseId, double? position = null)
    {
        var placed = new List<LoadRef>();
        // The paste position applies only when the clipboard holds exactly one point load. With
        // none or several, every point keeps its copied Position.
        int points = 0; foreach (var p in clip.Items) if (p.Part == LoadPart.Point) points++;
        foreach (var p in clip.Items)
        {
            // A packet the target can't carry, such as a joint load on a member, is skipped and
            // gives no ref.
            var lr = Put(p, target, caseId, points == 1 ? position : null);
            if (lr != null) placed.Add(lr);
        }
        return placed;
    }

    /// <summary>Transfer: move/copy loads to another item and/or case (null keeps the source's).
    /// A move whose target and case are the source's own is left alone, unless it places the single
    /// point load at <paramref name="position"/>. Move deletes the sources before placing the copies.</summary>
    public static System.Collections.Generic.List<LoadRef> Transfer(IEnumerable<LoadRef> refs,
        IModelItem? target, int? caseId, bool move, double? position = null)
    {
        var srcs = new List<LoadRef>();
        // Sources must exist, be distinct and, when a target is given, be of a kind it accepts.
        foreach (var r in refs) if (Exists(r) && !srcs.Contains(r) && (target == null || LoadObjects.Accepts(r.OwnerKind, target))) srcs.Add(r);
        int points = 0; foreach (var r in srcs) if (r.Part == LoadPart.Point) points++;
        // A move to its own owner and case would only delete and re-add the load, so it is
        // dropped. The exception is a lone point load given a position, which slides along its
        // member: moving Position 0.5 to 0.8 deletes the point and appends a copy at 0.8.
        if (move) srcs.RemoveAll(r => (target == null || ReferenceEquals(target, r.Owner)) &&
            (!caseId.HasValue || caseId.Value == r.CaseId) && !(r.Part == LoadPart.Point && points == 1 && position != null));
        var pkts = new List<Packet>();
        // Packets are taken before Delete, because Delete removes the loads and shifts the indices
        // the refs rely on. pkts[i] stays paired with srcs[i].
        foreach (var r in srcs) pkts.Add(Take(r)!);
        if (move) Delete(srcs);                 // clear the sources so the placed copies can sit in their place
        var placed = new List<LoadRef>();
        for (int i = 0; i < srcs.Count; i++)
        {
            var pk = pkts[i];
            var t = target ?? srcs[i].Owner;
            var lr = Put(pk, t, caseId ?? srcs[i].CaseId, points == 1 ? position : null);
            if (lr != null) placed.Add(lr);
        }
        return placed;
    }

    /// <summary>Can an item of this kind carry loads of <paramref name="kind"/>?</summary>
    public static bool Accepts(LoadOwnerKind kind, IModelItem target) => kind switch
    {
        LoadOwnerKind.Node   => target is Node,
        LoadOwnerKind.Member => target is Member,
        _                    => target is AreaElement,
    };

    /// <summary>Snapshot for the clipboard (copied by value – no live reference back into the model).</summary>
    private static Packet? Take(LoadRef r)
    {
        // Exists has already checked the dictionary entry and the index range, so the lookups
        // below find their entries.
        if (!Exists(r)) return null;
        var p = new Packet { Part = r.Part };
        switch (r.Part)
        {
            // NodalLoad.Clone copies both arrays, so the packet doesn't change when the model's
            // joint load does.
            case LoadPart.Nodal:       p.Nodal    = r.Node!.Loads[r.CaseId].Clone(); break;
            case LoadPart.Area:        p.AreaLoad = r.Area!.Loads[r.CaseId].Clone(); break;
            // A uniform load is turned into a full-length patch, so it travels in the same Patch
            // field as partial loads.
            case LoadPart.Uniform:     { var ml = MemberLoadOf(r)!; p.Patch = new DistributedPatch { Start = 0.0, End = 1.0, Wx1 = ml.Wx, Wy1 = ml.Wy, Wz1 = ml.Wz, Wx2 = ml.Wx, Wy2 = ml.Wy, Wz2 = ml.Wz, Axes = ml.Axes }; break; }
            case LoadPart.Patch:       p.Patch = MemberLoadOf(r)!.Patches[r.Index].Clone(); break;
            case LoadPart.Point:       p.Point = MemberLoadOf(r)!.Points[r.Index].Clone(); break;
            case LoadPart.Temperature: { var ml = MemberLoadOf(r)!; p.T0 = ml.DeltaT; p.Ty = ml.DeltaTGradient; p.Tz = ml.DeltaTGradientZ; break; }
        }
        return p;
    }

    /// <summary>Place one packet on <paramref name="target"/> in <paramref name="caseId"/>; a point load
    /// goes to <paramref name="position"/> (clamped to the member) when given. Null if the target can't carry it.</summary>
    private static LoadRef? Put(Packet p, IModelItem? target, int caseId, double? position)
    {
        // The check goes by the packet's part kind, so a null target or a wrong kind places
        // nothing.
        if (target == null || !Accepts(LoadRef.KindOf(p.Part), target)) return null;
        switch (p.Part)
        {
            case LoadPart.Nodal:
                ((Node)target).Loads[caseId] = p.Nodal!.Clone();
                return new LoadRef(target, caseId, LoadPart.Nodal);
            case LoadPart.Area:
                ((AreaElement)target).Loads[caseId] = p.AreaLoad!.Clone();
                return new LoadRef(target, caseId, LoadPart.Area);
        }
        var m = (Member)target;
        // A member with no record for the case gets a new empty MemberLoad first.
        if (!m.Loads.TryGetValue(caseId, out var ml)) m.Loads[caseId] = ml = new MemberLoad();
        switch (p.Part)
        {
            case LoadPart.Uniform:
                // Uniform and temperature values overwrite the member's current ones. Only the
                // start intensities are read, because Take wrote equal ends.
                ml.Wx = p.Patch!.Wx1; ml.Wy = p.Patch.Wy1; ml.Wz = p.Patch.Wz1; ml.Axes = p.Patch.Axes;
                return new LoadRef(m, caseId, LoadPart.Uniform);
            case LoadPart.Temperature:
                ml.DeltaT = p.T0; ml.DeltaTGradient = p.Ty; ml.DeltaTGradientZ = p.Tz;
                return new LoadRef(m, caseId, LoadPart.Temperature);
            case LoadPart.Patch:
                // Patches and points are appended, so the returned ref's Index is the new last
                // position.
                ml.Patches.Add(p.Patch!.Clone());
                return new LoadRef(m, caseId, LoadPart.Patch, ml.Patches.Count - 1);
        }
        var pt = p.Point!.Clone();
        // The position is clamped into 0..1, so 1.3 places the point at 1.0, the member's end.
        if (position.HasValue) pt.Position = Math.Clamp(position.Value, 0.0, 1.0);
        ml.Points.Add(pt);
        return new LoadRef(m, caseId, LoadPart.Point, ml.Points.Count - 1);
    }
}
