/*
 * Edits member end releases and springs from two option sets, one for each end, kept in the tool
 * and changed in place by the release dialog. A box selection writes both option sets to each
 * member. A click works on one end only: it finds the clicked position along the member, picks the
 * nearer end, and toggles that end between the option pattern and no release. Shift+click goes
 * through ClearOn and removes every release and spring from the member.
 */
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.UI;

namespace SOLLAVIK.Frame3D.Tools
{
    /// <summary>Assigns end releases (and optional springs) to frame members. A single click near a member end toggles a release at that end; box-selecting sets both ends.</summary>
    public sealed class ReleaseTool : AssignTool
    {
        /// <summary>
        /// Display names of the six freedoms; the index i in every release and spring array follows
        /// this order.
        /// </summary>
        static readonly string[] Names = { "N", "Vy", "Vz", "T", "My", "Mz" };
        /// <summary>
        /// Index 0 holds the start-end options and 1 the end-end options; both start with My and Mz
        /// released, which is a moment hinge.
        /// </summary>
        readonly bool[][] _rel = { new[] { false, false, false, false, true, true }, new[] { false, false, false, false, true, true } };
        /// <summary>
        /// Spring stiffness for each freedom, also by end; 0 means a full release.
        /// </summary>
        readonly double[][] _k = { new double[6], new double[6] };

        public ReleaseTool(DrawingCanvas c) : base(c) { }
        public override string Name { get { return "Release"; } }

        string DofText(int e)
        {
            List<string> on = new List<string>();
            for (int i = 0; i < 6; i++)
                if (_rel[e][i])
                    on.Add(Names[i] + (_k[e][i] > 0 ? "(k)" : ""));
            return on.Count > 0 ? string.Join(" ", on.ToArray()) : "none";
        }

        public override string Prompt
        { get { return string.Format("Member release [start: {0} | end: {1}] (k = spring): click a member near one of its ends to toggle the release there. ", DofText(0), DofText(1))
                    + "Box = set both ends. Shift+click = remove all releases. Enter = options. Right-click / Esc = done."; } }

        protected override bool OnNodes { get { return false; } }

        bool Has(int e, bool[] rel, double[] spr)
        {
            for (int i = 0; i < 6; i++)
            {
                // A freedom that is not released in the options counts as stiffness 0, whatever
                // value k holds.
                double k = _rel[e][i] ? _k[e][i] : 0;
                // The end matches only if every freedom matches the pattern Set would write; for
                // example My released with k = 500 needs release false and spring 500.
                if (rel[i] != (_rel[e][i] && k <= 0) || spr[i] != k)
                    return false;
            }
            return true;
        }

        void Set(int e, bool[] rel, double[] spr, bool on)
        {
            for (int i = 0; i < 6; i++)
            {
                // Off clears the freedom. On writes a full release when k is 0 or less, or a
                // spring of value k with the release flag cleared, so a freedom never has both.
                bool release = on && _rel[e][i];
                double k = release ? _k[e][i] : 0;
                rel[i] = release && k <= 0;
                spr[i] = k;
            }
        }

        protected override void ApplyTo(IModelItem item)
        {
            Member m = (Member)item;
            // Box selection, or no click position, sets both ends from their own option sets.
            if (IsBoxOperation || ClickScreen == null)
            {
                Set(0, m.ReleaseI, m.SpringI, true);
                Set(1, m.ReleaseJ, m.SpringJ, true);
                return;
            }

            MemberHit h = C.MemberAt(ClickScreen.Value, null);
            // If the hit is missing or lands on another member, the fraction falls back to 0 and
            // the start end is used.
            double t = h != null && h.Member == m ? h.Fraction : 0.0;
            // Fraction along the member: 0.5 or less means the start, so a click exactly at
            // mid-length goes to the start.
            int e = t <= 0.5 ? 0 : 1;
            bool[] rel = e == 0 ? m.ReleaseI : m.ReleaseJ;
            double[] spr = e == 0 ? m.SpringI : m.SpringJ;
            // If the end already matches the options it is cleared; otherwise the options are
            // applied.
            Set(e, rel, spr, !Has(e, rel, spr)); // toggle
        }

        protected override void ClearOn(IModelItem item)
        {
            Member m = (Member)item;
            // Both ends lose every release and spring; the tool's options are not touched.
            for (int i = 0; i < 6; i++)
            {
                m.ReleaseI[i] = m.ReleaseJ[i] = false;
                m.SpringI[i] = m.SpringJ[i] = 0.0;
            }
        }

        public override bool Configure(System.Windows.Forms.IWin32Window owner, bool applyToSelection)
        {
            bool any = C.SelectedMembers().Count > 0;
            string note = "A release means the member transfers no force of that kind at that end (local axes): My and Mz together make a moment hinge; add T for a ball joint. "
                + "Do not release the same force at both ends unless something else holds the member. "
                + "These options are used for box selection" + (any ? " and are applied to the selected members now" : "") + ". " +
                "A single click near a member end toggles that end. " +
                "Stiffness: 0 = full release; a value > 0 gives partial fixity (a spring instead of the release). " +
                "Springs can also be set in Springs (Analysis tab).";
            // The dialog edits the four option arrays in place; a false result cancels activation
            // and leaves the members unchanged.
            if (!ReleaseForm.Ask(owner, note, _rel[0], _k[0], _rel[1], _k[1]))
                return false;
            // Members selected before the tool started receive the new options right away.
            if (applyToSelection)
                ApplyToSelection();
            return true;
        }
    }
}
