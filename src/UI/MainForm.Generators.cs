/*
 * Runs the form's generator commands: it adds template structures beside the current model,
 * generates tributary, snow and wind loads into chosen or new load cases, offers to replace the
 * load combinations, and auto-sizes member groups. Every command that edits the model takes an
 * undo snapshot first and hands it to EndChange afterwards, so one undo reverts the whole command.
 * The load generators then make their case active and refresh the case combo, and snow and wind go
 * on to OfferCombinations so the new cases join the combinations. PickLoadCase may append a case
 * at once, and DropNewCases removes it if the user cancels a later dialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.View;

namespace SOLLAVIK.Frame3D.UI;

public partial class MainForm : Form, IRibbonCommandHost
{
    /// <summary>Adds a generated structure beside what is already in the model.</summary>
    void AddTemplate()
    {
        var c = Canvas;
        if (c == null) return;
        // The chosen index picks the branch below: 0 is a building, 1 a portal shed, and 2 onward
        // a truss whose TrussPattern is the index minus 2. The four truss names must therefore
        // stay in the same order as those pattern values.
        var names = new[] { "Building Frame", "Portal Shed", "Pratt Truss", "Howe Truss", "Warren Truss", "Warren Truss with Verticals" };
        var k = ChoiceDialog.Show(this, "Template",
            "Structure to generate (it is added beside what is already in the Model). Building Frame: bays in X and Y, stories, optional slabs and bracing. Portal Shed: gable (or flat) portal frames tied by eave and ridge beams.",
            names, 0);
        if (k == null) return;
        var t = new TemplateInput();
        double[]? f;
        if (k.Value == 0)
        {
            t.Kind = TemplateKind.Building;
            // The values passed here are the dialog defaults. The dialog returns null on cancel,
            // or an array in the same order, which the lines below read by position.
            using (var bf = new BuildingForm())
                f = bf.Ask(this, "Columns on every grid point, beams in X and Y on every floor (groups per level: Columns L1, Beams X L1 …). Slab thickness 0 = no slabs; otherwise one shell area per bay and floor.", 3.0, 6.0, 2, 5.0, 3, 3.5, 0.2, 1.0, 0.0);
            if (f == null) return;
            // Counts come back as doubles and are truncated by the cast, so 2.9 bays becomes 2.
            t.BaysX = (int)f[0]; t.BayX = f[1]; t.BaysY = (int)f[2]; t.BayY = f[3];
            t.Stories = (int)f[4]; t.StoryHeight = f[5]; t.SlabThickness = f[6];
            // Each flag is on only when its value is positive.
            t.FixedBases = f[7] > 0; t.Bracing = f[8] > 0;
        }
        else if (k.Value == 1)
        {
            t.Kind = TemplateKind.PortalShed;
            using (var pf = new PortalForm())
                f = pf.Ask(this, "Portal frames in planes parallel to XZ, repeated along Y, tied by eave beams (and a ridge beam), with X-bracing in the end bays of both side walls. Apex rise 0 = flat roof.", 5, 6.0, 12.0, 6.0, 1.5, 1.0);
            if (f == null) return;
            t.Frames = (int)f[0]; t.FrameSpacing = f[1]; t.Span = f[2]; t.EaveHeight = f[3]; t.ApexRise = f[4];
            t.FixedBases = f[5] > 0;
        }
        else
        {
            t.Kind = TemplateKind.Truss;
            // For example, Warren Truss at index 4 gives pattern value 2.
            t.Pattern = (TrussPattern)(k.Value - 2);
            // Unlike the block-scoped forms above, this dialog is disposed only when the method
            // returns.
            using var dlg = TrussForm.Titled(names[k.Value]);
            f = dlg.Ask(this, "Parallel-chord truss in the XZ plane with pinned joints (truss members): pinned at the left, sliding along the span at the right; every joint is held out of its plane (Uy), as purlins and bracing do.", 24.0, 8, 2.5);
            if (f == null) return;
            // The panel count is truncated to an integer, as with the bay counts above.
            t.Span = f[0]; t.Panels = (int)f[1]; t.Depth = f[2];
        }
        var m = c.Model;
        // An empty model keeps the template's own origin.
        if (m.Nodes.Count > 0)
        {
            // park new structures to the east of the existing ones, on the ground, so nothing overlaps
            var e = m.Extents();
            // For example, existing X extents of 0 to 20 and a new structure 12 wide give a gap of
            // max(2, 0.25 × max(20, 12)) = 5, so the origin X is 25. The gap is never less than 2,
            // and Y and Z line up with the existing minimum corner.
            t.Origin = new Point3D(e.Max.X + Math.Max(2.0, 0.25 * Math.Max(e.Max.X - e.Min.X, FrameTemplates.Size(t).X)),
                                    e.Min.Y, e.Min.Z);
        }
        // The snapshot is taken after every dialog, so a cancel above leaves the model and the
        // undo history untouched.
        var before = c.Undo.Snapshot();
        var made = FrameTemplates.Build(m, t);
        EndChange(c, before);
        c.Selection.Clear();
        // Only the new objects are selected, which makes them ready for section assignment.
        foreach (var e in made) c.Selection.Add(e);
        c.OnSelectionChanged();
        c.ZoomExtents();
        // collect the groups of the new objects for the prompt
        var groups = new List<string>();
        foreach (var e in made)
        {
            // Only members and area elements carry a group. Empty group names are skipped, and
            // each group is listed once, in the order first seen.
            var g = e is Member mm ? mm.Group : e is AreaElement am ? am.Group : null;
            if (!string.IsNullOrEmpty(g) && !groups.Contains(g)) groups.Add(g);
        }
        promptLabel.Text = $"{names[k.Value]}: {made.Count} objects added in the groups {string.Join(", ", groups)}. "
                         + "Assign sections per group (Design → Groups → Select), then add loads.";
        c.Focus();
    }

    /// <summary>
    /// Asks which load case to put generated loads into: an existing one (cases of the given type listed
    /// first) or, when a type is given, a new one named after <paramref name="newName"/>. Null when cancelled.
    /// </summary>
    int? PickLoadCase(DrawingCanvas c, string title, LoadCaseType? type, string newName)
    {
        // With type null the list keeps the model order and has no "New" entry, so every choice
        // maps to an existing case.
        var m = c.Model;
        // list the cases of the right type first
        var cases = new List<LoadCase>();
        // These two loops make a stable split: matching cases first, then the rest, each in model
        // order.
        foreach (var lc in m.LoadCases) if (type == null || lc.Type == type) cases.Add(lc);
        foreach (var lc in m.LoadCases) if (!(type == null || lc.Type == type)) cases.Add(lc);
        var items = new List<string>();
        foreach (var lc in cases) items.Add($"{lc.Name} – {lc.Type}");
        if (type != null) items.Add($"New load case \"{newName}\" ({type})");
        int start;
        if (type != null)
        {
            // The loop runs downward, so the last assignment is the lowest index, that is the
            // first case of the wanted type. For example, cases D (Dead), S (Snow) and S2 (Snow)
            // asked as Snow list as S, S2, D, New, and start ends at 0. With no Snow case, start
            // stays on "New".
            start = items.Count - 1;                                               // the "New …" item by default
            for (int i = cases.Count - 1; i >= 0; i--) if (cases[i].Type == type) start = i;
        }
        else
        {
            start = 0;
            // Without a type the default is the active case, or the first item when the active id
            // matches nothing.
            for (int i = cases.Count - 1; i >= 0; i--) if (cases[i].Id == m.ActiveLoadCaseId) start = i;
        }
        var k = ChoiceDialog.Show(this, title, "Load case the generated loads go into:", items, start);
        if (k == null) return null;
        // An index past the existing cases can only be the "New" item, which is listed only when
        // type has a value.
        if (k.Value < cases.Count) return cases[k.Value].Id;
        var id = NextLoadCaseId(m);
        // The case is added at the end of the list at once. A caller that cancels afterwards
        // removes it with DropNewCases, using a count taken before this call.
        m.LoadCases.Add(new LoadCase { Id = id, Name = UniqueCaseName(m, newName), Type = type!.Value, Description = "Generated" });
        return id;
    }

    static bool CaseNameUsed(DrawingModel m, string name)
    {
        // Names are compared case-insensitively, so "s" counts as a use of "S".
        foreach (var lc in m.LoadCases) if (string.Equals(lc.Name, name, StringComparison.OrdinalIgnoreCase)) return true;
        return false;
    }

    /// <summary>Returns <paramref name="name"/>, or "NAME2"/"NAME3"/… for the first that is not used.</summary>
    static string UniqueCaseName(DrawingModel m, string name)
    {
        var candidate = name;
        // For example, with "S" and "S2" already used, this returns "S3".
        for (int i = 2; CaseNameUsed(m, candidate); i++) candidate = $"{name}{i}";
        return candidate;
    }

    static int NextLoadCaseId(DrawingModel m)
    {
        int id = 0;
        // The next id is one past the largest. Gaps left by deleted cases are not reused, and an
        // empty list gives 1.
        foreach (var lc in m.LoadCases) id = Math.Max(id, lc.Id);
        return id + 1;
    }

    /// <summary>
    /// Returns an empty string when no case has that id.
    /// </summary>
    static string CaseName(DrawingModel m, int id) => m.GetLoadCase(id) is { } lc ? lc.Name : "";

    /// <summary>Ids, joined by <paramref name="separator"/>, of a list of model items.</summary>
    static string Ids(IEnumerable<Entity> items, string separator)
    {
        var l = new List<string>();
        foreach (var e in items) l.Add(e.Id.ToString());
        // For example, items with ids 3 and 7 joined by ", " give "3, 7".
        return string.Join(separator, l);
    }

    /// <summary>Removes the load cases at index <paramref name="count"/> and later, so a cancelled generator takes back a case that was added for it.</summary>
    static void DropNewCases(DrawingModel m, int count)
    {
        while (m.LoadCases.Count > count) m.LoadCases.RemoveAt(m.LoadCases.Count - 1);
    }

    /// <summary>
    /// Offers to generate the standard load combinations of the model's design code for the load cases
    /// (asking for omega where it applies). Call this after a load generator ran, so the new load cases
    /// take part. It replaces the model's combination list, so it asks first.
    /// </summary>
    void OfferCombinations(DrawingCanvas c)
    {
        var m = c.Model;
        // Only these three codes change how omega is asked below; any other code uses 1.0.
        bool aisc = m.SteelCode == SteelDesignCode.Ecp205;
        bool canAdm = m.SteelCode == SteelDesignCode.Ecp205_2007;
        var r = MessageBox.Show(this, ((m.Combinations.Count > 0 ? "Replace the load combinations with" : "Generate") +
            " the " + LoadCasesForm.GenerateText(m) + " combinations for the load cases now (including the new ones)?"),
            "Load combinations", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        if (r != DialogResult.Yes) return;
        bool euro = m.SteelCode == SteelDesignCode.Ecp205_2001;
        // Omega is always asked for ECP 205-2007, and for ECP 205-2001 and ECP 205 (2026) only when
        // the design combinations include LRFD. The true or false argument picks the 2007 wording
        // for the first two cases. A null result means the user cancelled.
        double? omega = canAdm || (euro && LoadCases.ForDesignHasLrfd(m)) ? LoadCasesForm.AskOmega1(this, true)
            : (aisc && LoadCases.ForDesignHasLrfd(m) ? LoadCasesForm.AskOmega1(this, false) : 1.0);
        if (omega == null) return;
        var before = c.Undo.Snapshot();
        // The whole list is replaced, including any hand-made combinations; the snapshot above
        // lets undo bring them back.
        m.Combinations.Clear();
        m.Combinations.AddRange(LoadCases.ForDesign(m, m.LoadCases, omega.Value, false));
        EndChange(c, before);
        RefreshLoadCaseCombo();
        promptLabel.Text = $"{m.Combinations.Count} combinations generated.";
    }

    // ---- tributary load on beams (selection) ----
    void GenerateAreaLoad()
    {
        var c = Canvas;
        if (c == null) return;
        var members = c.SelectedMembers();
        if (members.Count == 0)
        {
            MessageBox.Show(this, "Select the members that carry the area load (e.g. the floor beams of a floor without a slab), then click again.\n\nFor a load on a slab, use the Shell load tool instead: shell areas carry their own load.",
                "Tributary Load", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        // The snapshot is taken before PickLoadCase, which may add a case, so one undo removes
        // that case along with the loads.
        var before = c.Undo.Snapshot();
        int casesBefore = c.Model.LoadCases.Count;
        var cs = PickLoadCase(c, "Tributary Load", null, "");
        if (cs == null) return;
        var dlg = new TributaryForm.Values();
        if (!TributaryForm.Ask(this, $"{members.Count} member(s). Load per member = q × tributary width (the spacing of the beams, or half the spans on both sides), downward (−Z). " +
                "Two-way: 45° yield lines – a trapezoid, or a triangle on members shorter than the width.", dlg))
        { DropNewCases(c.Model, casesBefore); return; }
        // Replace clears only this case's loads on the selected members. Without it the new area
        // load is added to any load already there.
        if (dlg.Replace) foreach (var m in members) m.Loads.Remove(cs.Value);
        string report = LoadGenerators.AreaLoad(c.Model, members, cs.Value, dlg.Q, dlg.Width, dlg.TwoWay, dlg.PerPlan);
        // The new case is made active so ShowLoadsBriefly displays these loads.
        c.Model.ActiveLoadCaseId = cs.Value;
        EndChange(c, before);
        RefreshLoadCaseCombo();
        promptLabel.Text = $"Area load added to {members.Count} member(s) in load case {CaseName(c.Model, cs.Value)}.";
        ShowReport("Tributary Load", report);
        c.ShowLoadsBriefly();
    }

    // ---- snow load (ASCE 7-22) on the roof ----
    void GenerateSnow()
    {
        var c = Canvas;
        if (c == null) return;
        var picked = new List<Entity>();
        // Only members and area elements of the selection count. With none, Roof gets null and
        // searches the whole model.
        foreach (var o in c.Selection)
            if (o is Entity ent && (ent is Member || ent is AreaElement)) picked.Add(ent);
        var dlg = new SnowForm.Values();
        if (!SnowForm.Ask(this, (picked.Count > 0 ? $"Balanced roof snow on the {picked.Count} selected object(s) that form a roof. "
                : "Balanced roof snow on the roof: the highest slab areas, or – without roof slabs – the roof members of the frames, each with the tributary width of its frame. ")
            + "pg is the ground snow load of the risk category (ASCE 7-22 maps).", dlg)) return;
        var options = new SnowInput { Pg = dlg.Pg, Ce = dlg.Ce, Ct = dlg.Ct, PmMax = dlg.PmMax, Slippery = dlg.Slippery, Spacing = dlg.Width };
        // The dialog width is used as the frame spacing for the tributary width of roof members.
        var roofParts = LoadGenerators.Roof(c.Model, picked.Count > 0 ? picked : null, options.Spacing);
        // This check comes before any load case is picked or created, so stopping here needs no
        // cleanup.
        if (roofParts.Count == 0) { MessageBox.Show(this, "No roof found. Select the roof slabs or the roof members and try again.", "Snow Load (ASCE 7-22)", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
        var before = c.Undo.Snapshot();
        int casesBefore = c.Model.LoadCases.Count;
        var cs = PickLoadCase(c, "Snow Load (ASCE 7-22)", LoadCaseType.Snow, "S");
        if (cs == null) { DropNewCases(c.Model, casesBefore); return; }
        // With Replace, only this case's loads on the found roof parts are cleared.
        if (dlg.Replace)
        {
            foreach (var mm in roofParts.Members) mm.Loads.Remove(cs.Value);
            foreach (var a in roofParts.Areas) a.Loads.Remove(cs.Value);
        }
        string report = LoadGenerators.Snow(c.Model, roofParts, cs.Value, options);
        c.Model.ActiveLoadCaseId = cs.Value;
        EndChange(c, before);
        RefreshLoadCaseCombo();
        promptLabel.Text = $"Snow load added to load case {CaseName(c.Model, cs.Value)}: {roofParts.Areas.Count} area(s), {roofParts.Members.Count} member(s).";
        ShowReport("Snow Load (ASCE 7-22)", report);
        c.ShowLoadsBriefly();
        OfferCombinations(c);
    }

    // ---- wind load (ASCE 7 Chapter 28 MWFRS; 27.3.2 for Parts 1 and 3) ----
    void GenerateWind()
    {
        var c = Canvas;
        if (c == null) return;
        var m = c.Model;
        var picked = c.SelectedMembers();
        var dirs = ChoiceDialog.Show(this, "Wind Load (ASCE 7-22)", "Wind directions, each toward + and toward −. The wind loads the frames in vertical planes along it (X: frames parallel to XZ; Y: frames parallel to YZ):",
            new[] { "±X and ±Y (8 load cases)", "±X Only (4 load cases)", "±Y Only (4 load cases)" }, 0);
        if (dirs == null) return;
        // Choice 0 keeps both directions, 1 only X and 2 only Y. X always comes first.
        var alongs = new List<bool>();                 // X first, then Y
        if (dirs.Value != 2) alongs.Add(true);         // wind along X
        if (dirs.Value != 1) alongs.Add(false);        // wind along Y
        var counts = new Dictionary<bool, int>();
        foreach (var a in alongs)
            counts[a] = LoadGenerators.Frames(m, a, 6.0, picked.Count > 0 ? picked : null).Count;
        // a direction without frames is skipped; with none left, stop
        var missing = new List<string>();
        // The loop walks a copy because it removes items from alongs.
        foreach (var a in new List<bool>(alongs)) if (counts[a] == 0) { missing.Add(a ? "X" : "Y"); alongs.Remove(a); }
        if (alongs.Count == 0) { MessageBox.Show(this, "No frames in vertical planes along " + string.Join(" or ", missing) + " found (columns with beams or rafters in one plane).", "Wind Load (ASCE 7-22)", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }

        var counted = new List<string>();
        foreach (var a in alongs) counted.Add($"{counts[a]} frame(s) along {(a ? "X" : "Y")}");
        bool anyOne = false;
        // A lone frame has no neighbours to take half the distance from, so the prompt asks for
        // its width.
        foreach (var a in alongs) if (counts[a] == 1) anyOne = true;
        var dlg = new WindForm.Values();
        if (!WindForm.Ask(this, string.Join(", ", counted) + "; the tributary width of each frame is half the distance to its neighbours"
                + (anyOne ? " (one frame: give it below)" : "") + ". For every direction four load cases are made or replaced: W1, W2 toward +, W3, W4 toward − (each with roof suction + internal pressure and with the other roof value + internal suction)." + (missing.Count > 0 ? " No frames along " + string.Join(" and ", missing) + ": that direction is left out." : ""), dlg)) return;
        // No PickLoadCase is used here: the cases are found or created below, after this snapshot,
        // so undo covers them.
        var before = c.Undo.Snapshot();
        var report = new System.Text.StringBuilder();
        var gens = new List<string>();
        int last = -1;
        // Each direction makes or reuses its own four cases and adds its part of the report.
        foreach (var along in alongs)
        {
        WindInput options = new WindInput
        {
            V = dlg.VInMetresPerSecond, Exposure = (WindExposure)dlg.Exposure, Kzt = dlg.Kzt, Ke = dlg.Ke, Kd = dlg.Kd,
            G = dlg.G, GCpi = dlg.GCpi, Spacing = dlg.Width, BuildingLength = dlg.Length, AlongX = along
        };
        string tag = along ? "x" : "y";
        var defs = LoadGenerators.WindCases(along);               // W1/W2 (+along), W3/W4 (−along); suffix x or y by direction
        var cases = new int[defs.Length];
        for (int i = 0; i < cases.Length; i++)
        {
            // For example, W1 along X becomes "W1x".
            string want = defs[i].Name + tag;
            LoadCase? lc = null;
            // Only an existing Wind case with exactly this name, matched case-sensitively, is
            // reused. Any other name clash gets a numbered name, such as "W1x2", from
            // UniqueCaseName.
            foreach (var x in m.LoadCases) if (lc == null && x.Name == want && x.Type == LoadCaseType.Wind) lc = x;
            if (lc == null)
            {
                lc = new LoadCase { Id = NextLoadCaseId(m), Name = UniqueCaseName(m, want), Type = LoadCaseType.Wind };
                m.LoadCases.Add(lc);
            }
            lc.Description = defs[i].Text;
            // All member loads of the case are removed across the whole model, not just the picked
            // frames, so a rerun replaces the wind loads instead of doubling them.
            foreach (var x in m.Members()) x.Loads.Remove(lc.Id);
            cases[i] = lc.Id;
        }
        // This keeps the first case of the first direction handled, which becomes the active case
        // at the end.
        if (last < 0) last = cases[0];
        // A rule of equals signs separates the reports of the two directions.
        if (report.Length > 0) report.AppendLine().AppendLine(new string('=', 100)).AppendLine();
        report.Append(LoadGenerators.Wind(m, cases, options, picked.Count > 0 ? picked : null));
        string fam = along ? "X" : "Y";
        gens.Add($"+{fam}: W1{tag}, W2{tag}; −{fam}: W3{tag}, W4{tag}");
        }
        m.ActiveLoadCaseId = last;
        EndChange(c, before);
        RefreshLoadCaseCombo();
        promptLabel.Text = "Wind load cases generated – " + string.Join(";  ", gens) + " (pick a load case on Loads & BCs to see them)."
                + (missing.Count > 0 ? " No frames along " + string.Join(" and ", missing) + "." : "");
        ShowReport("Wind Load (ASCE 7-22)", report.ToString());
        c.ShowLoadsBriefly();
        OfferCombinations(c);
    }

    // ---- auto-size members ----
    void AutoSizeSections()
    {
        var c = Canvas;
        if (c == null) return;
        var m = c.Model;
        if (m.Members().Count == 0) { MessageBox.Show(this, "There are no members.", "Auto Size"); return; }
        bool anyInput = false;
        // Any combination that is not Serviceability counts as strength or ASD input.
        foreach (var lc in m.Combinations) if (lc.Type != CombinationType.Service) anyInput = true;
        if (!anyInput) { MessageBox.Show(this, "Auto-size needs strength (LRFD) or ASD load combinations. Generate them on Loads & BCs → Combinations.", "Auto Size"); return; }

        // the current or last design; its cached forces are the strength input for the analysis-free mode
        var prevDesign = c.Design ?? c.LastDesign;
        List<Member>? particDesign = null;                  // the members those cached forces are keyed by
        string? cantDesign = null;                          // why that design cannot be rechecked
        // CanRecheck reports which members the cached forces belong to, or why the design cannot
        // be used.
        bool designOk = prevDesign != null && DesignRecheck.CanRecheck(m, prevDesign, out particDesign, out cantDesign);
        // When the cached design cannot be rechecked and the check mode works from analysis, a new
        // design basis is made. The recheck is then repeated on LastDesign.
        if (!designOk && DesignCheckFor(c).Mode == DesignCheckMode.FromAnalysis && MakeDesignBasis(c))
        { _designBasisLine = null; prevDesign = c.LastDesign; designOk = prevDesign != null && DesignRecheck.CanRecheck(m, prevDesign, out particDesign, out cantDesign); }   // use the design basis just made

        var selMembers = c.SelectedMembers();
        var groups = MemberGroups.Partition(m, selMembers.Count > 0 ? selMembers : null, true);
        if (selMembers.Count > 0)
        {
            // a selection picks whole named groups: sizing is per group, so members of a selected group
            // that are not in the selection are sized with it too
            var fuller = new List<MemberGroup>();
            foreach (var g in groups)
            {
                // A group is widened to every model member with its first member's group name.
                // Members without a group keep the partition's own list.
                var ms = g.Members.Count > 0 && g.Members[0].Group.Length > 0 ? MemberGroups.Members(m, g.Members[0].Group) : g.Members;
                fuller.Add(new MemberGroup(g.Name, ms));
            }
            groups = fuller;
        }
        // famIdx 0 means any family; a higher index i picks familyList[i − 1].
        var familyList = new List<string>(SectionLibrary.Families);
        int famIdx = 0;
        double ratio = 1.0;
        // Reanalyse starts ticked when there is no usable cached design.
        bool reanalyse = !designOk;
        if (!AutoSizeForm.Ask(this, $"{groups.Count} group(s) of {(selMembers.Count > 0 ? "the selected members" : "all members")} (members without a group are sized one by one; Design → Groups makes groups). " +
            "Each group gets the lightest library section of the family for which all its members pass.\n\n• Reanalyse ON: the frame is analysed again after every change, and the sections are sized for strength AND deflection (slower).\n• Reanalyse OFF: strength-based auto size only – the forces of the last design check are used (no analysis), deflections are not sized. Run the analysis (F5) and Check (F6) afterwards to check deflections.",
            designOk ? null : "Without Reanalyse it needs the last design check: " + (prevDesign == null ? "there is no design yet." : cantDesign + "."),
            familyList, ref famIdx, ref ratio, ref reanalyse))
            return;
        var opt = new AutoSizeOptions { Family = famIdx > 0 ? familyList[famIdx - 1] : null, TargetRatio = ratio };
        // The dialog may leave Reanalyse off even without usable forces, so the command stops here
        // in that case.
        if (!reanalyse && !designOk)
        {
            MessageBox.Show(this, "Strength-based auto-size (without repeated analysis) uses the forces of the last design check" + (prevDesign == null ? ", and there is no design yet." : (", and they cannot be used: " + cantDesign + ".")) + "\n\nRun the analysis (F5) and Design → Check (F6) first, or tick Reanalyse.", "Auto Size", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        // The strength-only path runs only when the user confirms with OK.
        if (!reanalyse && DialogResult.OK != MessageBox.Show(this, "Strength-based auto-size only will be performed: the sections are chosen by the strength checks with the forces of the last design check. Deflections are not sized – run the analysis (F5) and Check (F6) afterwards to check them.", "Auto Size", MessageBoxButtons.OKCancel, MessageBoxIcon.Information)) return;

        // The same snapshot serves two purposes: the undo entry and the restore if the analysis
        // fails.
        string before = c.Undo.Snapshot();
        try
        {
            Cursor = Cursors.WaitCursor;
            BeginProgress(1000);
            if (reanalyse)
            {
                // After sizing, a full design check is run on the new sections.
                var res = SOLLAVIK.Frame3D.Design.AutoSize.Run(m, groups, opt, Progress, DesignProgress);
                EndChange(c, before);
                UpdatePropertyGrid();
                ShowReport("Auto Size", res.Report);
                RunDesign();
            }
            else
            {
                // analysis-free: the sections are chosen by the strength checks with the cached forces of
                // the last design check
                DesignResults updated = default;
                // RunOnResults fills updated through out with the design results for the chosen
                // sections. They replace the canvas design and are saved.
                var res = SOLLAVIK.Frame3D.Design.AutoSize.RunOnResults(m, groups, opt, prevDesign!, out updated, Progress, DesignProgress);
                EndChange(c, before);
                c.Design = updated; SaveDesignAfterRun(c, updated);
                c.ResultView = ResultView.Design;
                RefreshRibbon();
                UpdatePropertyGrid();
                ShowReport("Auto Size", res.Report);
                promptLabel.Text = "Strength-based auto-size done with the forces of the last design analysis (no analysis; deflections not sized). Run the analysis (F5) and Design → Check (F6) to check deflections and confirm.";
            }
        }
        catch (SOLLAVIK.Frame3D.Analysis.AnalysisException ex)
        {
            // The model is reloaded from the snapshot. EndChange is not called, so no undo entry
            // is recorded.
            m.LoadJson(before); c.OnModelEdited(false);
            MessageBox.Show(this, ex.Message, "Auto Size", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            // These steps run whatever happens; exceptions other than AnalysisException still
            // propagate after them.
            EndProgress();
            Cursor = Cursors.Default;
            c.Invalidate();
        }
    }

    // ---- DXF unit index for the dialog (mm, cm, m, in, ft) ----
    static int ShownDxfUnit()
    {
        double s = DisplayUnits.Shown.LengthToMm;
        // Millimetres per unit for mm, cm, m, in and ft, in dialog index order.
        double[] v = { 1, 10, 1000, 25.4, 304.8 };
        // The tolerance is relative to each factor.
        for (int i = 0; i < v.Length; i++) if (Math.Abs(s - v[i]) < 1e-9 * v[i]) return i;
        // A shown length unit that matches none of these falls back to index 2, which is metres.
        return 2;
    }
}
