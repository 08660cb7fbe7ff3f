/*
 * Runs a modal springs dialog for a node and member selection. Setup copies the selection and
 * fills each box with the shared stiffness in display units, or leaves it blank and tags it
 * "mixed" when the values differ. On OK every box is read and validated before any model object is
 * touched. Only then are the springs written, and a positive value clears the matching fixity or
 * release. Setup must run before the dialog is shown; without it both lists stay empty and OK
 * changes nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI
{
    /// <summary>
    /// Stiffness of the elastic restraints (spring supports) of the selected nodes and member ends. 0 = no spring in that direction; empty keeps the different values of the selection.
    /// </summary>
    public partial class SpringsForm : Form
    {
        /// <summary>
        /// Box d drives DOF d of Node.Spring and Node.Fix: 0–2 are translations in force units and
        /// 3–5 are rotations in moment units.
        /// </summary>
        private readonly TextBox[] _nodeBox;
        private readonly TextBox[] _memberBox;
        private List<Node> _nodes = new List<Node>();
        private List<Member> _members = new List<Member>();
        // which end rotation (0-based DOF) each member box drives
        private static readonly int[] MemberDof = { 4, 5, 4, 5 };

        public SpringsForm()
        {
            InitializeComponent();
            _nodeBox = new[] { txtKx, txtKy, txtKz, txtKrx, txtKry, txtKrz };
            _memberBox = new[] { txtStartMy, txtStartMz, txtEndMy, txtEndMz };
            var fU = DisplayUnits.Sym(UnitKind.LineLoad);
            var rU = DisplayUnits.Sym(UnitKind.Moment) + "/rad";
            var nodeUnits = new[] { lblKxUnit, lblKyUnit, lblKzUnit, lblKrxUnit, lblKryUnit, lblKrzUnit };
            // The first three node boxes are translational, so they get the force-per-length symbol; the rest
            // get moment per radian.
            for (int k = 0; k < nodeUnits.Length; k++) nodeUnits[k].Text = k < 3 ? fU : rU;
            foreach (var l in new[] { lblStartMyUnit, lblStartMzUnit, lblEndMyUnit, lblEndMzUnit }) l.Text = rU;
            FormHelp.Attach(this, lblNote, false);
        }

        public void Setup(IEnumerable<Node> nodes, IEnumerable<Member> members)
        {
            _nodes = new List<Node>(nodes);
            _members = new List<Member>(members);

            var nIds = new List<int>();
            var mIds = new List<int>();
            foreach (var n in _nodes) nIds.Add(n.Id);
            foreach (var m in _members) mIds.Add(m.Id);

            grpNodes.Enabled = _nodes.Count > 0;
            grpNodes.Text = _nodes.Count > 0
                ? $"Spring supports – {_nodes.Count} selected node(s): {Ids(nIds)}"
                : "Spring supports – no node selected";
            for (int d = 0; d < 6; d++)
            {
                var vals = new List<double>();
                // A fixed direction counts as 0, because a fixity is not a spring; for example, a
                // node fixed in Z with Spring[2] = 500 contributes 0.
                foreach (var n in _nodes) vals.Add(n.Fix[d] ? 0 : n.Spring[d]);
                Fill(_nodeBox[d], vals, d < 3 ? UnitKind.LineLoad : UnitKind.Moment);
            }

            grpMembers.Enabled = _members.Count > 0;
            grpMembers.Text = _members.Count > 0
                ? $"Semi-rigid member ends – {_members.Count} selected member(s): {Ids(mIds)}"
                : "Semi-rigid member ends – no member selected";
            for (int b = 0; b < 4; b++)
            {
                var vals = new List<double>();
                foreach (var m in _members)
                {
                    var springs = b < 2 ? m.SpringI : m.SpringJ;
                    var rel = b < 2 ? m.ReleaseI : m.ReleaseJ;
                    // A released end rotation counts as 0 in the same way a fixed node direction
                    // does.
                    vals.Add(rel[MemberDof[b]] ? 0 : springs[MemberDof[b]]);
                }
                Fill(_memberBox[b], vals, UnitKind.Moment);
            }
        }

        /// <summary>
        /// Sorts a copy, so the caller's list keeps its order; with 10 ids only the first 8 are
        /// listed, followed by "…".
        /// </summary>
        private static string Ids(List<int> ids)
        {
            var s = new List<int>(ids);
            s.Sort();
            return s.Count <= 8 ? string.Join(", ", s)
                                : string.Join(", ", s.GetRange(0, 8)) + " …";
        }

        /// <summary>
        /// Values are compared for exact equality. An empty selection gives no distinct values, so
        /// the box stays blank and tagged "mixed", and Read later returns null for it.
        /// </summary>
        private static void Fill(TextBox box, List<double> values, UnitKind k)
        {
            var distinct = new List<double>();
            foreach (var v in values) if (!distinct.Contains(v)) distinct.Add(v);
            box.Text = distinct.Count == 1
                ? DisplayUnits.Out(distinct[0], k).ToString("0.######", System.Globalization.CultureInfo.CurrentCulture)
                : "";
            box.Tag = distinct.Count == 1 ? null : "mixed";
        }

        /// <summary>
        /// Returns null to keep the current values, NaN for bad input, otherwise the stiffness in
        /// model units. A blank box that was not mixed returns 0, so clearing a shared value
        /// removes that spring. Current culture is tried before invariant culture.
        /// </summary>
        private static double? Read(TextBox box, UnitKind k)
        {
            var t = box.Text.Trim();
            if (t.Length == 0) return box.Tag == null ? 0.0 : (double?)null;
            if (double.TryParse(t, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out var v)
                || double.TryParse(t, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v))
                return v >= 0 ? DisplayUnits.In(v, k) : double.NaN; // stiffness ≥ 0; 0 = no spring
            return double.NaN;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // read & validate first, so a bad value leaves nothing half-changed
            var nv = new double?[6];
            var mv = new double?[4];
            for (int d = 0; d < 6; d++)
                if (!TryRead(_nodeBox[d], _nodes.Count > 0, d < 3 ? UnitKind.LineLoad : UnitKind.Moment, out nv[d])) return;
            for (int b = 0; b < 4; b++)
                if (!TryRead(_memberBox[b], _members.Count > 0, UnitKind.Moment, out mv[b])) return;

            foreach (var n in _nodes)
                for (int d = 0; d < 6; d++)
                    if (nv[d].HasValue)
                    {
                        n.Spring[d] = nv[d].Value;
                        // A zero never sets Fix back, so entering 0 on a fixed direction leaves
                        // that direction fixed.
                        if (nv[d].Value > 0) n.Fix[d] = false; // a spring replaces the fixity
                    }
            foreach (var m in _members)
            {
                for (int b = 0; b < 4; b++)
                {
                    if (!mv[b].HasValue) continue;
                    var springs = b < 2 ? m.SpringI : m.SpringJ;
                    var rel = b < 2 ? m.ReleaseI : m.ReleaseJ;
                    springs[MemberDof[b]] = mv[b].Value;
                    if (mv[b].Value > 0) rel[MemberDof[b]] = false; // a spring replaces the hinge (release)
                }
            }
            // Setting DialogResult closes the modal dialog, which happens only after every box
            // passed validation.
            DialogResult = DialogResult.OK;
        }

        private bool TryRead(TextBox b, bool used, UnitKind k, out double? value)
        {
            // A group with nothing selected is not parsed, so a leftover value in its boxes can
            // never block OK.
            value = used ? Read(b, k) : (double?)null;
            // Null (keep) and any non-NaN number both pass; only NaN shows the warning and puts
            // the focus back on the faulty box.
            if (value == null || !double.IsNaN(value.Value)) return true;
            MessageBox.Show(this, "Type a stiffness ≥ 0 (0 = no spring), or leave the box empty to keep different values.",
                Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            b.Focus();
            b.SelectAll();
            return false;
        }
    }
}
