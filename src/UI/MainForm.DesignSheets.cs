/*
 * Builds the design basis for the active canvas and shows and edits the member, connection, brace
 * and base plate results that rest on it. MakeDesignBasis checks the design combinations and lists
 * the reasons the F5 results cannot be used directly. It asks for confirmation, runs the design
 * analyses with progress callbacks and stores the result on the canvas. The sheet methods resolve
 * the selection, run a design when none exists, write a sheet and open it in the report viewer.
 * EditConnections and EditBasePlates open editors whose results replace the model lists under one
 * undo step, then recheck only against a design that is still valid. Shared state is _connEdit,
 * _connSelecting, _analysesListed, _designCheckStamp, _designBasisLine and _progressMsg.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.IO;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.View;

namespace SOLLAVIK.Frame3D.UI;

public partial class MainForm : Form, IRibbonCommandHost
{
	/// <summary>
	/// Returns text listing the analyses the given stability method requires for this model, with a
	/// note on how column K is taken.
	/// </summary>
	private static string StabilityText(DrawingModel m, SteelStabilityMethod method)
	{
		SteelStabilityMethod steelStability = m.SteelStability;
		int countOut = 0;
		int designCombinations = 0;
		bool gravityOnly = false;
		// The model's method is switched only for the duration of this call, and the finally block
		// puts back the caller's setting even if the call throws.
		try
		{
			m.SteelStability = method;
			DesignEngine.DesignAnalysisReasons(m, out countOut);
		}
		finally
		{
			m.SteelStability = steelStability;
		}
		bool steelAsd = DesignEngine.SteelAsd(m);
		foreach (LoadCombination combination in m.Combinations)
		{
			// A combination counts only if it is marked for design and is either Strength, or ASD
			// while steel design is ASD. For example, an ASD combination is skipped when steelAsd
			// is false.
			if (!combination.UseInDesign || (combination.Type != CombinationType.Strength && (combination.Type != CombinationType.Allowable || !steelAsd)))
			{
				continue;
			}
			designCombinations++;
			// One gravity-only combination among those counted is enough to add the notional-load
			// line.
			if (DesignEngine.IsGravityOnly(m, LoadSet.ForCombination(combination)))
			{
				gravityOnly = true;
			}
		}
		bool effectiveLength = method == SteelStabilityMethod.EffectiveLength;
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		stringBuilder.Append("The following analyses are required by " + (effectiveLength ? DesignEngine.EffectiveLengthClause(m.SteelCode) + " (Effective Length Method):" : DesignEngine.DirectAnalysisClause(m.SteelCode) + " (Direct Analysis Method):") + "\n\n");
		stringBuilder.Append("• Second-order (P-Δ) analysis of each combination " + (effectiveLength ? "with the full stiffness" : "with 0.8·EA and 0.8·τb·EI") + "\n");
		if (gravityOnly)
		{
			stringBuilder.Append("• Notional loads 0.002·Yi (±X, ±Y) in the gravity-only combinations\n");
		}
		if (steelAsd)
		{
			stringBuilder.Append("• ASD combinations analysed at 1.6 × their loads\n");
		}
		if (effectiveLength)
		{
			stringBuilder.Append("• A first-order analysis of each, to check Δ2/Δ1 ≤ 1.5\n");
		}
		stringBuilder.Append(effectiveLength ? "\nNote: Column design will use K as entered (Kx, Ky)." : "\nNote: Column design will use K = 1.");
		return stringBuilder.ToString();
	}

	private bool MakeDesignBasis(DrawingCanvas c)
	{
		DrawingModel model = c.Model;
		if (!DesignEngine.HasDesignCombinations(model))
		{
			MessageBox.Show(this, "No strength" + (DesignEngine.SteelAsd(model) ? " or ASD" : "") + " load combination is chosen for the design. Choose them on Design → Combinations.", "Design check", MessageBoxButtons.OK, MessageBoxIcon.Information);
			return false;
		}
		List<string> list = DesignEngine.DesignAnalysisReasons(model, out var countOut);
		// _analysesListed is read and then cleared. When it was set, the confirmation is skipped
		// this time only, and the next call asks again.
		bool listedBefore = _analysesListed;
		_analysesListed = false;
		if (list.Count > 0 && !listedBefore)
		{
			string intro = "The design cannot use the analysis results (F5) as they are:\n\n";
			string reasons = string.Join("\n\n", list.ConvertAll((string r) => "• " + r));
			// The count is pluralised, so 1 gives "about 1 solution" and 3 gives "about 3
			// solutions".
			string message = intro + reasons + "\n\nCheck will first run these design analyses (about " + countOut + " solution" + ((countOut == 1) ? "" : "s") + " of the stiffness equations), then design the members. Whatever the analysis (F5) already has is taken from it. The Results tab does not change.\n\nThe design analyses are kept: a Check again after changes of design parameters, material strengths or sections does not run them again.\n\nOK = run the design analyses and design.   Cancel = do nothing.";
			if (MessageBox.Show(this, message, "Design analysis required", MessageBoxButtons.OKCancel, MessageBoxIcon.Information) != DialogResult.OK)
			{
				return false;
			}
		}
		Stopwatch stopwatch = Stopwatch.StartNew();
		DesignResults designResults;
		try
		{
			base.Cursor = Cursors.WaitCursor;
			// The range of 1000 matches the scaling in DesignProgress, which maps a fraction of
			// 0–1 onto it.
			BeginProgress(1000);
			Progress((list.Count > 0) ? "Design: design analyses …" : "Design: taking the design forces from the analysis (F5) …");
			// Progress receives stage text and DesignProgress receives fractions. The canvas
			// result sets let the engine reuse combinations already solved by F5.
			designResults = DesignEngine.AnalyseForCheck(model, Progress, DesignProgress, c.ResultSets);
		}
		catch (AnalysisException ex)
		{
			MessageBox.Show(this, "The design analyses could not be made:\n\n" + ex.Message, "Design analysis required", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return false;
		}
		finally
		{
			EndProgress();
			base.Cursor = Cursors.Default;
		}
		// A null result leaves the canvas basis unchanged and gives false without a message.
		if (designResults == null)
		{
			return false;
		}
		c.SetDesignBasis(designResults);
		// The stamp is raised once for each new basis stored on the canvas.
		_designCheckStamp++;
		// Only the part of the method title before the first en dash is kept, so a title "A – B"
		// gives "A".
		string methodName = DesignEngine.MethodTitle(model, designResults.Method).Split('–')[0].Trim();
		// There are two forms. Solves=2, FromAnalysis=3 and 450 ms give "2 design analyses solved
		// in 450 ms, 3 taken from F5; <method>". Solves=0 gives the "nothing solved again" form.
		_designBasisLine = ((designResults.Solves != 0) ? $"{designResults.Solves} design analys{((designResults.Solves == 1) ? "is" : "es")} solved in {stopwatch.ElapsedMilliseconds} ms" + ((designResults.FromAnalysis > 0) ? $", {designResults.FromAnalysis} taken from F5" : "") + "; " + methodName : $"design forces from the analysis (F5), {designResults.FromAnalysis} combination(s), nothing solved again; {methodName}");
		return true;
	}

	private void DesignProgress(double f)
	{
		// The fraction is clamped before scaling, so 0.4567 gives 457, -0.2 gives 0 and 1.3 gives
		// 1000.
		SetProgress((int)Math.Round(Math.Clamp(f, 0.0, 1.0) * 1000.0));
	}

	private void Progress(string text)
	{
		// Null becomes empty text. Refresh repaints the status strip at once, because the caller
		// keeps working without returning to the message loop.
		_progressMsg = text ?? "";
		ProgressText();
		statusStrip.Refresh();
	}

	/// <summary>
	/// The selection is resolved in this order. First, one base plate node with no members
	/// selected. Next, one stud wall, which gives its worst stud. Otherwise exactly one member must
	/// be selected.
	/// </summary>
	private void ShowMemberSheet()
	{
		DrawingCanvas canvas = Canvas;
		if (canvas == null)
		{
			return;
		}
		List<Member> list = canvas.SelectedMembers();
		List<AreaElement> studWalls = canvas.SelectedAreas().FindAll((AreaElement w) => StudWalls.IsStudWall(canvas.Model, w));
		if (list.Count == 0 && SelectedBasePlate(canvas) != null)
		{
			// RunDesign can leave Design null, so every branch tests it again before use.
			if (canvas.Design == null)
			{
				RunDesign();
			}
			BasePlateDesign basePlateDesign = canvas.Design?.BasePlateOf(SelectedBasePlate(canvas));
			if (basePlateDesign != null)
			{
				ShowBasePlateSheet(basePlateDesign);
			}
			return;
		}
		if (list.Count == 0 && studWalls.Count == 1)
		{
			if (canvas.Design == null)
			{
				RunDesign();
			}
			if (canvas.Design == null)
			{
				return;
			}
			Member stud = null;
			// The start of -1 lets any supported stud win. Ties keep the first, so ratios 0.6, 0.9
			// and 0.9 pick the first stud with 0.9.
			double maxRatio = -1.0;
			foreach (MemberDesign memberDesign in canvas.Design.Members)
			{
				if (memberDesign.Member != null && memberDesign.Member.HostAreaId == studWalls[0].Id && memberDesign.Supported && memberDesign.MaxRatio > maxRatio)
				{
					stud = memberDesign.Member;
					maxRatio = memberDesign.MaxRatio;
				}
			}
			if (stud == null)
			{
				MessageBox.Show(this, $"Wall {studWalls[0].Id} has no designed studs.", "Member sheet", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			list = new List<Member> { stud };
		}
		// This is reached with no members, several members, or several stud walls selected.
		if (list.Count != 1)
		{
			MessageBox.Show(this, "Select one member (or one stud wall), then click Member sheet.", "Member sheet", MessageBoxButtons.OK, MessageBoxIcon.Information);
			return;
		}
		if (canvas.Design == null)
		{
			RunDesign();
		}
		if (canvas.Design == null)
		{
			return;
		}
		DocumentForm activeDoc = ActiveDoc;
		Member selected = list[0];
		try
		{
			base.Cursor = Cursors.WaitCursor;
			Progress("Member sheet: drawing the diagrams …");
			string html = MemberSheet.Build(canvas.Model, canvas.Design, selected, activeDoc.DisplayName);
			promptLabel.Text = $"Member sheet of member {selected.Id}.";
			ReportViewerForm.ShowReport(this, html, AppInfo.BaseName(activeDoc.DisplayName) + $" member {selected.Id}", $"Member {selected.Id} – {activeDoc.DisplayName}");
		}
		catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
		{
			MessageBox.Show(this, "Could not write the member sheet: " + ex.Message, "Member sheet", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		finally
		{
			// EndProgress clears the progress text set above.
			EndProgress();
			base.Cursor = Cursors.Default;
		}
	}

	private static string PictureName(ResultView view, AnalysisResult result, DrawingCanvas c)
	{
		// None gives "model" and Design gives "design ratios". Any other view gives its enum name
		// in lower case, followed by ", " and the result title when a result is given.
		string text = ((view == ResultView.None) ? "model" : ((view == ResultView.Design) ? "design ratios" : view.ToString().ToLowerInvariant()));
		if (result != null)
		{
			return text + ", " + result.Title;
		}
		return text;
	}

	/// <summary>
	/// Plates that are Supported count as designed, and passing is counted among those only. With 5
	/// plates, 4 supported and 3 passing, the result is "; base plates 3 of 4 OK (1 not designed)".
	/// With no plates the result is empty, so it can be appended as it stands.
	/// </summary>
	private static string BasePlateSummary(DesignResults d)
	{
		int designed = 0;
		int passing = 0;
		foreach (BasePlateDesign basePlate in d.BasePlates)
		{
			if (basePlate.Supported)
			{
				designed++;
				if (basePlate.Passes)
				{
					passing++;
				}
			}
		}
		if (d.BasePlates.Count == 0)
		{
			return "";
		}
		return $"; base plates {passing} of {designed} OK" + ((designed < d.BasePlates.Count) ? $" ({d.BasePlates.Count - designed} not designed)" : "");
	}

	/// <summary>
	/// Counts connections the same way as BasePlateSummary counts base plates.
	/// </summary>
	private static string ConnectionSummary(DesignResults d)
	{
		int designed = 0;
		int passing = 0;
		foreach (ConnectionDesign connection in d.Connections)
		{
			if (connection.Supported)
			{
				designed++;
				if (connection.Passes)
				{
					passing++;
				}
			}
		}
		if (d.Connections.Count == 0)
		{
			return "";
		}
		return $"; connections {passing} of {designed} OK" + ((designed < d.Connections.Count) ? $" ({d.Connections.Count - designed} not designed)" : "");
	}

	/// <summary>
	/// Id prefixes for viewing, selection, text and snapshots are allowed. Toggles are allowed
	/// except "toggle.pdelta", plus the listed exact ids. Everything else returns false.
	/// </summary>
	private static bool ConnectionEditAllows(string id)
	{
		if (id.StartsWith("zoom.") || id.StartsWith("view.") || id.StartsWith("show.") || id.StartsWith("shell.") || id.StartsWith("scale.") || id.StartsWith("pick.") || id.StartsWith("select.") || id.StartsWith("text.") || id.StartsWith("snapshot."))
		{
			return true;
		}
		if (id.StartsWith("toggle."))
		{
			return id != "toggle.pdelta";
		}
		switch (id)
		{
		case "design.connections":
		case "selectall":
		case "help":
		case "about":
		case "mode.shape":
		case "mode.animate":
		case "window.cascade":
		case "window.tileh":
		case "window.tilev":
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// Only one connections window exists at a time, so a second call brings the open one forward.
	/// </summary>
	private void EditConnections()
	{
		if (_connEdit != null)
		{
			_connEdit.Activate();
			return;
		}
		DrawingCanvas c = Canvas;
		if (c == null)
		{
			return;
		}
		DrawingModel m = c.Model;
		HashSet<Member> members = new HashSet<Member>();
		foreach (IModelItem item in c.Selection)
		{
			if (item is Member member)
			{
				members.Add(member);
			}
		}
		// The design is passed on only if it can be rechecked with no changes reported. Otherwise
		// the window gets null, and ApplyConnections will not rerun the designers.
		DesignResults designResults = c.Design ?? c.LastDesign;
		DesignResults usable = null;
		if (designResults != null && DesignRecheck.CanRecheck(m, designResults, out var changed, out var _) && changed.Count == 0)
		{
			usable = designResults;
		}
		SetTool("select", false);
		// The window pushes its row selection onto the canvas through this callback.
		// _connSelecting is true during OnSelectionChanged so that fromView does not send the same
		// selection back.
		Action<IEnumerable<IModelItem>> selectInView = delegate(IEnumerable<IModelItem> items)
		{
			if (!c.IsDisposed)
			{
				c.Selection.Clear();
				c.SelectedLoads.Clear();
				foreach (IModelItem item2 in items)
				{
					c.Selection.Add(item2);
				}
				_connSelecting = true;
				try
				{
					c.OnSelectionChanged();
				}
				finally
				{
					_connSelecting = false;
				}
				c.Invalidate();
			}
		};
		// These are declared before Open so the close callback can unsubscribe them. The callback
		// captures the variables, so it sees the handlers assigned below.
		EventHandler fromView = null;
		EventHandler gone = null;
		// On close, _connEdit is cleared and the canvas is unlocked and unsubscribed. UI state is
		// restored only while the main form is alive, and edits are applied only when ok is true
		// and the canvas still exists.
		ConnectionsForm connectionsForm = ConnectionsForm.Open(this, m, usable, (c.ResultSets.Count > 0) ? c.ResultSets : null, members, ShowConnectionSheet, ShowBraceSheet, selectInView, delegate(bool ok, List<BeamConnection> r, List<BraceConnection> rb)
		{
			_connEdit = null;
			if (!c.IsDisposed)
			{
				c.ViewOnly = false;
				c.SelectionChanged -= fromView;
				c.Disposed -= gone;
			}
			if (!base.IsDisposed && !base.Disposing)
			{
				propertyGrid.Enabled = true;
				RefreshRibbon();
				if (ok && !c.IsDisposed)
				{
					ApplyConnections(c, usable, r, rb);
				}
			}
		});
		// A null form means the window was not opened, and nothing has been locked yet.
		if (connectionsForm == null)
		{
			return;
		}
		_connEdit = connectionsForm;
		// The canvas stays view-only and the property grid stays disabled until the close callback
		// reverses both.
		c.ViewOnly = true;
		propertyGrid.Enabled = false;
		fromView = delegate
		{
			if (!_connSelecting && _connEdit != null)
			{
				_connEdit.SelectFromView(c.Selection);
			}
		};
		c.SelectionChanged += fromView;
		// Disposing the canvas closes the window, and its close callback then does the
		// unsubscribing.
		gone = delegate
		{
			_connEdit?.Close();
		};
		c.Disposed += gone;
		RefreshRibbon();
		promptLabel.Text = "Connections: the model can be viewed (orbit, pan, zoom) and clicked to select its rows; it cannot be edited until the window is closed.";
	}

	/// <summary>
	/// The lists are compared pairwise by position. Any difference in count, order, member or node
	/// id, SameAs or group replaces both lists. Identical lists leave the model and the undo stack
	/// untouched.
	/// </summary>
	private void ApplyConnections(DrawingCanvas c, DesignResults usable, List<BeamConnection> r, List<BraceConnection> rb)
	{
		DrawingModel model = c.Model;
		bool same = r.Count == model.Connections.Count && rb.Count == model.BraceConnections.Count;
		if (same)
		{
			for (int i = 0; i < r.Count; i++)
			{
				if (r[i].MemberId != model.Connections[i].MemberId || r[i].NodeId != model.Connections[i].NodeId || !r[i].SameAs(model.Connections[i]) || r[i].Group != model.Connections[i].Group)
				{
					same = false;
					break;
				}
			}
		}
		if (same)
		{
			for (int j = 0; j < rb.Count; j++)
			{
				if (rb[j].MemberId != model.BraceConnections[j].MemberId || rb[j].NodeId != model.BraceConnections[j].NodeId || !rb[j].SameAs(model.BraceConnections[j]) || rb[j].Group != model.BraceConnections[j].Group)
				{
					same = false;
					break;
				}
			}
		}
		if (!same)
		{
			// The snapshot is taken before the lists are replaced and pushed afterwards, so one
			// undo restores both previous lists.
			string snap = c.Undo.Snapshot();
			model.Connections.Clear();
			model.Connections.AddRange(r);
			model.BraceConnections.Clear();
			model.BraceConnections.AddRange(rb);
			c.Undo.Push(snap);
			// The design is read before OnDesignSettingsEdited and assigned back after the rerun,
			// so the canvas keeps the rechecked design.
			DesignResults design = c.Design;
			c.OnDesignSettingsEdited();
			string text = $"{r.Count} beam and {rb.Count} brace connection(s)";
			// The designers rerun only when the current design is the same object judged usable
			// when the window opened.
			if (design != null && design == usable)
			{
				try
				{
					Progress("Connections: reading the last design analysis …");
					ConnectionDesigner.Run(model, design, Progress, "Connections");
					BraceConnectionDesigner.Run(model, design, Progress, "Brace connections");
				}
				finally
				{
					EndProgress();
				}
				c.Design = design;
				// Only supported brace connections that fail are counted.
				int failing = design.BraceConnections.FindAll((BraceConnectionDesign x) => x.Supported && !x.Passes).Count;
				promptLabel.Text = text + ", checked with the last design analysis" + ConnectionSummary(design) + ((failing > 0) ? $"; {failing} brace connection(s) fail" : "") + ". Design → Connections → Sheet… shows each one.";
			}
			else
			{
				promptLabel.Text = text + (ConnectionDesigner.HasCombinations(model, c.ResultSets) ? ", checked in the Connections window with the analysis (F5) – Sheet… there shows each one; Design → Check (F6) adds them to the design report." : ". Analyse (F5) with the load combinations to check them in the Connections window, or Design → Check (F6).");
			}
		}
	}

	/// <summary>
	/// This is called back from the connections window. Design falls back to LastDesign, and
	/// without an active document or canvas the method returns silently.
	/// </summary>
	private void ShowBraceSheet(BraceConnectionDesign b)
	{
		DocumentForm activeDoc = ActiveDoc;
		DrawingCanvas canvas = Canvas;
		if (activeDoc == null || canvas == null)
		{
			return;
		}
		try
		{
			base.Cursor = Cursors.WaitCursor;
			string html = BraceSheet.Build(canvas.Model, canvas.Design ?? canvas.LastDesign, b, activeDoc.DisplayName);
			ReportViewerForm.ShowReport(this, html, AppInfo.BaseName(activeDoc.DisplayName) + $" brace {b.Brace.Id} node {b.Node.Id}", "Brace connection, " + b.Name + " – " + activeDoc.DisplayName);
		}
		catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
		{
			MessageBox.Show(this, "Could not write the brace connection sheet: " + ex.Message, "Brace connection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		finally
		{
			base.Cursor = Cursors.Default;
		}
	}

	/// <summary>
	/// Builds and shows a beam connection sheet the same way ShowBraceSheet builds and shows a
	/// brace sheet.
	/// </summary>
	private void ShowConnectionSheet(ConnectionDesign b)
	{
		DocumentForm activeDoc = ActiveDoc;
		DrawingCanvas canvas = Canvas;
		if (activeDoc == null || canvas == null)
		{
			return;
		}
		try
		{
			base.Cursor = Cursors.WaitCursor;
			string html = ConnectionSheet.Build(canvas.Model, canvas.Design ?? canvas.LastDesign, b, activeDoc.DisplayName);
			ReportViewerForm.ShowReport(this, html, AppInfo.BaseName(activeDoc.DisplayName) + $" connection beam {b.Beam.Id} node {b.Node.Id}", "Connection, " + b.Name + " – " + activeDoc.DisplayName);
		}
		catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
		{
			MessageBox.Show(this, "Could not write the connection sheet: " + ex.Message, "Connection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		finally
		{
			base.Cursor = Cursors.Default;
		}
	}

	/// <summary>
	/// Returns a node only when exactly one item is selected and that item is a node that has a
	/// base plate.
	/// </summary>
	private static Node SelectedBasePlate(DrawingCanvas c)
	{
		if (c.Selection.Count != 1)
		{
			return null;
		}
		foreach (IModelItem item in c.Selection)
		{
			if (item is Node node && c.Model.BasePlateAt(node) != null)
			{
				return node;
			}
		}
		return null;
	}

	/// <summary>
	/// Nodes come from selected nodes and from both ends of selected members. The set removes ends
	/// shared by several members.
	/// </summary>
	private void EditBasePlates()
	{
		DrawingCanvas canvas = Canvas;
		if (canvas == null)
		{
			return;
		}
		DrawingModel drawingModel = canvas.Model;
		HashSet<Node> nodes = new HashSet<Node>();
		foreach (IModelItem item in canvas.Selection)
		{
			if (item is Node node)
			{
				nodes.Add(node);
			}
			if (item is Member member)
			{
				nodes.Add(member.N1);
				nodes.Add(member.N2);
			}
		}
		DesignResults designResults = canvas.Design ?? canvas.LastDesign;
		DesignResults usable = null;
		if (designResults != null && DesignRecheck.CanRecheck(drawingModel, designResults, out var changed, out var _) && changed.Count == 0)
		{
			usable = designResults;
		}
		// A null list means the editor was cancelled, and the model stays as it was.
		List<BasePlate> plates = BasePlatesForm.Edit(this, drawingModel, usable, (canvas.ResultSets.Count > 0) ? canvas.ResultSets : null, nodes, ShowBasePlateSheet);
		if (plates == null)
		{
			return;
		}
		// Plates are compared pairwise by position, by node id and SameAs. Any difference replaces
		// the list under one undo step.
		bool same = plates.Count == drawingModel.BasePlates.Count;
		if (same)
		{
			for (int i = 0; i < plates.Count; i++)
			{
				if (plates[i].NodeId != drawingModel.BasePlates[i].NodeId || !plates[i].SameAs(drawingModel.BasePlates[i]))
				{
					same = false;
					break;
				}
			}
		}
		if (!same)
		{
			string snap = canvas.Undo.Snapshot();
			drawingModel.BasePlates.Clear();
			drawingModel.BasePlates.AddRange(plates);
			canvas.Undo.Push(snap);
			DesignResults design = canvas.Design;
			canvas.OnDesignSettingsEdited();
			// This follows the same recheck rule as ApplyConnections, so BasePlateDesigner reruns
			// only on the design judged usable before editing.
			if (design != null && design == usable)
			{
				try
				{
					Progress("Base plates: reading the last design analysis …");
					BasePlateDesigner.Run(drawingModel, design, Progress, "Base plates");
				}
				finally
				{
					EndProgress();
				}
				canvas.Design = design;
				// The prompt points to Member sheet because ShowMemberSheet opens the plate sheet
				// when a plate node alone is selected.
				promptLabel.Text = $"{plates.Count} base plate(s), checked with the last design analysis" + BasePlateSummary(design) + ". Select a node with a plate and click Member sheet for its sheet.";
			}
			else
			{
				promptLabel.Text = $"{plates.Count} base plate(s)" + (BasePlateDesigner.HasCombinations(drawingModel, canvas.ResultSets) ? ", checked in the Base plates window with the analysis (F5) – Sheet… there shows each one; Design → Check (F6) adds them to the design report." : ". Analyse (F5) with the load combinations to check them in the Base plates window, or Design → Check (F6).");
			}
		}
	}

	/// <summary>
	/// This is called back from the base plate window and builds the sheet with Design, or with
	/// LastDesign when Design is null.
	/// </summary>
	private void ShowBasePlateSheet(BasePlateDesign b)
	{
		DocumentForm activeDoc = ActiveDoc;
		DrawingCanvas canvas = Canvas;
		if (activeDoc == null || canvas == null)
		{
			return;
		}
		try
		{
			base.Cursor = Cursors.WaitCursor;
			string html = BasePlateSheet.Build(canvas.Model, canvas.Design ?? canvas.LastDesign, b, activeDoc.DisplayName);
			ReportViewerForm.ShowReport(this, html, AppInfo.BaseName(activeDoc.DisplayName) + $" base plate {b.Node.Id}", $"Base plate, node {b.Node.Id} – {activeDoc.DisplayName}");
		}
		catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
		{
			MessageBox.Show(this, "Could not write the base plate sheet: " + ex.Message, "Base plate", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		finally
		{
			base.Cursor = Cursors.Default;
		}
	}
}
