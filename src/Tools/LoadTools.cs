/*
 * Load assignment tools. PointLoadTool sets or adds six nodal force and moment components.
 * DistributedLoadTool gives members a linearly varying line load, stored either as the member's
 * own uniform Wx, Wy, Wz or as a DistributedPatch between two fractions of its length. Each
 * Configure fills a LoadForm.Spec from AssignSettings, shows the dialog, makes the chosen load
 * case active and writes the values back, so later clicks and boxes through AssignTool use them.
 * MemberPointLoadSettings holds the defaults of the member point-load tool.
 */
using System;
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.UI;
using SOLLAVIK.Frame3D.View;

namespace SOLLAVIK.Frame3D.Tools
{
    /// <summary>
    /// Writes AssignSettings.Nodal onto a node's six load components, adding or replacing as
    /// AddNodalLoads says.
    /// </summary>
    public sealed class PointLoadTool : AssignTool
    {
        public PointLoadTool(DrawingCanvas c) : base(c) { }
        public override string Name => "Point load";

        public override string Prompt
        {
            get
            {
                var parts = new List<string>();
                for (int i = 0; i < 6; i++)
                    if (AssignSettings.Nodal[i] != 0)
                        parts.Add(Names[i] + "=" + DisplayUnits.Text(AssignSettings.Nodal[i], i < 3 ? UnitKind.Force : UnitKind.Moment, "0.###"));
                return $"Load case {ActiveCaseName} – point load [{(parts.Count > 0 ? string.Join(", ", parts) : "zero")}"
                    + $"{(AssignSettings.AddNodalLoads ? ", add" : ", replace")}]: click nodes or drag a box. "
                    + "Shift+click / Shift+drag = remove loads. Enter = change values. Right-click / Esc = done.";
            }
        }

        protected override bool OnNodes => true;

        protected override void ApplyTo(IModelItem item)
        {
            var n = (Node)item;
            double[] v = AssignSettings.Nodal;
            // Adding sums onto what the node already has, so two clicks with Fz = -10 give -20;
            // replacing overwrites all six components, zeros included.
            if (AssignSettings.AddNodalLoads) { n.Fx += v[0]; n.Fy += v[1]; n.Fz += v[2]; n.Mx += v[3]; n.My += v[4]; n.Mz += v[5]; }
            else { n.Fx = v[0]; n.Fy = v[1]; n.Fz = v[2]; n.Mx = v[3]; n.My = v[4]; n.Mz = v[5]; }
        }

        protected override void ClearOn(IModelItem item)
        {
            var n = (Node)item;
            // Removal zeroes all six components whatever the add or replace setting is.
            n.Fx = n.Fy = n.Fz = n.Mx = n.My = n.Mz = 0;
        }

        public override bool Configure(System.Windows.Forms.IWin32Window owner, bool applyToSelection)
        {
            // v is the shared settings array itself, so the writes after OK change
            // AssignSettings.Nodal in place.
            double[] v = AssignSettings.Nodal;
            LoadForm.Spec s = NewSpec("Point Load",
                "Nodal forces and moments in global axes (Z is up: Fz negative = downward; moments by the right-hand rule). "
                + "Then click nodes to apply." + (applyToSelection && C.SelectedNodes().Count > 0 ? " It will also be applied to the selected nodes now." : ""));
            s.HeadA = "Force";
            s.RowsA = new[] { "Fx", "Fy", "Fz" };
            s.KindA = UnitKind.Force;
            s.A = new[] { v[0], v[1], v[2] };
            s.TipsA = new[] { "Along global X.", "Along global Y.", "Along global Z (up): negative = downward." };
            s.HeadB = "Moment";
            s.RowsB = new[] { "Mx", "My", "Mz" };
            s.KindB = UnitKind.Moment;
            s.B = new[] { v[3], v[4], v[5] };
            s.TipsB = new[] { "About global X (right-hand rule).", "About global Y (right-hand rule).", "About global Z (right-hand rule)." };
            s.Add = AssignSettings.AddNodalLoads;
            // Cancel leaves the values and the active load case unchanged.
            if (!LoadForm.Ask(owner, s)) return false;
            // The chosen case is made active before ApplyToSelection runs.
            UseLoadCase(s.Case);
            // Form column A maps to indices 0–2 (forces) and column B to 3–5 (moments).
            for (int i = 0; i < 3; i++) { v[i] = s.A[i]; v[i + 3] = s.B[i]; }
            AssignSettings.AddNodalLoads = s.Add;
            if (applyToSelection) ApplyToSelection();
            return true;
        }

        /// <summary>
        /// Same order as AssignSettings.Nodal, so index i labels Nodal[i] in the prompt.
        /// </summary>
        private static readonly string[] Names = { "Fx", "Fy", "Fz", "Mx", "My", "Mz" };
    }

    /// <summary>
    /// Distributed member load, varying linearly from the start value to the end value between two
    /// positions along each member, in global or local axes. A uniform load over the full length is
    /// stored as ordinary member data, anything else as a patch.
    /// </summary>
    public sealed class DistributedLoadTool : AssignTool
    {
        /// <summary>
        /// Counts members passed over since the last Configure; it is only shown in the prompt.
        /// </summary>
        private int _skipped;

        public DistributedLoadTool(DrawingCanvas c) : base(c) { }
        public override string Name => "Distributed load";

        /// <summary>
        /// An end of 0 or less means the member's end; with relative distances an end of 1 or more
        /// does too. E.g. an absolute end of 0 or a relative end of 1 reaches the end, an absolute
        /// end of 3 does not.
        /// </summary>
        private static bool ToEnd => AssignSettings.LoadEnd <= 0
            || (AssignSettings.LoadRelative && AssignSettings.LoadEnd >= 1);

        /// <summary>
        /// Requires equal start and end values, a start at or before 0 and an end that reaches the
        /// member's end; only then can the load stay plain member data.
        /// </summary>
        private static bool IsUniform => AssignSettings.W1 == AssignSettings.W2
            && AssignSettings.LoadStart <= 0 && ToEnd;

        private static string W(Point3D v) => $"({DisplayUnits.Text(v.X, UnitKind.LineLoad, "0.###")}, {DisplayUnits.Text(v.Y, UnitKind.LineLoad, "0.###")}, {DisplayUnits.Text(v.Z, UnitKind.LineLoad, "0.###")})";

        /// <summary>
        /// Relative distances print as a multiple of L, e.g. 0.25 gives "0.25 L".
        /// </summary>
        private static string D(double v) => AssignSettings.LoadRelative ? $"{v:0.###} L" : DisplayUnits.Text(v, UnitKind.Length, "0.###");

        private static string Describe()
        {
            string pat = AssignSettings.W1 == AssignSettings.W2 ? "w=" + W(AssignSettings.W1) : "w=" + W(AssignSettings.W1) + "→" + W(AssignSettings.W2);
            // A negative start is shown as 0, consistent with the clamping in ApplyTo.
            string span = AssignSettings.LoadStart <= 0 && ToEnd
                ? "full length"
                : "from " + D(Math.Max(0, AssignSettings.LoadStart)) + " to " + (ToEnd ? "end" : D(AssignSettings.LoadEnd));
            return $"{pat}, {span}, {AssignSettings.MemberLoadAxes}";
        }

        public override string Prompt
        {
            get
            {
                string text = $"Load case {ActiveCaseName} – distributed load [{Describe()}"
                    + $"{(AssignSettings.AddMemberLoads ? ", add" : ", replace")}]: click members or drag a box. "
                    + "Shift+click / Shift+drag = remove. Enter = change values. Right-click / Esc = done.";
                text += _skipped > 0 ? $"  ({_skipped} member(s) shorter than the start distance were skipped.)" : "";
                return text;
            }
        }

        protected override bool OnNodes => false;

        protected override void ApplyTo(IModelItem item)
        {
            var m = (Member)item;
            // Replace mode clears both the uniform values and all patches first, so afterwards the
            // member carries only this load.
            if (!AssignSettings.AddMemberLoads) { m.Wx = m.Wy = m.Wz = 0; m.PatchesForWrite().Clear(); }

            Point3D a = AssignSettings.W1, b = AssignSettings.W2;

            // A uniform full-length load stays ordinary member data rather than a patch.
            if (IsUniform)
            {
                // All-zero uniform values count as empty, so the axes are taken from the settings.
                if (m.Wx == 0 && m.Wy == 0 && m.Wz == 0)
                {
                    // Fresh member: store the load together with its axes.
                    m.Wx = a.X; m.Wy = a.Y; m.Wz = a.Z;
                    m.LoadAxes = AssignSettings.MemberLoadAxes;
                    return;
                }
                // With the same axes the load is added to the uniform values. With different axes
                // it falls through and is stored as a full-length patch from 0 to 1, since the
                // uniform values have only one axis setting.
                if (m.LoadAxes == AssignSettings.MemberLoadAxes)
                {
                    m.Wx += a.X; m.Wy += a.Y; m.Wz += a.Z;
                    return;
                }
            }

            double len = m.Length;
            double t0, t1;
            if (AssignSettings.LoadRelative)
            {
                // Relative fractions are clamped to 0–1; e.g. a start of -0.2 becomes 0.
                t0 = Math.Clamp(AssignSettings.LoadStart, 0, 1);
                t1 = ToEnd ? 1 : Math.Clamp(AssignSettings.LoadEnd, 0, 1);
            }
            else
            {
                // An absolute start at or beyond the length, within a relative margin of 1e-9,
                // leaves nothing to load. The member is counted as skipped and gets no load, apart
                // from the clearing done in replace mode.
                if (AssignSettings.LoadStart >= len * 0.999999999) { _skipped++; return; }
                // A zero-length member gets the span 0 to 1.
                t0 = len > 0 ? Math.Clamp(AssignSettings.LoadStart / len, 0, 1) : 0;
                // E.g. with length 4, start 1 and end 3 give t0 = 0.25 and t1 = 0.75; an end of 6
                // clamps t1 to 1.
                t1 = ToEnd || len <= 0 ? 1 : Math.Clamp(AssignSettings.LoadEnd / len, 0, 1);
            }
            // An empty or reversed span after clamping, e.g. relative start 0.8 and end 0.5, is
            // skipped.
            if (t1 - t0 <= 1e-12) { _skipped++; return; }

            // An end beyond the member: the end value becomes the load's value where the member ends.
            if (!AssignSettings.LoadRelative && !ToEnd && AssignSettings.LoadEnd > len && AssignSettings.LoadEnd > AssignSettings.LoadStart)
            {
                // full is the share of the entered span that lies on the member, and b is
                // interpolated to it. E.g. length 4, start 1, end 5, w1 = -10, w2 = -2: full =
                // 3/4, b = -10 + 8·0.75 = -4, loaded from t0 = 0.25 to t1 = 1.
                double full = (len - AssignSettings.LoadStart) / (AssignSettings.LoadEnd - AssignSettings.LoadStart);
                b = a + (b - a) * full;
            }

            // Each patch stores its own start and end fractions and its own axes, so patches in
            // different axes can sit on one member.
            m.PatchesForWrite().Add(new DistributedPatch { Start = t0, End = t1,
                Wx1 = a.X, Wy1 = a.Y, Wz1 = a.Z, Wx2 = b.X, Wy2 = b.Y, Wz2 = b.Z,
                Axes = AssignSettings.MemberLoadAxes });
        }

        protected override void ClearOn(IModelItem item)
        {
            var m = (Member)item;
            // Removal clears both the uniform values and every patch.
            m.Wx = m.Wy = m.Wz = 0;
            m.PatchesForWrite().Clear();
        }

        /// <summary>
        /// Asks for the load values, the start/end positions and the axes; applies to the selection if asked.
        /// </summary>
        public override bool Configure(System.Windows.Forms.IWin32Window owner, bool applyToSelection)
        {
            // Reset every time the dialog opens, even if it is then cancelled.
            _skipped = 0;

            Point3D a = AssignSettings.W1, b = AssignSettings.W2;
            LoadForm.Spec s = NewSpec("Distributed Load", "Load per unit length, varying linearly from the start "
                + "value to the end value (equal values = uniform; one of them 0 = triangular). Global axes: wz "
                + "negative = downward. Local axes: wx along the member (start→end), wy along local y (the section's "
                + "depth direction), wz along local z. Distances are measured from the member's start node along "
                + "its length; end distance 0 = to the end of the member."
                + (applyToSelection && C.SelectedMembers().Count > 0 ? " It will also be applied to the selected members now." : ""));

            s.HeadA = "At Start";
            s.RowsA = new[] { "wx", "wy", "wz" };
            s.KindA = UnitKind.LineLoad;
            s.A = new[] { a.X, a.Y, a.Z };
            s.TipsA = new[] { "Along x: global X, or along the member with Local Axes.", "Along y: global Y, or the section's local y.", "Along z: global Z (negative = downward), or the section's local z." };
            s.HeadB = "At End";
            s.RowsB = new[] { "wx", "wy", "wz" };
            s.KindB = UnitKind.LineLoad;
            s.B = new[] { b.X, b.Y, b.Z };
            s.TipsB = new[] { "Equal to the start = uniform; 0 at one end = triangular.", null, null };

            s.ShowPosition = true;
            s.ShowEnd = true;
            s.Start = AssignSettings.LoadStart;
            s.End = AssignSettings.LoadEnd;
            s.Relative = AssignSettings.LoadRelative;
            s.StartTip = "From the member's start, along its length.";
            s.EndTip = "Measured from the start; 0 = to the end of the member.";
            s.RelativeTip = "Distances as fractions of the length: 0 = start, 1 = end, 0.5 = midspan.";

            s.ShowLocal = true;
            s.Local = AssignSettings.MemberLoadAxes == LoadAxes.Local;
            s.Add = AssignSettings.AddMemberLoads;

            // Relative values above 1 are rejected. A set end that is not the relative end must
            // lie beyond the start. E.g. absolute start 2 with end 2 is rejected, end 0 is
            // accepted, and a relative end of exactly 1 is accepted as the member's end.
            s.Validate = t => t.Relative && (t.Start > 1 || t.End > 1) ? "Fractions must be between 0 and 1 (end 0 = to the end of the member)."
                : t.End > 0 && !(t.Relative && t.End >= 1) && t.End <= t.Start ? "The end distance must be larger than the start distance (or 0 = to the end)."
                : null;

            if (!LoadForm.Ask(owner, s)) return false;
            UseLoadCase(s.Case);
            AssignSettings.W1 = new Point3D(s.A[0], s.A[1], s.A[2]);
            AssignSettings.W2 = new Point3D(s.B[0], s.B[1], s.B[2]);
            AssignSettings.LoadStart = s.Start;
            AssignSettings.LoadEnd = s.End;
            AssignSettings.LoadRelative = s.Relative;
            // The Local check box maps directly to the axes stored with later loads.
            AssignSettings.MemberLoadAxes = s.Local ? LoadAxes.Local : LoadAxes.Global;
            AssignSettings.AddMemberLoads = s.Add;
            if (applyToSelection) ApplyToSelection();
            return true;
        }
    }

    /// <summary>The member point-load tool's own settings: at-click mode, value, distance and local/global axes.</summary>
    public static class MemberPointLoadSettings
    {
        /// <summary>
        /// When true, the load goes at the exact clicked position instead of Distance.
        /// </summary>
        public static bool AtClick { get; set; }                    // exact click position instead of a distance
        /// <summary>
        /// The array is get-only but its elements are writable, so the settings are changed in
        /// place.
        /// </summary>
        public static double[] Values { get; } = { 0, 0, -10, 0, 0, 0 };
        /// <summary>
        /// With Relative on, the default 0.5 is half the member's length.
        /// </summary>
        public static double Distance { get; set; } = 0.5;          // distance from the start node
        public static bool Relative { get; set; } = true;           // distance taken as a fraction of the member length
        public static LoadAxes Axes { get; set; } = LoadAxes.Global;
        public static bool Add { get; set; } = true;
    }
}
