/*
 * Groups nodes that share a positive diaphragm number into rigid floors, picks one master node per
 * floor, and writes each slave's x, y and rotation-about-z degrees of freedom as a linear
 * combination of the master's. Build fills the shared Slaves map, which Reduce, Expand and
 * ReduceDiagonal then read: stiffness, loads and diagonal mass are folded onto the masters, and
 * after a solve Expand rebuilds slave displacements from master ones. Degree-of-freedom indices
 * are always 6·node + component, with 0 = x, 1 = y and 5 = rotation about z. CentresOfMass runs a
 * static analysis to find load-weighted floor centres, and PlaceMasters edits the model so each
 * master sits on its centre.
 */
using System;
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Analysis;

/// <summary>
/// Kinematic constraints imposed by <b>rigid floor diaphragms</b>.  Any number
/// of nodes can belong to one diaphragm, and every slave node is tied to the
/// master's in-plane degrees of freedom.
///
/// A rigid in-plane diaphragm is a linear constraint on the displacement
/// vector, so it is handled by <b>reduction</b>: every constrained degree of
/// freedom  u_i  is written as a linear combination of independent masters,
/// <c>u_i = Σ a_ij · u_j</c>, and the reduced stiffness / load are formed as
/// <c>K' = Tᵀ K T</c>, <c>F' = Tᵀ F</c>.  Because the reduction is a congruence
/// transformation it <b>preserves positive‑definiteness</b>.  The transformation is exact.
/// </summary>
public sealed class DofConstraints
{
    /// <summary>
    /// Build the constraint set from the model.  A node belongs to a diaphragm
    /// when its <see cref="Node.Diaphragm"/> is non-zero; its <i>master</i> is
    /// the node flagged by the user, or — when no node is flagged — the node
    /// of the set nearest its centroid.  Nodes that are fixed or sprung in x,
    /// y or about z are left alone.
    /// </summary>
    internal static DofConstraints Build(DrawingModel model, AnalysisResult res, double tol)
    {
        // group the diaphragm nodes by number
        var sets = new Dictionary<int, List<Node>>();
        // Untagged nodes and nodes already held in-plane never enter a set, even when they carry a
        // diaphragm number.
        foreach (var n in model.Nodes)
        {
            if (n.Diaphragm <= 0) continue;
            if (InPlaneHeld(n)) continue;                 // already held in-plane
            if (!sets.TryGetValue(n.Diaphragm, out var l)) sets[n.Diaphragm] = l = new List<Node>();
            l.Add(n);
        }
        // Null means there are no constraints, so callers must accept a null result.
        if (sets.Count == 0) return null;

        var c = new DofConstraints();
        // Node indices already claimed by a floor; a node can be a slave of only one master.
        var done = new HashSet<int>();

        // nodes held in-plane never join a slab
        var held = new HashSet<int>();
        foreach (var n in model.Nodes)
            if (InPlaneHeld(n)) held.Add(res.NodeIndex[n]);

        var numbers = new List<int>(sets.Keys);
        // Floors are processed in ascending number, so the result does not depend on dictionary
        // order, and when floors compete for a node the lower number wins.
        numbers.Sort();
        foreach (int num in numbers)
        {
            var set = sets[num];
            if (set.Count < 2) continue;                              // nothing to couple a single node to

            // the floor level from the flagged nodes ...
            double zLow = double.MaxValue, zHigh = double.MinValue;
            // Bounding box of the tagged nodes; it limits which untagged nodes are pulled in
            // below.
            double xMin = double.MaxValue, xMax = double.MinValue, yMin = double.MaxValue, yMax = double.MinValue;
            foreach (var n in set)
            {
                var p = n.Position;
                zLow = Math.Min(zLow, p.Z); zHigh = Math.Max(zHigh, p.Z);
                xMin = Math.Min(xMin, p.X); xMax = Math.Max(xMax, p.X);
                yMin = Math.Min(yMin, p.Y); yMax = Math.Max(yMax, p.Y);
            }

            // ... and every other node standing on that level within their extent
            var group = new List<int>();
            // Tagged nodes join first unless an earlier floor has already claimed them.
            foreach (var n in set) { int k = res.NodeIndex[n]; if (done.Add(k)) group.Add(k); }
            // Untagged nodes are collected only when all tagged nodes lie within 1e-3 in z. For
            // example, tags at z 3.0 and 3.0004 form a slab at 3.0, and a free node at z 3.0008
            // inside the box joins it; tags at 3.0 and 6.0 add nothing.
            if (zHigh - zLow <= 1e-3)                                 // single-storey slab
            {
                // The box is widened by the geometry tolerance, but by no less than 1e-6.
                double xTol = Math.Max(tol, 1e-6);
                for (int i = 0; i < res.NodePositions.Count; i++)
                {
                    var p = res.NodePositions[i];
                    if (Math.Abs(p.Z - zLow) > 1e-3) continue;        // not on the slab
                    if (p.X < xMin - xTol || p.X > xMax + xTol
                        || p.Y < yMin - xTol || p.Y > yMax + xTol) continue;
                    if (held.Contains(i) || done.Contains(i)) continue;   // free slab nodes only
                    done.Add(i); group.Add(i);
                }
            }
            // A floor can drop below two nodes when its tagged nodes were claimed earlier, and it
            // is then skipped.
            if (group.Count < 2) continue;

            // ---- choose the master : the flagged node, else the centroid node ----
            int master = -1;
            // If several nodes are flagged, the last flagged node in the set that this floor holds
            // becomes the master.
            foreach (var n in set) if (n.DiaphragmMaster && group.Contains(res.NodeIndex[n])) master = res.NodeIndex[n];
            if (master < 0)
            {
                double cx = 0, cy = 0;
                foreach (int i in group) { cx += res.NodePositions[i].X; cy += res.NodePositions[i].Y; }
                cx /= group.Count; cy /= group.Count;
                // Without a flag, the node nearest the plan centroid is chosen; the strict
                // comparison keeps the earliest node on a tie.
                master = group[0];
                double best = double.MaxValue;
                foreach (int i in group)
                {
                    double d = Math.Pow(res.NodePositions[i].X - cx, 2) + Math.Pow(res.NodePositions[i].Y - cy, 2);
                    if (d < best) { best = d; master = i; }
                }
            }
            var M = res.NodePositions[master];
            int mx = 6 * master, my = 6 * master + 1, mrz = 6 * master + 5;

            // ---- slaves :  u_x = u_x,M − (y−yM)·θz ,  u_y = u_y,M + (x−xM)·θz ,  θz = θz,M ----
            foreach (int s in group)
            {
                if (s == master) continue;
                var p = res.NodePositions[s];
                double dx = p.X - M.X, dy = p.Y - M.Y;

                // Slave z, rx and ry stay independent; only the three in-plane components are
                // tied.
                c.Slaves[6 * s]     = new[] { new KeyValuePair<int, double>(mx, 1.0), new KeyValuePair<int, double>(mrz, -dy) };
                c.Slaves[6 * s + 1] = new[] { new KeyValuePair<int, double>(my, 1.0), new KeyValuePair<int, double>(mrz,  dx) };
                c.Slaves[6 * s + 5] = new[] { new KeyValuePair<int, double>(mrz, 1.0) };
            }
            // Nodes includes the master, and Z is the lowest tagged level.
            c.Diaphragms.Add(new DiaphragmInfo { Id = num, Master = master, Nodes = group, Z = zLow });
        }
        // Null again when every floor was skipped.
        return c.Slaves.Count > 0 ? c : null;
    }

    /// <summary>
    /// Mass centre of every rigid floor slab, found from a <i>static</i> load
    /// run of the model rather than from the geometric centroid of its nodes.
    ///
    /// The static part of the mass source is solved, and each slab's centre is
    /// the position of its nodes weighted by their downward nodal load:
    ///
    ///     x_CM = Σ F_z·x / Σ F_z ,   y_CM = Σ F_z·y / Σ F_z
    ///
    /// A slab that carries no load falls back to the centroid of its nodes.
    /// When the run fails or builds no diaphragms, the centroids of the
    /// non-master diaphragm nodes of the model are returned instead.
    /// </summary>
    public static Dictionary<int, Point3D> CentresOfMass(DrawingModel model)
    {
        var xCm = new Dictionary<int, Point3D>();
        AnalysisResult probe;
        try
        {
            // the static part of the loads that make up the masses
            var staticLoads = ResponseSpectrum.StaticPart(model, ResponseSpectrum.MassSource(model));
            // The probe result supplies both the constraint set built by Build and the assembled
            // load vector FSystem that is read below.
            probe = FrameSolver.Run(model, staticLoads,
                                    new AnalysisOptions { KeepSystem = true, MinPieces = 1 });
        }
        catch (AnalysisException)
        {
            probe = null;
        }
        // A failed run or a model without floors falls back to plain centroids.
        if (probe == null || probe.Constraints == null)
            return CentroidsOnly(model);
        foreach (var d in probe.Constraints.Diaphragms)
        {
            // weighted by the downward nodal load ; a floor that carries none
            // falls back to the centroid of its nodes
            double fzz = 0, mx = 0, my = 0, sx = 0, sy = 0;
            foreach (int i in d.Nodes)
            {
                var p = probe.NodePositions[i];
                // Only downward load counts, and upward load is clipped to zero. For example, −10
                // at x = 0 and −30 at x = 4 give x_CM = 120 / 40 = 3.
                double fz = Math.Max(0.0, -probe.FSystem[6 * i + 2]);
                fzz += fz;
                mx  += fz * p.X;
                my  += fz * p.Y;
                sx  += p.X; sy += p.Y;
            }
            xCm[d.Id] = fzz > 0
                ? new Point3D(mx / fzz, my / fzz, d.Z)
                : new Point3D(sx / d.Nodes.Count, sy / d.Nodes.Count, d.Z);
        }
        return xCm;
    }

    /// <summary>
    /// Unlike Build, this averages every non-master tagged node, including nodes held in-plane and
    /// one-node sets.
    /// </summary>
    private static Dictionary<int, Point3D> CentroidsOnly(DrawingModel model)
    {
        var sum = new Dictionary<int, Point3D>();
        var cnt = new Dictionary<int, int>();
        foreach (var n in model.Nodes)
        {
            if (n.Diaphragm <= 0 || n.DiaphragmMaster) continue;
            sum[n.Diaphragm] = sum.TryGetValue(n.Diaphragm, out var s) ? s + n.Position : n.Position;
            cnt[n.Diaphragm] = cnt.TryGetValue(n.Diaphragm, out int c) ? c + 1 : 1;
        }
        var result = new Dictionary<int, Point3D>();
        foreach (var kv in sum) result[kv.Key] = kv.Value * (1.0 / cnt[kv.Key]);
        return result;
    }

    /// <summary>
    /// Make the node at each slab's mass centre (<see cref="CentresOfMass"/>) its
    /// master and return the number of slabs handled.
    ///
    /// An existing master is moved onto the centre, unless another node already
    /// sits there; then that node takes the flag and the old master is deleted.
    /// A slab without a master gets the node at its centre, or a new node there.
    /// Masters of diaphragms that no longer have a centre are deleted.
    /// </summary>
    public static int PlaceMasters(DrawingModel model)
    {
        // the current master of every diaphragm
        var existing = new Dictionary<int, Node>();
        // If several nodes of a diaphragm are flagged, the last one in model order is taken as its
        // master.
        foreach (var n in model.Nodes)
            if (n.DiaphragmMaster) existing[n.Diaphragm] = n;

        // Centres are computed from the model before any node is moved, added or deleted.
        var centres = CentresOfMass(model);
        var stale = new List<IModelItem>();
        foreach (var kv in existing)
            if (!centres.ContainsKey(kv.Key)) stale.Add(kv.Value);

        int moved = 0;
        // Coincidence with an existing node is tested at the model tolerance, but at no less than
        // 1e-6.
        double tol = Math.Max(1e-6, model.GeometryTolerance);
        foreach (var kv in centres)
        {
            var p = kv.Value;
            var onNode = model.FindNode(p, tol);
            if (existing.TryGetValue(kv.Key, out var mast))
            {
                if (onNode != null && !ReferenceEquals(onNode, mast))
                    // another node sits on the centre: hand the flag over to it
                    // and retire the old master
                    { mast.DiaphragmMaster = false; stale.Add(mast); mast = onNode; }
                else
                    mast.Position = p;      // re-centre an existing master
            }
            else
                mast = onNode ?? model.AddNode(p);

            mast.Diaphragm = kv.Key;
            mast.DiaphragmMaster = true;
            moved++;
        }
        // Deletion waits until after the loop, so FindNode and the master lookups inside the loop
        // still see the unchanged model.
        if (stale.Count > 0) model.Delete(stale);
        // Counts every centre handled, including masters that were only re-flagged in place.
        return moved;
    }

    private static bool InPlaneHeld(Node n)
    {
        // fixed or sprung in x, y or about z
        return n.Fix[0] || n.Fix[1] || n.Fix[5] || n.Spring[0] > 0 || n.Spring[1] > 0 || n.Spring[5] > 0;
    }

    public bool IsSlave(int dof) => Slaves.ContainsKey(dof);

    /// <summary>Build  K' = Tᵀ K T  (dropping the slave rows and columns).</summary>
    internal SparseSym Reduce(SparseSym K)
    {
        // Kr keeps the full size N; slave rows and columns receive no terms and stay empty.
        var Kr = new SparseSym(K.N);
        var one = new KeyValuePair<int, double>[1];
        for (int i = 0; i < K.N; i++)
        {
            // row i expanded into master rows
            KeyValuePair<int, double>[] ti;
            // A free or master DOF maps onto itself with coefficient 1.
            if (!Slaves.TryGetValue(i, out ti)) { one[0] = new KeyValuePair<int, double>(i, 1.0); ti = (KeyValuePair<int, double>[])one.Clone(); }
            foreach (var e in K.Rows[i])
            {
                KeyValuePair<int, double>[] tj;
                // Each entry K_ij adds a_i·a_j·K_ij at every (master of i, master of j) pair. For
                // example, a slave x row contributes to master x with 1 and to master rz with −dy.
                if (!Slaves.TryGetValue(e.Key, out tj)) tj = new[] { new KeyValuePair<int, double>(e.Key, 1.0) };
                foreach (var a in ti)
                    foreach (var b in tj)
                        Kr.Add(a.Key, b.Key, a.Value * b.Value * e.Value);
            }
        }
        return Kr;
    }

    /// <summary>F' = Tᵀ F  (loads acting on slave DOFs are carried by their master).</summary>
    internal double[] Reduce(double[] F)
    {
        // Slave entries are zeroed and their value is moved to the masters. For example, F_x = 5
        // at a slave with dy = 3 adds 5 to master x and −15 to master rz.
        var r = (double[])F.Clone();
        foreach (var kv in Slaves)
        {
            double f = F[kv.Key];
            r[kv.Key] = 0.0;
            if (f == 0.0) continue;
            foreach (var t in kv.Value) r[t.Key] += t.Value * f;
        }
        return r;
    }

    /// <summary>u_slave = Σ a·u_master :  expand a reduced displacement vector back to full size.</summary>
    internal void Expand(double[] u)
    {
        // Slave entries are overwritten in place from master entries, and masters are never
        // slaves, so the visiting order does not matter.
        foreach (var kv in Slaves)
        {
            double s = 0.0;
            foreach (var t in kv.Value) s += t.Value * u[t.Key];
            u[kv.Key] = s;
        }
    }

    /// <summary>
    /// Mass terms after reduction.
    ///
    /// The mass of every slave DOF is moved onto its masters, scaled by the
    /// square of the coefficient with which each master enters the slave
    /// displacement: <c>m′_j = Σ_s a²·m_s</c>.
    /// </summary>
    internal double[] ReduceDiagonal(double[] mass)
    {
        // For example, a slave x mass of 2 with dy = 3 adds 2 to master x and 2·9 = 18 to master
        // rz, and the slave entry is set to zero.
        var m = (double[])mass.Clone();
        foreach (var kv in Slaves)
        {
            m[kv.Key] = 0.0;
            foreach (var t in kv.Value) m[t.Key] += t.Value * t.Value * mass[kv.Key];
        }
        return m;
    }

    /// <summary>Slave DOF → linear combination of independent masters.</summary>
    internal readonly Dictionary<int, KeyValuePair<int, double>[]> Slaves = new();

    /// <summary>One entry per rigid floor that was built.</summary>
    public List<DiaphragmInfo> Diaphragms { get; } = new();
}

/// <summary>A rigid floor slab as it stands after <see cref="DofConstraints.Build"/>.</summary>
public sealed class DiaphragmInfo
{
    /// <summary>
    /// The diaphragm number from the nodes.
    /// </summary>
    public int Id;
    public int Master;            // index into NodePositions
    /// <summary>
    /// Indices into NodePositions of all coupled nodes, master included.
    /// </summary>
    public List<int> Nodes;
    public double Z;              // storey level of the slab
}
