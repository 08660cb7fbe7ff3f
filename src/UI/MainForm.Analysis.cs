/*
 * Runs the main window's analysis commands: equivalent lateral seismic loads, member end offsets,
 * rigid floor diaphragms, moving-load influence lines and the full analysis of all load cases and
 * combinations. Each editing command takes an undo snapshot before it changes the model and passes
 * that snapshot to EndChange afterwards, so the whole command undoes as one step. The long-running
 * commands show a wait cursor and report progress through BeginProgress, SetProgress and
 * ProgressText, and they always reach EndProgress in a finally block. The load case combo and its
 * change handler keep the model's active load case and the combo's selection in step, with the
 * _syncingCombos flag blocking the handler while the combo is refilled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.View;

namespace SOLLAVIK.Frame3D.UI
{
    public partial class MainForm
    {
        /// <summary>
        /// Generates the equivalent lateral force load cases after the user edits a copy of the
        /// seismic data. The model's seismic data are replaced only after the dialog is confirmed,
        /// and they are rolled back if generation fails.
        /// </summary>
        private void RunElf()
        {
            var canvas = Canvas;
            if (canvas == null) return;
            DrawingModel m = canvas.Model;
            // Works on a clone so that cancelling the dialog leaves the model's seismic data
            // untouched.
            var seismic = m.Seismic.Clone();
            // ids and refs are parallel lists for the dialog. In refs, 0 stands for all dead load
            // cases, a positive value is a load case Id and a negative value is a combination Id,
            // so the two kinds of Id never collide.
            var ids = new List<string> { "All Dead Load Cases (D)" };
            var refs = new List<int> { 0 };
            // Response-spectrum cases and cases carrying the ELF description are not offered, so
            // the generator's own earlier output is never listed as a source.
            foreach (LoadCase lc in m.LoadCases)
                if (lc.Spectrum == SpectrumDirection.None && lc.Description != "Equivalent lateral force (ASCE 7-22 §12.8)")
                {
                    ids.Add("Load Case " + lc.Name);
                    refs.Add(lc.Id);
                }
            foreach (LoadCombination c in m.Combinations)
            {
                ids.Add(c.Label(m.LoadCases));
                refs.Add(-c.Id);
            }
            // Passed by ref, so the dialog can switch accidental torsion off; it starts checked.
            bool accidental = true;
            if (!ElfForm.Ask(this, "V = Cs·W with Cs of Eq. 12.8-2 to 12.8-6 and T = Ta = Ct·hn^x, or the modal period limited to Cu·Ta. " +
                    "The level forces Fx = Cvx·V (k = 1 … 2) go to the diaphragm master (centre of mass) where a level has a rigid diaphragm, otherwise to the level's nodes in proportion to their mass. " +
                    "Load cases ELF X and ELF Y are made (with accidental torsion: X+e, X−e, Y+e, Y−e); the combinations use each with + and −. " +
                    "The seismic data are shared with Analysis → Spectrum.", seismic, ids, refs, ref accidental)) return;
            // Snapshot taken before m.Seismic is overwritten, so the catch block can restore the
            // complete previous model with LoadJson.
            string before = canvas.Undo.Snapshot();
            m.Seismic = seismic;
            ElfResult res;
            try
            {
                Cursor = Cursors.WaitCursor;
                Progress("ELF: the seismic weight …");
                res = EquivalentLateralForce.Generate(m, accidental, Progress);
            }
            catch (AnalysisException ex)
            {
                // Restores the model from the snapshot. This undoes both the new seismic data and
                // anything Generate changed before it threw, and EndChange is never reached.
                m.LoadJson(before);
                MessageBox.Show(this, ex.Message, "Equivalent Lateral Force (ASCE 7-22)", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            {
                EndProgress();
                Cursor = Cursors.Default;
            }
            // Registers the change only after success, so a failed run leaves no undo entry.
            EndChange(canvas, before);
            RefreshLoadCaseCombo();
            ShowReport("Equivalent Lateral Force (ASCE 7-22)", res.Report);
            promptLabel.Text = $"ELF: V = {res.V[0]:0.#} kN (X), {res.V[1]:0.#} kN (Y), W = {res.W:0.#} kN; load cases " +
                string.Join(", ", res.Cases.ConvertAll(x => x.Name)) +
                $"; largest drift ratio {res.MaxDriftRatio:0.####}.";
            promptLabel.Text += " Generate the combinations to use them in the design.";
            // Offers to build combinations only when no existing combination has a term that uses
            // one of the new ELF cases.
            if (!m.Combinations.Exists(k => k.Terms.Exists(t => res.Cases.Exists(x => x.Id == t.CaseId)))) OfferCombinations(canvas);
        }

        /// <summary>
        /// Sets end offsets and the rigid-zone factor on the selected members, or on every member
        /// when nothing is selected.
        /// </summary>
        private void AssignEndOffsets()
        {
            var canvas = Canvas;
            if (canvas == null) return;
            DrawingModel m = canvas.Model;
            List<Member> sel = canvas.SelectedMembers();
            List<Member> targets = sel.Count > 0 ? sel : m.Members();
            if (targets.Count == 0) { MessageBox.Show(this, "There are no members.", "End offsets and rigid end zones"); return; }
            EndOffsetsForm.OffsetMode mode;
            double offI, offJ, factor;
            using (var f = new EndOffsetsForm())
            {
                // The dialog is pre-filled from the first target member only. When the targets
                // differ, the values shown are just that member's values.
                f.Setup(sel.Count > 0 ? $"The {sel.Count} selected member(s)" : $"All {targets.Count} members (select members first to change only those)",
                    targets[0].EndOffsetI, targets[0].EndOffsetJ, targets[0].RigidZoneFactor);
                if (f.ShowDialog(this) != DialogResult.OK) return;
                mode = f.Mode; offI = f.OffsetI; offJ = f.OffsetJ; factor = f.RigidFactor;
            }
            string before = canvas.Undo.Snapshot();
            int assigned = 0;
            switch (mode)
            {
                case EndOffsetsForm.OffsetMode.FromConnected:
                    // Offsets are derived from the connected members, and the helper returns how
                    // many ends received one.
                    assigned = EndOffsets.Assign(m, targets, factor);
                    break;
                case EndOffsetsForm.OffsetMode.Typed:
                    foreach (Member mb in targets)
                    {
                        mb.EndOffsetI = offI; mb.EndOffsetJ = offJ; mb.RigidZoneFactor = factor;
                        if (offI > 0) assigned++;
                        if (offJ > 0) assigned++;
                    }
                    break;
                default:
                    // Removing offsets clears both lengths but keeps each member's
                    // RigidZoneFactor.
                    foreach (Member mb in targets) { mb.EndOffsetI = 0; mb.EndOffsetJ = 0; }
                    break;
            }
            EndChange(canvas, before);
            UpdatePropertyGrid();
            promptLabel.Text = mode == EndOffsetsForm.OffsetMode.None
                ? $"End offsets removed from {targets.Count} member(s)."
                : $"End offsets at {assigned} member end(s), rigid-zone factor {factor:0.##} – drawn as thick orange ends. F5 analyses with them.";
        }

        /// <summary>
        /// Creates or removes rigid diaphragm numbers on nodes, then deletes master nodes that are
        /// no longer needed and places masters again through DofConstraints.PlaceMasters.
        /// </summary>
        private void AssignDiaphragms()
        {
            var canvas = Canvas;
            if (canvas == null) return;
            DrawingModel m = canvas.Model;
            List<Node> sel = canvas.SelectedNodes();
            // The default choice is the selected-nodes option when anything is selected, otherwise
            // the every-level option. A null result means the dialog was cancelled.
            int? c = ChoiceDialog.Show(this, "Rigid diaphragms",
                "Rigid floor diaphragm (ASCE 7-22 §12.3.1): the nodes of a floor move together in plan (Ux, Uy, Rz) while the floor can still bend. " +
                "Use it for concrete slabs and concrete-filled metal deck; leave flexible floors (untopped deck, wood) without one. " +
                "Supported nodes are left out. Nodes inside the floor (beam pieces, slab mesh) at the same height are tied too.",
                new[]
                {
                    "One rigid diaphragm at every floor level (every height above the supports)",
                    $"One rigid diaphragm for the selected nodes ({sel.Count} selected)",
                    $"Remove the diaphragm of the selected nodes ({sel.Count} selected)",
                    "Remove all diaphragms",
                    "Move the master nodes to the centre of mass now (after changing loads or the mass source)"
                }, sel.Count > 0 ? 1 : 0);
            if (c == null) return;
            string before = canvas.Undo.Snapshot();
            int n = 0;
            switch (c.Value)
            {
                case 0:
                {
                    // The reference height is the lowest supported node. With no supports at all,
                    // the lowest node of the model is used instead.
                    double zSupport = double.MaxValue;
                    foreach (Node x in m.Nodes) if (x.HasSupport) zSupport = Math.Min(zSupport, x.Position.Z);
                    if (zSupport == double.MaxValue) foreach (Node x in m.Nodes) zSupport = Math.Min(zSupport, x.Position.Z);
                    var levels = new List<double>();
                    // Collects distinct heights above the reference with a 0.001 tolerance. The
                    // first height found stands for its group, so nodes at 3.0 and 3.0005 form one
                    // level at 3.0.
                    foreach (Node x in m.Nodes) if (x.Position.Z > zSupport + 0.001 && !levels.Exists(z => Math.Abs(z - x.Position.Z) <= 0.001)) levels.Add(x.Position.Z);
                    levels.Sort();
                    // Every node's diaphragm number is cleared first, so this option replaces any
                    // earlier assignment.
                    foreach (Node x in m.Nodes) x.Diaphragm = 0;
                    for (int l = 0; l < levels.Count; l++)
                    {
                        int count = 0;
                        foreach (Node x in m.Nodes) if (Math.Abs(x.Position.Z - levels[l]) <= 0.001 && !x.HasSupport) count++;
                        // A level with fewer than two unsupported nodes gets no diaphragm. Numbers
                        // stay consecutive: with levels at 3 m (4 free nodes), 6 m (1 node) and 9
                        // m (4 nodes), the diaphragms are 1 at 3 m and 2 at 9 m.
                        if (count < 2) continue;
                        n++;
                        foreach (Node x in m.Nodes) if (Math.Abs(x.Position.Z - levels[l]) <= 0.001 && !x.HasSupport) x.Diaphragm = n;
                    }
                    break;
                }
                case 1:
                    // Returning here, after the snapshot but before any change, leaves the model
                    // and the undo history as they were.
                    if (sel.Count < 2) { MessageBox.Show(this, "Select at least two nodes of the floor first.", "Rigid diaphragms"); return; }
                    int next = 1;
                    // The new number is one above the largest number in use, and at least 1, so an
                    // existing diaphragm is never merged with the selection.
                    foreach (Node x in m.Nodes) next = Math.Max(next, x.Diaphragm + 1);
                    foreach (Node x in sel) x.Diaphragm = next;
                    n = 1;
                    break;
                case 2:
                    foreach (Node x in sel) x.Diaphragm = 0;
                    break;
                case 3:
                    foreach (Node x in m.Nodes) x.Diaphragm = 0;
                    break;
            }
            // masters whose diaphragm was removed
            var used = new HashSet<Node>();
            // Collects every node that some entity uses. A master that loses its diaphragm is
            // deleted only if nothing references it and it carries no support.
            foreach (Entity e in m.Entities)
                foreach (Node x in e.Nodes) used.Add(x);
            var dead = new List<IModelItem>();
            foreach (Node x in m.Nodes)
                if (x.DiaphragmMaster && x.Diaphragm <= 0)
                {
                    x.DiaphragmMaster = false;
                    if (!used.Contains(x) && !x.HasSupport) dead.Add(x);
                }
            // Option 4 changes no numbers and only reaches this cleanup and the master placement
            // below.
            if (dead.Count > 0) m.Delete(dead);
            int floors;
            Cursor = Cursors.WaitCursor;
            // PlaceMasters returns the number of diaphragms that now have a master node; zero
            // selects the "removed" message.
            try { floors = DofConstraints.PlaceMasters(m); }
            finally { Cursor = Cursors.Default; }
            EndChange(canvas, before);
            canvas.Invalidate();
            promptLabel.Text = floors == 0 ? "Diaphragms removed."
                : $"{floors} rigid diaphragm(s), each with a master node at its centre of mass (⊕, labelled D1, D2 …). " +
                  "Loads on a master act on the whole floor; its displacement is the floor's movement. F5 analyses with them.";
        }

        /// <summary>
        /// Acts as a toggle. When an influence line is already shown it is cleared; otherwise the
        /// selected members must form one chain, and a response is requested and computed.
        /// </summary>
        private void RunInfluence()
        {
            var canvas = Canvas;
            if (canvas == null) return;
            if (canvas.Influence != null) { canvas.Influence = null; canvas.Invalidate(); RefreshRibbon(); promptLabel.Text = "Influence line cleared."; return; }
            DrawingModel m = canvas.Model;
            List<Member> selMembers = canvas.SelectedMembers();
            if (selMembers.Count == 0) { MessageBox.Show(this, "Select the members the load moves along (one connected chain, e.g. the beams of a bridge deck or a girder line), " +
                "then click Influence again.\n\nTo select a support node for a reaction influence line, select it together with the members.", "Influence Line", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            // Chain returns null when the members branch, form a loop or are not connected end to
            // end. In that case the user is warned and nothing is computed.
            List<ChainMember> chain = InfluenceLine.Chain(selMembers);
            if (chain == null) { MessageBox.Show(this, "The selected members do not form one chain (connected end to end, without branches or a closed loop). Select a single line of members.", "Influence Line", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }

            Node? support = null;
            // A selected node with a support or a spring is preferred. Otherwise the first
            // supported node of the model becomes the default reaction node, and it stays null if
            // the model has no supports.
            foreach (Node x in canvas.SelectedNodes()) if (x.HasSupport || x.HasSpring) { support = x; break; }
            if (support == null) foreach (Node x in m.Nodes) if (x.HasSupport) { support = x; break; }

            // The default response kind depends on whether the default support node is among the
            // selected nodes.
            int kindDefault = canvas.SelectedNodes().Exists(n => n == support) ? 8 : 5;
            double[] ask;
            using (var f2 = new InfluenceForm())
                ask = f2.Ask(this, "The unit load (downward, −Z) moves along " + chain.Count +
                    " member(s) from node " + (chain[0].Forward ? chain[0].M.N1.Id : chain[0].M.N2.Id) + ". " +
                    "Response: a member force at a point (member and position) or a support reaction (node). Leave the axle loads 0 for the influence line alone.",
                    new[] { kindDefault, chain[0].M.Id, 0.5, support != null ? support.Id : 1, 0, 0, 0, 4.3, 4.3, 0 });
            if (ask == null) return;
            var target = new InfluenceTarget();
            int kind = (int)ask[0];
            // Kinds below 6 are cast directly to EndForce, so that enum's values 0 to 5 must stay
            // in the same order. Kinds 6 and above select reaction component kind − 6.
            if (kind < 6)
            {
                Member? tm = m.Members().Find(x => x.Id == (int)ask[1]);
                if (tm == null) { MessageBox.Show(this, $"There is no member {(int)ask[1]}.", "Influence Line", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
                target.Member = tm; target.Fraction = ask[2]; target.Force = (EndForce)kind;
            }
            else
            {
                Node? reactionNode = null;
                // The loop does not stop at the first match, so if node Ids were ever duplicated
                // the last matching node would be used.
                foreach (Node x in m.Nodes) if (x.Id == (int)ask[3]) reactionNode = x;
                if (reactionNode == null || (!reactionNode.HasSupport && !reactionNode.HasSpring)) { MessageBox.Show(this, $"Node {(int)ask[3]} is not a support.", "Influence Line", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
                target.Node = reactionNode; target.Reaction = kind - 6;
            }
            var positions = new List<double>();
            var steps = new List<double>();
            double nodeDist = 0;
            // Builds the axle list and skips axles whose load is zero or less. A skipped axle's
            // spacing is carried on to the next axle: with loads 100, 0, 50 and spacings 4.3, 4.3,
            // positions are {100, 50} and steps is {8.6}.
            for (int v = 0; v < 3; v++)
            {
                if (v > 0) nodeDist += ask[6 + v];
                if (ask[4 + v] <= 0) continue;
                if (positions.Count > 0) steps.Add(nodeDist);
                positions.Add(ask[4 + v]);
                nodeDist = 0;
            }

            try
            {
                Cursor = Cursors.WaitCursor;
                Progress("Influence line: one analysis per position of the unit load …");
                System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
                // One analysis is run for each load position. Setting ResultView to None
                // afterwards makes the canvas draw the influence line instead of a result diagram.
                InfluenceResult r = InfluenceLine.Compute(m, chain, target, positions.ToArray(), steps.ToArray(), ask[9], Progress);
                sw.Stop();
                canvas.Influence = r;
                canvas.ResultView = ResultView.None;
                RefreshRibbon();
                canvas.Invalidate();
                promptLabel.Text = $"Influence line of {target.Label}: {r.Points.Count} load positions in {sw.ElapsedMilliseconds} ms" +
                    (r.HasVehicle ? $"; moving load max {DisplayUnits.Text(r.VehicleMax, target.Unit, "0.###")}, min {DisplayUnits.Text(r.VehicleMin, target.Unit, "0.###")}" : "") +
                    ". Click Influence again to clear it.";
                new ResultsReportForm("Influence Line", r.Report).Show(this);
            }
            catch (AnalysisException ex) { MessageBox.Show(this, ex.Message, "Influence Line", MessageBoxButtons.OK, MessageBoxIcon.Error); }
            finally { EndProgress(); Cursor = Cursors.Default; }
        }

        /// <summary>
        /// Analyses every load case and combination with a progress display. It then merges in the
        /// earlier mode shapes, keeps the result set the user had selected, writes the results next
        /// to the model file if there is one, and reports notes and warnings.
        /// </summary>
        private void RunAnalysis()
        {
            var canvas = Canvas;
            if (canvas == null) return;
            try
            {
                Cursor = Cursors.WaitCursor;
                System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
                DrawingModel m = canvas.Model;
                // One progress step per load case and per combination, with at least one step so
                // the bar's Maximum is never zero.
                BeginProgress(Math.Max(1, m.LoadCases.Count + m.Combinations.Count));
                Progress($"Analysis: preparing the model ({m.Nodes.Count} nodes, {m.Members().Count} members, {m.Areas().Count} shell areas) …");
                int nCases = m.LoadCases.Count, nCombos = m.Combinations.Count;
                DocumentForm? doc = ActiveDoc;
                string? file = doc?.FilePath;
                // The callback's done index counts load cases first and then combinations. A null
                // name marks the final phase of envelopes and saving.
                ResultStore store = StructuralAnalysis.RunF5(m, (done, all, name) =>
                {
                    if (name == null) _progressMsg = "Analysis: envelopes and saving the results …";
                    else if (done < nCases) _progressMsg = $"Analysis: load case {name} ({done + 1} of {nCases}) …";
                    else _progressMsg = $"Analysis: combination {name}{(m.PDelta ? ", second order (P-Δ)" : "")} ({done - nCases + 1} of {nCombos}) …";
                    SetProgress(done);
                }, file != null ? ResultsFile.PathFor(file) : null);
                sw.Stop();
                // keep the mode shapes of an Eigen analysis next to the new results
                ResultStore? old = canvas.ResultSets;
                // The selected result set is remembered by title rather than index, because the
                // new store may list its sets in a different order.
                string? keptTitle = (canvas.SelectedResultIndex >= 0 && canvas.SelectedResultIndex < old.Count)
                    ? old.Title(canvas.SelectedResultIndex) : null;
                int keepIndex = -1;   // result set to show in the end, by title
                if (keptTitle != null)
                    for (int i = store.Count - 1; i >= 0; i--) if (store.Title(i) == keptTitle) keepIndex = i;
                // Falls back to the active load case, or to set 0 when the active case cannot be
                // found.
                if (keepIndex < 0) keepIndex = Math.Max(0, ActiveCaseIndex(m));
                if (canvas.ResultView == ResultView.None || canvas.ResultView == ResultView.Design) canvas.ResultView = ResultView.Deformed;
                for (int k = 0; k < old.Count; k++)
                    if (old.IsModeShape(k)) store.AddInMemory(old[k]);
                canvas.SetResultStore(store, keepIndex, false);
                canvas.SetDesignBasis(null);
                string tens = " Design → Check (F6) designs with these results.";
                int tComps = 0;
                foreach (Member mb in m.Members()) if (mb.TensionOnly) tComps++;
                if (tComps > 0)
                {
                    int switched = 0, worst = 0;
                    // Counts result sets whose tension-only note reports members switched off. The
                    // number before a trailing "solution." or "solutions." in each note gives the
                    // largest count shown: for notes ending "3 solutions." and "5 solutions." the
                    // maximum is 5.
                    for (int r = 0; r < store.Count; r++)
                        foreach (string note in store.Info(r).MethodNotes)
                            if (note.StartsWith("Tension-only members:", StringComparison.Ordinal))
                            {
                                if (note.Contains("switched off (")) switched++;
                                System.Text.RegularExpressions.Match nm = System.Text.RegularExpressions.Regex.Match(note, @"(\d+) solutions?\.$");
                                if (nm.Success) worst = Math.Max(worst, int.Parse(nm.Groups[1].Value));
                            }
                    tens = $" {tComps} tension-only member(s): switched off where they would shorten in {switched} of {store.Count} result sets " +
                        $"(up to {worst} solutions each; the result set's notes list them)." + tens;
                }
                // Advanced on every completed analysis.
                _designCheckStamp++;
                string saveNote = "";
                if (store.InModelFolder)
                {
                    try
                    {
                        // When the document is saved and unchanged, the model JSON stored with the
                        // results is read from the file on disk. Otherwise the canvas's stored
                        // results model, or failing that the current model, is serialized.
                        bool saved = doc != null && !doc.Dirty && File.Exists(file);
                        string modelJson = saved ? File.ReadAllText(file!) : (canvas.ResultsModelJson ?? m.ToJson());
                        // The kept index is clamped to the last set. Finish receives no title when
                        // the store is empty.
                        store.Finish(modelJson, store.Count > 0 ? store.Title(Math.Min(keepIndex, store.Count - 1)) : null);
                        saveNote = " Results written to " + Path.GetFileName(store.FilePath!) + " next to the model" +
                            (saved ? "." : " – save the model so that they go with it.");
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        // Only failures to write or finish the results file are caught here. The
                        // analysis results stay loaded in the canvas.
                        saveNote = " The results could not be written next to the model (" + ex.Message + "); they are kept until the Model is closed, and Save writes them.";
                    }
                }
                RefreshRibbon();
                promptLabel.Text = $"Analysis of {m.LoadCases.Count} load case(s) and {m.Combinations.Count} combination(s) finished in {sw.ElapsedMilliseconds} ms ({(store.Count > 0 ? store.Info(0).FreeDofs : 0)} unknowns; {(m.PDelta ? "second-order P-Δ" : "first-order")}). Choose the result set and the diagram on the Results tab.";
                promptLabel.Text += tens + saveNote;
                var warnings = new List<string>();
                // Warnings are gathered from all result sets, each distinct text shown once in a
                // single message box.
                for (int r = 0; r < store.Count; r++)
                    foreach (string w in store.Info(r).Warnings)
                        if (!warnings.Contains(w)) warnings.Add(w);
                if (warnings.Count > 0)
                    MessageBox.Show(this, string.Join("\n\n", warnings), "Analysis warnings", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (AnalysisException ex)
            {
                // After a failed analysis the canvas is left with no results rather than with
                // results that no longer match the model.
                canvas.SetResults(null);
                MessageBox.Show(this, ex.Message, "Analysis not possible", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (IOException ex)
            {
                canvas.SetResults(null);
                MessageBox.Show(this, "The results could not be written to the results file on disk (is the disk full?)\n\n" + ex.Message,
                    "Analysis", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                EndProgress();
                Cursor = Cursors.Default;
            }
            canvas.Focus();
        }

        // ---------- progress bar ----------

        private void BeginProgress(int steps)
        {
            // The message is cleared so that the status text stays hidden until the first Progress
            // message arrives.
            _progressMsg = "";
            progressText.Visible = false;
            analysisProgress.Minimum = 0;
            analysisProgress.Maximum = Math.Max(1, steps);
            analysisProgress.Value = 0;
            analysisProgress.Visible = true;
            statusStrip.Refresh();
        }

        private void SetProgress(int done)
        {
            // Out-of-range values are clamped to 0..Maximum.
            int max = analysisProgress.Maximum;
            done = Math.Max(0, Math.Min(done, max));
            // At the maximum, the bar's Maximum is raised by one for a moment so that the value
            // can step above and come back down, and then the limit is restored.
            if (done >= max) { analysisProgress.Maximum = max + 1; analysisProgress.Value = max + 1; analysisProgress.Value = max; analysisProgress.Maximum = max; }
            else { analysisProgress.Value = done + 1; analysisProgress.Value = done; }   // ProgressBar animates upward steps only
            ProgressText();
            statusStrip.Refresh();
        }

        private void EndProgress()
        {
            analysisProgress.Visible = false;
            progressText.Visible = false;
            _progressMsg = "";
        }

        // the task and its percentage in the status bar
        private void ProgressText()
        {
            if (_progressMsg.Length == 0) { progressText.Visible = false; return; }
            // Rounds to the nearest value with ties to even: Value 3 of Maximum 8 gives 37.5,
            // which rounds to 38 %.
            int pct = (int)Math.Round(100.0 * analysisProgress.Value / Math.Max(1, analysisProgress.Maximum));
            // The percentage is appended only while the bar is visible.
            progressText.Text = _progressMsg + (analysisProgress.Visible ? "   " + pct + " %" : "");
            progressText.Visible = true;
        }

        // ---------- analysis ----------

        private static List<LoadSet> AllLoadSets(DrawingModel m)
        {
            // Load cases come first and combinations second, in model order.
            var list = new List<LoadSet>();
            foreach (LoadCase c in m.LoadCases) list.Add(LoadSet.ForCase(c));
            foreach (LoadCombination c in m.Combinations) list.Add(LoadSet.ForCombination(c));
            return list;
        }

        // mode shapes of eigen and buckling analyses
        private static bool IsModeShape(AnalysisResult r)
        {
            // Result sets are recognised as mode shapes only by the start of their title.
            return r.Title.StartsWith("Mode ") || r.Title.StartsWith("Buckling mode");
        }

        private static int ActiveCaseIndex(DrawingModel m)
        {
            // Returns -1 when the active Id matches no load case. In the combo this shows as no
            // selection.
            for (int i = 0; i < m.LoadCases.Count; i++) if (m.LoadCases[i].Id == m.ActiveLoadCaseId) return i;
            return -1;
        }

        private void RefreshLoadCaseCombo()
        {
            var canvas = Canvas;
            // This flag makes CboLoadCase_SelectedIndexChanged ignore the index changes caused by
            // clearing and refilling the combo, so refilling never changes the active load case.
            _syncingCombos = true;
            try
            {
                cboLoadCase.BeginUpdate();
                cboLoadCase.Items.Clear();
                if (canvas != null)
                {
                    // Items are added in the order of LoadCases, so a combo index is also the
                    // index into the model's list.
                    foreach (LoadCase lc in canvas.Model.LoadCases) cboLoadCase.Items.Add(lc.ToString()!);
                    cboLoadCase.SelectedIndex = ActiveCaseIndex(canvas.Model);
                }
                cboLoadCase.EndUpdate();
                // With no canvas the combo stays empty and is disabled.
                cboLoadCase.Enabled = canvas != null;
            }
            finally { _syncingCombos = false; }
        }

        private void CboLoadCase_SelectedIndexChanged(object? sender, EventArgs e)
        {
            var canvas = Canvas;
            // Ignores changes made during a refill, and indices that do not map to a load case.
            if (_syncingCombos || canvas == null || cboLoadCase.SelectedIndex < 0 || cboLoadCase.SelectedIndex >= canvas.Model.LoadCases.Count) return;
            canvas.Model.ActiveLoadCaseId = canvas.Model.LoadCases[cboLoadCase.SelectedIndex].Id;
            // Any result diagram is switched off so that the loads of the newly chosen case can be
            // seen.
            if (canvas.ResultView != ResultView.None) { canvas.ResultView = ResultView.None; RefreshRibbon(); }
            canvas.ShowLoadsBriefly(5000);
            UpdatePropertyGrid();
            promptLabel.Text = $"New loads go to load case {canvas.Model.ActiveLoadCase}. The property panel shows the loads of this case.";
            canvas.Focus();
        }
    }
}
