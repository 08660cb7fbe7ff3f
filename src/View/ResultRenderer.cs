/*
 * Draws analysis results over the model view and turns the same data into plain-text reports. Draw
 * is the entry point: it stores the selection and hover item in thread-static fields, then chooses
 * a drawing routine from the view and from whether the result carries an envelope or
 * response-spectrum terms. It appends the short suffix that routine returns to the caption and
 * finally writes the title and one subtitle. The force-diagram routines group the result's
 * elements by member and trim each piece to its clear length with ShownPart. DrawDiagram can also
 * smooth the jump at shell-tied nodes, which ShellTiedNodes finds once per result and caches. The
 * static toggles ShowValues, AverageAtShellNodes and HideRigidZones affect every later call on any
 * thread.
 */
namespace SOLLAVIK.Frame3D.View;

using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;

/// <summary>
/// Draws structural analysis results (deformed shape, force diagrams, reactions, shell areas) and the numbers backing them.
/// </summary>
public static class ResultRenderer
{
    /// <summary>
    /// Set by Draw at the start of each call and read by DrawDeformed, so Draw must assign it
    /// before any routine runs; each thread has its own copy, and it keeps its value until the next
    /// Draw on that thread.
    /// </summary>
    [ThreadStatic]
    private static ISet<IModelItem>? _selection;

    /// <summary>
    /// The item under the pointer, stored like the selection; DrawDeformed highlights it only when
    /// the same item is not also selected.
    /// </summary>
    [ThreadStatic]
    private static IModelItem? _hover;

    private static readonly Color DeformColor = Color.FromArgb(170, 255, 80);
    /// <summary>
    /// Diagram strokes and bands use PosColor for values at or above zero and NegColor below;
    /// envelope plots draw their upper curve in PosColor and their lower curve in NegColor.
    /// </summary>
    private static readonly Color PosColor = Color.FromArgb(70, 150, 255);
    private static readonly Color NegColor = Color.FromArgb(255, 90, 90);
    private static readonly Color ReactionColor = Color.FromArgb(80, 230, 255);
    private static readonly Color ValueColor = Color.FromArgb(235, 235, 235);

    /// <summary>The shell stress/force outputs: bending moments per width, transverse shears and membrane forces per width, and the von Mises stresses of the two faces.</summary>
    public static readonly string[] ShellNames =
        ["Mxx", "Myy", "Mxy", "Qx", "Qy", "Nxx", "Nyy", "Nxy", "von Mises (+z face)", "von Mises (−z face)"];

    /// <summary>The descriptive name of each shell force output, used by the header line and the report.</summary>
    public static readonly string[] ShellDescriptions =
    [
        "Shell bending moment Mxx (stresses in local x; + = tension on the +z face)",
        "Shell bending moment Myy (stresses in local y; + = tension on the +z face)",
        "Shell twisting moment Mxy",
        "Shell transverse shear Qx",
        "Shell transverse shear Qy",
        "Shell membrane force Nxx (+ = tension)",
        "Shell membrane force Nyy (+ = tension)",
        "Shell membrane shear Nxy",
        "Von Mises stress at the +z face",
        "Von Mises stress at the −z face",
    ];

    /// <summary>Whether the value labels are drawn on the result view.</summary>
    public static bool ShowValues { get; set; } = true;

    /// <summary>
    /// Averages the frame forces at nodes a member shares only with a shell mesh: the member diagram is continuous through such a node
    /// instead of jumping there. Supports, springs and loaded nodes keep their jump. Frozen envelope maps keep their own numbers, as they cannot be averaged afterwards.
    /// </summary>
    public static bool AverageAtShellNodes { get; set; } = true;

    /// <summary>
    /// "Hide the rigid zones": a member's diagram spans only its part between the end offsets, i.e. the clear length L0 the forces are taken on.
    /// </summary>
    public static bool HideRigidZones { get; set; } = true;

    /// <summary>The nodes tied to a shell mesh at which member forces are averaged, cached per result.</summary>
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<AnalysisResult, HashSet<int>> SmoothNodes = new();

    /// <summary>
    /// Indexed 0..5 like the reaction component arrays; indices 0–2 are forces and 3–5 are moments,
    /// which is why the code tests i &gt;= 3 to pick the moment unit.
    /// </summary>
    private static readonly string[] ReactionNames = ["Fx", "Fy", "Fz", "Mx", "My", "Mz"];

    /// <summary>True when the view is a force diagram (a curve along the member).</summary>
    public static bool IsDiagram(ResultView v) => v is ResultView.Axial or ResultView.ShearY or ResultView.ShearZ or ResultView.Torsion or ResultView.MomentY or ResultView.MomentZ;

    /// <summary>The end force of a diagram view.</summary>
    public static EndForce ForceOf(ResultView v) => v switch
    {
        ResultView.ShearY => EndForce.Vy,
        ResultView.ShearZ => EndForce.Vz,
        ResultView.Torsion => EndForce.T,
        ResultView.MomentY => EndForce.My,
        ResultView.MomentZ => EndForce.Mz,
        _ => EndForce.N,
    };

    /// <summary>The display name of a view, as a frame window shows it.</summary>
    public static string NameOf(ResultView v) => v switch
    {
        ResultView.Deformed => "Deformed Shape",
        ResultView.Axial => "Axial Force",
        ResultView.ShearY => "Shear Force Vy",
        ResultView.ShearZ => "Shear Force Vz",
        ResultView.Torsion => "Torsion",
        ResultView.MomentY => "Bending Moment My",
        ResultView.MomentZ => "Bending Moment Mz",
        ResultView.Reactions => "Support Reaction",
        _ => "",
    };

    /// <summary>The display-unit class of an end force (force/moment).</summary>
    private static UnitKind UnitOf(EndForce f) => f is EndForce.T or EndForce.My or EndForce.Mz ? UnitKind.Moment : UnitKind.Force;

    /// <summary>The positive-direction vector of a diagram in local coords (plane xy or plane xz as the effect rides).</summary>
    private static Point3D DiagramDirection(EndForce f, Frame3 axes) => f switch
    {
        EndForce.Mz => -axes.Ey, // Mz's plane is xy: ride local y, positive MINUS-y (so it flips like the analysis's shear Vy = dMz/dx)
        EndForce.My => axes.Ez,  // My's plane is xz: ride local z, positive +z (so it flips like Vz = −dMy/dx)
        EndForce.Vz => axes.Ez,   // shear / axial / torsion ride their own axis
        _ => axes.Ey, // ShearY, Torsion, N: ordinate along the member's local y
    };

    /// <summary>True when the member runs against the global axes' order (its end before its start in x, then y, then z).</summary>
    private static bool Reversed(Member? m)
    {
        // A missing member or end node counts as not reversed, so ShownSign returns +1 and
        // ShownDirection leaves the direction as it is.
        if (m is null || m.N1 is null || m.N2 is null) return false;
        // The first axis along which the member runs decides
        Point3D raw = m.N2.Position - m.N1.Position;
        // The tolerance scales with the member's length, and the Max keeps it positive for a
        // zero-length member; for a member 5 long it is 5e-6, so an x component of 1e-7 counts as
        // zero and y decides.
        double tol = 1e-6 * Math.Max(1e-12, raw.Length);
        // Example: N1 at (0,0,0) and N2 at (0,−3,4) gives x within tolerance, so y decides, and −3
        // < 0 makes the member reversed. A zero-length member falls through to raw.Z < 0, which is
        // false.
        return Math.Abs(raw.X) > tol ? raw.X < 0 : Math.Abs(raw.Y) > tol ? raw.Y < 0 : raw.Z < 0;
    }

    /// <summary>−1 where a shear Vy or moment My is shown flipped at a reversed member; +1 for the rest.</summary>
    private static double ShownSign(EndForce f, AnalysisElement e) => f is EndForce.Vy or EndForce.My && Reversed(e.Source) ? -1 : 1;

    /// <summary>The actual direction of a diagram on screen: Vz and My diagrams flip with a reversed member.</summary>
    private static Point3D ShownDirection(EndForce f, AnalysisElement e)
    {
        Point3D d = DiagramDirection(f, e.Axes); // the analysis's positive ordinate direction of this force's diagram
        // For MomentY both ShownSign and this flip apply, so the drawn tip (−v)·(−d) lands where
        // the analysis value puts it and only the label's sign changes; ShearZ flips only its
        // side, and ShearY flips only its value.
        return f is EndForce.Vz or EndForce.My && Reversed(e.Source) ? -d : d;
    }

    /// <summary>The display-unit label of a shell output (force·length/length moments, force/length forces, stress for von Mises).</summary>
    public static string ShellUnit(ShellForce f)
    {
        // The casts assume that ShellForce numbers 0–2 are the moments, 3–7 the shears and
        // membrane forces, and 8–9 the von Mises stresses, the same order as ShellNames; with
        // force "kN" and length "m" the labels read "kN·m/m" and "kN/m".
        string force = DisplayUnits.Shown.ForceName, length = DisplayUnits.Shown.LengthName;
        return (int)f <= 2 ? force + "·" + length + "/" + length
            : (int)f <= 7 ? force + "/" + length
            : DisplayUnits.Sym(UnitKind.Stress);
    }

    /// <summary>Converts a shell force output ('ShellForce.Mxx'..'vonMises2') to the shown units (moments /m, forces /m, stress).</summary>
    public static double ShellOut(double v, ShellForce f)
        => (int)f <= 2 ? DisplayUnits.Out(v, UnitKind.Force)
         : (int)f <= 7 ? DisplayUnits.Out(v, UnitKind.LineLoad)
         : DisplayUnits.Out(v, UnitKind.Stress);

    /// <summary>A blue→cyan→green→yellow→red colour for t in [0,1].</summary>
    public static Color Rainbow(double t)
    {
        // Out-of-range input takes the end colours instead of extrapolating past them.
        t = Math.Clamp(t, 0, 1);
        double r, g, b;
        // Four linear segments, each 0.25 wide; t = 0.6 falls in the third segment, giving r =
        // 0.4, g = 1, b = 0.
        if (t < 0.25) { r = 0; g = 4 * t; b = 1; }
        else if (t < 0.5) { r = 0; g = 1; b = 1 - 4 * (t - 0.25); }
        else if (t < 0.75) { r = 4 * (t - 0.5); g = 1; b = 0; }
        else { r = 1; g = 1 - 4 * (t - 0.75); b = 0; }
        // Each channel is lifted off zero, so no colour is pure black: r and b run 40–255 and g
        // runs 40–240. For t = 0.6 this gives (126, 240, 40).
        return Color.FromArgb(255, (int)(40 + 215 * r), (int)(40 + 200 * g), (int)(40 + 215 * b));
    }

    /// <summary>Contour plot of a shell force output (select a shell to see its element forces).</summary>
    private static void DrawShell(DrawLayer d, Camera3D cam, AnalysisResult r, ShellForce f)
    {
        // The enum value indexes both the element-centre Forces array and each corner's NodeForces
        // array.
        int index = (int)f;
        // The message goes at the same screen spot as the explanatory note drawn at the end of a
        // normal contour.
        if (r.Shells.Count == 0) { d.SText(12, 52, "The model has no shell areas.", ValueColor); return; }

        // The range covers the centre values of every shell, hidden areas included, so hiding an
        // area does not change the colours or the key.
        double min = double.MaxValue, max = double.MinValue;
        ShellElement? minE = null, maxE = null;
        foreach (ShellElement s in r.Shells)
        {
            double v = s.Forces[index];
            if (v < min) { min = v; minE = s; }
            if (v > max) { max = v; maxE = s; }
        }
        // Tiny or zero ranges give every triangle the middle colour t = 0.5. With min 2, max 6 and
        // v 5 the code gives t = 0.75, the green/yellow boundary.
        double range = max - min;
        Func<double, Color> colour = v => Rainbow(range > 1e-12 * Math.Max(Math.Abs(max), Math.Abs(min)) ? (v - min) / range : 0.5);

        // Each quad splits into four triangles through the centre, each drawn in the average of its two corner values and the centre value
        IReadOnlyList<Point3D> nodes = r.NodePositions;
        // Holds only the visible shells' node lists, which DrawMesh then outlines.
        List<int[]> quads = [];
        foreach (ShellElement s in r.Shells)
        {
            if (Renderer.IsHidden(s.Area)) continue;
            quads.Add(s.Nodes);
            Point3D centre = s.Centre;
            double mid = s.Forces[index];
            for (int k = 0; k < 4; k++)
            {
                // Triangle k uses corners k and k+1 plus the centre; the modulo closes the quad
                // from corner 3 back to corner 0.
                int next = (k + 1) % 4;
                // Corner values 4 and 6 with a centre of 5 average to 5. The node-averaged values
                // can lie outside the min/max of the centre values, so the result is clamped
                // before colouring.
                double corner = (s.NodeForces[k][index] + s.NodeForces[next][index] + mid) / 3;
                d.Triangle(nodes[s.Nodes[k]], nodes[s.Nodes[next]], centre, colour(Math.Clamp(corner, min, max)));
            }
        }
        // The mesh is drawn after the triangles so its lines lie over the contour.
        Renderer.DrawMesh(d, nodes, quads, Color.FromArgb(70, 0, 0, 0)); // the undeformed mesh over the contour

        // maxE is null only when no shell value is above double.MinValue, so for any normal data
        // the max ring is always drawn.
        if (maxE is not null)
        {
            Point3D p = maxE.Centre; d.Marker(p, MarkerShape.Ring, 10, Color.White, 1.5f); d.Text(p, "max " + ShellOut(max, f).ToString("0.###"), Color.White, 8, -8, true);
        }
        // When one element holds both extremes, as with a single shell or a constant field, only
        // one ring and label are drawn.
        if (minE is not null && !ReferenceEquals(minE, maxE))
        {
            Point3D p = minE.Centre; d.Marker(p, MarkerShape.Ring, 10, Color.White, 1.5f); d.Text(p, "min " + ShellOut(min, f).ToString("0.###"), Color.White, 8, -8, true);
        }

        // Colour key on the right
        float x = cam.Viewport.Width - 96, y0 = 70, step = 22;
        // Ten swatches from top to bottom sample t = 0.95 down to 0.05, so red sits at the top
        // next to the max label.
        for (int i = 0; i < 10; i++)
        {
            double t = 1 - (i + 0.5) / 10;
            d.SRect(x, y0 + i * step, 22, step, Rainbow(t), Color.Empty);
        }
        // Eleven labels mark the band boundaries from max down to min; with max 10 and min 0 they
        // read 10, 9, … 0, each shifted up 8 pixels to centre on its boundary.
        for (int i = 0; i <= 10; i++) d.SText(x + 28, y0 + i * step - 8, ShellOut(max - range * i / 10, f).ToString("0.###"), ValueColor);
        d.SText(x - 4, y0 - 24, ShellUnit(f), ValueColor, true);
        d.SText(12, 52, "Values per unit width, in each area's local axes (select an area to see them). Element values, averaged at the nodes within an area.", ValueColor);
    }

    #region Visible part of a member: the rigid zones hidden

    /// <summary>
    /// The stretch of an element's local curve drawn on. Normally the whole element; with the rigid zones hidden, the part between the end offsets
    /// (the clear length L0 the analysis uses). Member-free elements are always whole.
    /// </summary>
    /// <returns>True when any of the element is drawn (an element lying inside the rigid zones of both its ends is not).</returns>
    public static bool ShownPart(AnalysisElement e, out double xa, out double xb)
    {
        // The default is the whole element, which the early returns below hand back unchanged.
        xa = 0; xb = e.L;
        if (!HideRigidZones) return true;
        // Rigid-zone stubs are dropped entirely, so no diagram, envelope or spectrum curve is
        // drawn on them.
        if (e.IsRigidZone) return false; // the stub stiffening a rigid-zone member's modified end: no curve of its own
        Member? m = e.Source;
        // An element with no member, no offsets, no length or no span along the member (T0 == T1)
        // is drawn whole.
        if (m is null || (m.EndOffsetI <= 0 && m.EndOffsetJ <= 0) || e.L <= 0 || e.T1 == e.T0) return true;
        double len = m.Length;
        double ti = Math.Min(e.T0, e.T1) * len, tj = Math.Max(e.T0, e.T1) * len; // this element's stretch along the member, whichever way it runs
        // Continuing the example: a = max(3, 0.5) = 3 and b = min(6, 5) = 5, so the visible
        // stretch runs from 3 to 5 along the member.
        double a = Math.Max(ti, m.EndOffsetI), b = Math.Min(tj, len - m.EndOffsetJ); // the part of it between the two offsets
        // Empty when the element lies wholly inside one end zone.
        if (b <= a + 1e-9) return false;
        // Converts distances along the member into this element's local x. With e.L = 3 the scale
        // is 1, so the example gives xa = 0 and xb = 2.
        double scale = e.L / (tj - ti);
        if (e.T1 >= e.T0) { xa = (a - ti) * scale; xb = (b - ti) * scale; }
        else { xa = (tj - b) * scale; xb = (tj - a) * scale; }
        // The clamp stops rounding from pushing a bound outside 0..L.
        xa = Math.Clamp(xa, 0, e.L); xb = Math.Clamp(xb, 0, e.L);
        return xb > xa;
    }

    #endregion

    /// <summary>The nodes tied to a shell mesh at which member forces are averaged, cached per result.</summary>
    private static HashSet<int> ShellTiedNodes(AnalysisResult r)
    {
        // The set is built once per result object; the ConditionalWeakTable lets the entry
        // disappear together with the result instead of keeping it alive.
        if (SmoothNodes.TryGetValue(r, out HashSet<int>? cached)) return cached;
        cached = [];
        if (r.Shells.Count > 0)
        {
            // A shell node joined by exactly two frame elements is a point where one member passes through the mesh
            Dictionary<int, int> count = [];
            // Counts how many frame element ends meet at each node index.
            foreach (AnalysisElement e in r.Elements) { count.TryGetValue(e.Ni, out int c0); count[e.Ni] = c0 + 1; count.TryGetValue(e.Nj, out int c1); count[e.Nj] = c1 + 1; }
            foreach (ShellElement s in r.Shells)
                foreach (int n in s.Nodes)
                    if (count.TryGetValue(n, out int c) && c == 2) cached.Add(n);
            // A node with its own support, spring or load keeps its jump
            foreach (KeyValuePair<Model.Node, int> pair in r.NodeIndex)
                if (pair.Key.HasSupport || pair.Key.HasSpring || pair.Key.Loads.Count > 0) cached.Remove(pair.Value);
        }
        // The set reflects the supports and loads at the first call for this result; later
        // toggling of AverageAtShellNodes only decides whether DrawDiagram asks for it.
        SmoothNodes.Add(r, cached);
        return cached;
    }

    /// <summary>Draws a result on top of the current model.</summary>
    public static void Draw(DrawLayer d, Camera3D cam, DrawingModel model, AnalysisResult r, ResultView view, double deformFactor, double diagramFactor, ShellForce shellForce = ShellForce.Mxx, ISet<IModelItem>? selection = null, IModelItem? hover = null)
    {
        // These must be set before any drawing routine runs, because DrawDeformed reads them to
        // highlight items.
        _selection = selection;
        _hover = hover;
        // The shell view takes its caption from ShellDescriptions, the other views from NameOf,
        // and the result title follows after a dash when there is one.
        string caption = (view == ResultView.Shell ? ShellDescriptions[(int)shellForce] : NameOf(view)) + (r.Title.Length > 0 ? " – " + r.Title : "");
        // Spectrum terms mark a response-spectrum result, which changes how the shell, envelope
        // and deformed views are handled below.
        bool spectrum = r.Spectrum.Count > 0;
        if (view == ResultView.Shell)
        {
            // Shells are drawn for a non-envelope result, or for a spectrum envelope that has
            // shells; otherwise the caption is replaced by a prompt and nothing is drawn.
            if (r.Envelope is not null && (!spectrum || r.Shells.Count == 0)) caption = "Envelopes do not include the shell forces yet – choose a load case or a combination  –  " + r.Title;
            else
            {
                DrawShell(d, cam, r, shellForce);
                if (spectrum) caption += "  (response spectrum: the larger magnitude of static ± E)";
            }
        }
        else if (r.Envelope is not null)
        {
            // Each drawing routine returns a caption suffix such as " (Max. …)", which is appended
            // here.
            if (IsDiagram(view)) caption += DrawEnvelope(d, cam, r, ForceOf(view), diagramFactor);
            else if (view == ResultView.Reactions) { DrawEnvelopeReactions(d, cam, r.Envelope); caption += " (" + DisplayUnits.Sym(UnitKind.Force) + ")"; }
            else if (view == ResultView.Deformed && spectrum)
            {
                // The deformed view of a spectrum envelope shows only the first spectrum term's
                // shape, built by DeformedShape for its direction, without the static part.
                SpectrumTerm term = r.Spectrum[0];
                AnalysisResult shape = term.Result.DeformedShape(term.Direction);
                caption += DrawDeformed(d, cam, model, shape, deformFactor) + $"  –  E{term.Direction} part only: {shape.Title} (δxe, static part not included)";
            }
            else caption = "An envelope has no deformed shape – choose a force diagram or the reactions  –  " + r.Title;
        }
        else if (view == ResultView.Deformed) caption += DrawDeformed(d, cam, model, r, deformFactor);
        else if (IsDiagram(view)) caption += DrawDiagram(d, cam, r, ForceOf(view), diagramFactor);
        else if (view == ResultView.Reactions) { DrawReactions(d, cam, r); caption += " (" + DisplayUnits.Sym(UnitKind.Force) + ")"; }
        // The layer's Texts collection is cleared before the title is added, so with values hidden
        // the title and subtitle still show.
        if (!ShowValues) d.Texts.Clear();
        Renderer.Title(d, cam, caption, Color.FromArgb(235, 235, 235));
        // Only one subtitle is shown: the first method note if there is one, otherwise the first
        // warning.
        if (r.MethodNotes.Count > 0) Renderer.Subtitle(d, cam, r.MethodNotes[0]);
        else if (r.Warnings.Count > 0) Renderer.Subtitle(d, cam, "⚠ " + r.Warnings[0]);
    }

    #region Deformed shape

    /// <summary>
    /// The deformation is scaled so that the largest sampled translation is drawn at 5 % of the
    /// model's diagonal times the factor; the scale is shared by frame elements, shells and node
    /// markers, so they stay connected.
    /// </summary>
    private static string DrawDeformed(DrawLayer d, Camera3D cam, DrawingModel model, AnalysisResult r, double factor)
    {
        // Find the biggest displacement magnitude (sampled) to scale automatically
        double maxDisp = 0;
        // Records the undeformed position of the largest displacement, so the ring drawn at the
        // end sits on the original geometry.
        Point3D maxPoint = Point3D.Zero;
        // Each element is sampled at 11 stations, so a peak between stations can be slightly
        // understated.
        foreach (AnalysisElement e in r.Elements)
            for (int i = 0; i <= 10; i++)
            {
                double x = e.L * i / 10.0;
                double mag = e.DisplacementAt(x).Length;
                if (mag > maxDisp) { maxDisp = mag; maxPoint = e.PointAt(x); }
            }
        foreach (ShellElement s in r.Shells)
            foreach (int n in s.Nodes)
            {
                // The first three of each node's six DOFs in U are its translations, so this is
                // the translation magnitude.
                double mag = new Point3D(r.U[6 * n], r.U[6 * n + 1], r.U[6 * n + 2]).Length;
                if (mag > maxDisp) { maxDisp = mag; maxPoint = r.NodePositions[n]; }
            }
        Box3D box = model.Extents();
        // An empty model falls back to size 1, and the Max keeps the size from being zero.
        double size = box.IsEmpty ? 1.0 : Math.Max(box.Diagonal, 1e-9);
        // Example: a diagonal of 20, maxDisp 0.01 and factor 1 give a scale of 100, so the peak is
        // drawn 1 unit long (5 % of 20); with no displacement the scale is 0 and the shape is
        // drawn undeformed.
        double scale = maxDisp > 0 ? (0.05 * size) / maxDisp * factor : 0.0; // the extreme translation drawn at 5 % of the model's extent × the factor

        foreach (AnalysisElement e in r.Elements)
        {
            if (Renderer.IsHidden(e.Source)) continue;
            bool selected = _selection is not null && e.Source is not null && _selection.Contains(e.Source);
            bool hover = !selected && _hover is not null && ReferenceEquals(_hover, e.Source);
            Point3D prev = e.PointAt(0) + e.DisplacementAt(0) * scale;
            for (int i = 1; i <= 10; i++)
            {
                double x = e.L * i / 10.0;
                Point3D p = e.PointAt(x) + e.DisplacementAt(x) * scale;
                // The thick highlight goes down first so that the thin deformed line is drawn on
                // top of it along the same path.
                if (selected || hover) d.Line(prev, p, selected ? Renderer.ResultSelectColor : Renderer.HoverColor, selected ? 7 : 6, dashed: false);
                d.Line(prev, p, DeformColor, 2f);
                prev = p;
            }
        }
        if (r.Shells.Count > 0)
        {
            List<int[]> shown = [];
            foreach (ShellElement s in r.Shells)
            {
                if (Renderer.IsHidden(s.Area)) continue;
                shown.Add(s.Nodes);
                Point3D p0 = Renderer.Displaced(r.NodePositions, r.U, scale, s.Nodes[0]), p1 = Renderer.Displaced(r.NodePositions, r.U, scale, s.Nodes[1]);
                Point3D p2 = Renderer.Displaced(r.NodePositions, r.U, scale, s.Nodes[2]), p3 = Renderer.Displaced(r.NodePositions, r.U, scale, s.Nodes[3]);
                // Each visible shell quad gets a translucent fill at its displaced corners, and
                // DrawMesh then outlines the displaced mesh.
                d.Quad(p0, p1, p2, p3, Color.FromArgb(45, DeformColor));
            }
            Renderer.DrawMesh(d, r.NodePositions, shown, Color.FromArgb(200, DeformColor), r.U, scale);
        }
        foreach (Node n in model.Nodes)
        {
            if (Renderer.IsHidden(n)) continue;
            // Node markers use the result's own node displacements with the same scale as the
            // element curves, so they sit on the curve ends.
            NodeDisplacement disp = r.Displacement(n);
            Point3D p = n.Position + disp.Translation * scale;
            d.Marker(p, MarkerShape.FilledSquare, 5, DeformColor);
            // The node a click or hover reaches: highlighted like the model view's (the selection colour when selected)
            bool selected = _selection is not null && _selection.Contains(n);
            bool hover = !selected && _hover is not null && ReferenceEquals(_hover, n);
            if (selected || hover) d.Marker(p, MarkerShape.Ring, 14, selected ? Renderer.ResultSelectColor : Renderer.HoverColor, 2.5f);
        }
        // The returned text reports the unscaled maximum in the shown length unit.
        if (maxDisp > 0)
        {
            d.Marker(maxPoint, MarkerShape.Ring, 12, ValueColor);
            return " (Max. " + DisplayUnits.Text(maxDisp, UnitKind.Length, "0.####") + ")";
        }
        return " (no displacement)";
    }

    #endregion

    #region Diagrams

    /// <summary>World units per unit of the chosen force, so the largest value is 60 pixels high at factor 1.</summary>
    private static double DiagramScale(Camera3D cam, AnalysisResult r, EndForce f, double factor, out double vmax)
    {
        // Envelopes take the largest magnitude of both bounds at every stored station; single
        // results sample 9 stations per element. Hidden members and rigid zones also count, so
        // hiding items does not change the scale.
        vmax = 0;
        if (r.Envelope is not null)
        {
            foreach (EnvelopeElement e in r.Envelope.Elements)
                for (int i = 0; i < e.X.Length; i++)
                    vmax = Math.Max(vmax, Math.Max(Math.Abs(e.Max[(int)f, i]), Math.Abs(e.Min[(int)f, i])));
        }
        else
            foreach (AnalysisElement e in r.Elements)
                for (int i = 0; i <= 8; i++) vmax = Math.Max(vmax, Math.Abs(e.Force(f, e.L * i / 8.0)));
        // Zero means nothing to draw; callers check vmax themselves.
        if (vmax <= 0) return 0;
        double screen = 60.0; // diagram max height in pixels at factor 1
        // Example: vmax 120, 0.05 world units per pixel and factor 1 give 0.025, so a value of 120
        // is drawn 3 world units long, which is 60 pixels.
        return screen * cam.WorldPerPixel() / vmax * factor;
    }

    private static string DrawDiagram(DrawLayer d, Camera3D cam, AnalysisResult r, EndForce f, double factor)
    {
        double vmax;
        double scale = DiagramScale(cam, r, f, factor, out vmax);
        // Every sampled force is zero, so nothing is drawn.
        if (vmax <= 0) return " (Max. 0)";

        UnitKind unit = UnitOf(f);
        // The threshold, relative to the largest value, below which end and extreme labels are
        // suppressed.
        double eps = 1e-6 * vmax;

        // Group elements per spatial member
        var byMember = new Dictionary<Member, List<AnalysisElement>>();
        // The pieces of each member are kept in this order, which the neighbour pairing below
        // depends on.
        foreach (AnalysisElement e in r.Elements) // global-stiffness order = fill order of each member's pieces
        {
            if (!byMember.TryGetValue(e.Source, out List<AnalysisElement>? grp)) byMember[e.Source] = grp = [];
            grp.Add(e);
        }
        // Null turns off the averaging; with it on, the cached set from ShellTiedNodes is used.
        HashSet<int>? tied = AverageAtShellNodes ? ShellTiedNodes(r) : null;
        // suggest tracks the largest drawn magnitude over all members; suggestSigned multiplies by
        // sgn (±1) again, which gives back the analysis sign for the caption.
        double suggest = 0; double suggestSigned = 0;
        foreach (var kvp in byMember)
        {
            if (Renderer.IsHidden(kvp.Key)) continue;
            // With the rigid zones hidden each piece keeps only its part between the end offsets, and the diagram spans that part
            List<AnalysisElement> parts = []; List<double> partA = [], partB = [];
            // Pieces with no visible part are skipped, so two consecutive pieces in parts can fail
            // the shared-node test below.
            foreach (AnalysisElement e in kvp.Value) if (ShownPart(e, out double xa, out double xb)) { parts.Add(e); partA.Add(xa); partB.Add(xb); }
            if (parts.Count == 0) continue;
            // Corrections start at zero, so with no tied nodes the pieces are drawn with their own
            // end values.
            double[] preA = new double[parts.Count], preB = new double[parts.Count]; // corrections at each piece's start and end so neighbours meet at an averaged node
            if (tied is not null && tied.Count > 0)
                for (int k = 0; k + 1 < parts.Count; k++)
                {
                    AnalysisElement a = parts[k], b = parts[k + 1];
                    // Averages only where one piece's end node is the next piece's start node and
                    // that node is in the tied set.
                    if (a.Nj != b.Ni || !tied.Contains(a.Nj)) continue; // adjacent pieces of one member, tied at a shell mesh node only
                    double ja = a.Force(f, a.L), jb = b.Force(f, 0), mid = (ja + jb) / 2;
                    // Example: ja = 10 and jb = 14 give mid = 12, so preB[k] = 2 and preA[k+1] =
                    // −2; both pieces then meet at 12.
                    preB[k] = mid - ja; preA[k + 1] = mid - jb;
                }
            double mx = double.MinValue, mn = double.MaxValue;
            Point3D posMax = Point3D.Zero, posMin = Point3D.Zero;
            double end0 = 0, end1 = 0;
            for (int p = 0; p < parts.Count; p++)
            {
                AnalysisElement e = parts[p];
                Point3D dir = ShownDirection(f, e); // the diagram's direction as shown
                double sgn = ShownSign(f, e);
                Point3D prevBase = Point3D.Zero, prevTip = Point3D.Zero; double prevValue = 0; // last station's base (on the local curve), tipped top, and drawn value
                for (int i = 0; i <= 12; i++)
                {
                    double x = partA[p] + (partB[p] - partA[p]) * i / 12.0;
                    // Each correction fades linearly to zero across its piece: preA counts fully
                    // at station 0 and preB fully at station 12, so only the tied end moves.
                    double v = sgn * (e.Force(f, x) + preA[p] * (12 - i) / 12.0 + preB[p] * i / 12.0);
                    if (Math.Abs(v) > suggest) { suggest = Math.Abs(v); suggestSigned = sgn * v; }
                    // The tip sits off the member curve along the shown direction, at the signed
                    // value times the scale.
                    Point3D o = e.PointAt(x), tip = o + dir * (v * scale);
                    Color col = v >= 0 ? PosColor : NegColor;
                    if (i > 0)
                    {
                        d.Line(prevTip, tip, col, 2f);
                        // A strip's band colour follows the sign of its two end values added
                        // together, that is, the sign of their mean.
                        Color band = Color.FromArgb(70, (v + prevValue) >= 0 ? PosColor : NegColor);
                        // The translucent strip fills the area between the member line and the
                        // diagram for this step.
                        d.Quad(prevBase, o, tip, prevTip, band);
                    }
                    // Ordinate ticks are drawn at every third station, including both ends.
                    if (i % 3 == 0 || i == 12) d.Line(o, tip, Color.FromArgb(120, col), 1f);
                    if (v > mx) { mx = v; posMax = tip; }
                    if (v < mn) { mn = v; posMin = tip; }
                    // Only the first station of the first piece and the last station of the last
                    // piece count as member ends.
                    bool atEnd0 = p == 0 && i == 0, atEnd1 = p == parts.Count - 1 && i == 12;
                    if (atEnd0) end0 = v; if (atEnd1) end1 = v;
                    // End labels show the value as drawn, sign flip included.
                    if ((atEnd0 || atEnd1) && Math.Abs(v) > eps) d.Text(tip, DisplayUnits.Text(v, unit), ValueColor, 4, -8);
                    prevBase = o; prevTip = tip; prevValue = v;
                }
            }
            // Example: end values 50 and −20 give at = max(eps, 0.05); an interior maximum of
            // 50.02 is then not labelled, because it does not exceed 50.05.
            double at = Math.Max(eps, 1e-3 * Math.Max(Math.Abs(end0), Math.Abs(end1))); // past rounding: an interior extreme is labelled only where it exceeds both end values
            // ShownSign depends only on the member, so the first piece's sign holds for all pieces
            // and turns the drawn extreme back into the analysis value.
            if (Math.Abs(mx) > eps && mx > Math.Max(end0, end1) + at) d.Text(posMax, DisplayUnits.Text(ShownSign(f, parts[0]) * mx, unit), ValueColor, 4, -8, true);
            // The minimum label is placed below its point (offset 6), while the maximum label goes
            // above it (offset −8).
            if (Math.Abs(mn) > eps && mn < Math.Min(end0, end1) - at) d.Text(posMin, DisplayUnits.Text(ShownSign(f, parts[0]) * mn, unit), ValueColor, 4, 6, true);
        }
        // The caption reports the largest-magnitude value found over all drawn members, with its
        // analysis sign.
        return " (Max. " + DisplayUnits.Text(suggestSigned, unit) + ")";
    }

    private static string DrawEnvelope(DrawLayer d, Camera3D cam, AnalysisResult r, EndForce f, double factor)
    {
        double vmax;
        double scale = DiagramScale(cam, r, f, factor, out vmax);
        if (vmax <= 0) return " (Max. 0)";

        UnitKind unit = UnitOf(f);
        int fi = (int)f;
        // A spectrum-only envelope has only magnitudes, so it gets its own one-sided drawing.
        if (r.SpectrumOnly) return DrawSpectrumDiagram(d, r, f, scale, vmax, unit);
        double gmax = double.MinValue, gmin = double.MaxValue;
        // Per member: index 0 holds the largest shown maximum and index 1 the smallest shown
        // minimum, with the tip positions of each in extremaPt.
        var extrema = new Dictionary<Member, double[]>();
        var extremaPt = new Dictionary<Member, Point3D[]>();
        foreach (EnvelopeElement e in r.Envelope!.Elements)
        {
            AnalysisElement ae = e.Element;
            if (Renderer.IsHidden(ae.Source)) continue;
            double xa, xb;
            if (!ShownPart(ae, out xa, out xb)) continue; // the rigid zones hidden: this piece only ever takes part of the span
            // A station counts as shown when it lies within the visible part, give or take 1e-9.
            bool IN(int i) => e.X[i] >= xa - 1e-9 && e.X[i] <= xb + 1e-9;
            Point3D dir = ShownDirection(f, ae);
            bool neg = ShownSign(f, ae) < 0;
            // A flipped sign swaps the bounds: analysis Min −8 and Max 3 are shown as a maximum of
            // 8 and a minimum of −3.
            Func<int, double> shownMax = i => neg ? -e.Min[fi, i] : e.Max[fi, i]; // values as drawn: a reversed shear or moment reads as its signed equivalent
            Func<int, double> shownMin = i => neg ? -e.Max[fi, i] : e.Min[fi, i];
            if (!extrema.TryGetValue(ae.Source, out double[]? ext)) extrema[ae.Source] = ext = [double.MinValue, double.MaxValue];
            if (!extremaPt.TryGetValue(ae.Source, out Point3D[]? ptr)) extremaPt[ae.Source] = ptr = [Point3D.Zero, Point3D.Zero];
            for (int i = 0; i < e.X.Length; i++)
            {
                if (!IN(i)) continue;
                Point3D o = ae.PointAt(e.X[i]);
                Point3D tipMax = o + dir * (shownMax(i) * scale), tipMin = o + dir * (shownMin(i) * scale);
                // A segment is drawn only when the previous station is also shown, so the curves
                // break where the rigid zones begin.
                if (i > 0 && IN(i - 1))
                {
                    Point3D op = ae.PointAt(e.X[i - 1]);
                    Point3D tipMaxP = op + dir * (shownMax(i - 1) * scale), tipMinP = op + dir * (shownMin(i - 1) * scale);
                    d.Line(tipMaxP, tipMax, PosColor, 2f); // upper curve
                    d.Line(tipMinP, tipMin, NegColor, 2f); // lower curve
                    // The translucent band fills the area between the lower and upper curves.
                    d.Quad(tipMinP, tipMin, tipMax, tipMaxP, Color.FromArgb(50, 180, 180, 200));
                }
                // The caption's range uses the analysis values without the display flip.
                gmax = Math.Max(gmax, e.Max[fi, i]); gmin = Math.Min(gmin, e.Min[fi, i]);
                // The per-member extremes use the values as drawn, so each label matches the curve
                // it sits on.
                if (shownMax(i) > ext[0]) { ext[0] = shownMax(i); ptr[0] = tipMax; }
                if (shownMin(i) < ext[1]) { ext[1] = shownMin(i); ptr[1] = tipMin; }
            }
        }
        double eps2 = 1e-6 * vmax;
        foreach (var kv in extrema)
        {
            Point3D[] pt = extremaPt[kv.Key];
            if (Math.Abs(kv.Value[0]) > eps2) d.Text(pt[0], "max " + DisplayUnits.Text(kv.Value[0], unit), PosColor, 4, -8);
            if (Math.Abs(kv.Value[1]) > eps2) d.Text(pt[1], "min " + DisplayUnits.Text(kv.Value[1], unit), NegColor, 4, 6);
        }
        // gmax < gmin only if no station was shown at all, for example when every member is
        // hidden.
        return gmax < gmin ? " (Max. 0)" : $" (Max. {DisplayUnits.Text(gmax, unit)}, Min. {DisplayUnits.Text(gmin, unit)})";
    }

    /// <summary>
    /// Draws a spectrum envelope: the greater magnitude of the plus and minus responses, always positive (the sign of the direction term is unknown).
    /// The direction follows the effect's axis exactly as a regular diagram does.
    /// </summary>
    private static string DrawSpectrumDiagram(DrawLayer d, AnalysisResult r, EndForce f, double scale, double vmax, UnitKind unit)
    {
        int fi = (int)f;
        Color fill = Color.FromArgb(255, 190, 70); // ochre
        Color band = Color.FromArgb(60, 255, 190, 70);
        var extrema = new Dictionary<Member, double>();
        var extremaPt = new Dictionary<Member, Point3D>();
        foreach (EnvelopeElement e in r.Envelope!.Elements)
        {
            AnalysisElement ae = e.Element;
            if (Renderer.IsHidden(ae.Source)) continue;
            double xa, xb;
            if (!ShownPart(ae, out xa, out xb)) continue; // the rigid zones hidden: this piece only ever takes part of the span
            Point3D dir = ShownDirection(f, ae);
            for (int i = 0; i < e.X.Length; i++)
            {
                if (e.X[i] < xa - 1e-9 || e.X[i] > xb + 1e-9) continue;
                // Only Max is read: for a spectrum envelope it holds the magnitude, which is never
                // negative.
                double v = e.Max[fi, i];
                Point3D o = ae.PointAt(e.X[i]), tip = o + dir * (v * scale);
                // A segment joins this station to the previous one only when the previous station
                // also lies within the visible part.
                if (i > 0 && e.X[i - 1] >= xa - 1e-9)
                {
                    Point3D op = ae.PointAt(e.X[i - 1]), tipP = op + dir * (e.Max[fi, i - 1] * scale);
                    d.Line(tipP, tip, fill, 2f);
                    // The band runs from the member line to the curve.
                    d.Quad(op, o, tip, tipP, band); // the value is always positive: the band stays on one side
                }
                // Ordinate ticks are drawn only at the first and last stored stations.
                if (i == 0 || i == e.X.Length - 1) d.Line(o, tip, Color.FromArgb(140, fill), 1f);
                // Keeps the largest value per member and its tip, for one "±" label each.
                if (!extrema.TryGetValue(ae.Source, out double cur) || v > cur) { extrema[ae.Source] = v; extremaPt[ae.Source] = tip; }
            }
        }
        // gmax starts at 0, so the caption reads "± 0" when no member is shown.
        double eps = 1e-6 * vmax, gmax = 0;
        foreach (var kv in extrema)
        {
            gmax = Math.Max(gmax, kv.Value);
            if (kv.Value > eps) d.Text(extremaPt[kv.Key], "± " + DisplayUnits.Text(kv.Value, unit), fill, 4, -8);
        }
        return " (Max. ± " + DisplayUnits.Text(gmax, unit) + ")";
    }

    private static void DrawReactions(DrawLayer d, Camera3D cam, AnalysisResult r)
    {
        foreach (KeyValuePair<Node, Reaction> kv in r.Reactions)
        {
            if (Renderer.IsHidden(kv.Key)) continue;
            Point3D p = kv.Key.Position;
            // The arrow length is 46 pixels at the node's depth, so arrows keep a fixed screen
            // size however far the view is zoomed.
            double len = 46 * cam.WorldPerPixel(p); // a small constant screen size
            List<string> lines = [];
            for (int i = 0; i < 6; i++)
            {
                double val = kv.Value.R[i];
                // Components below 1e-9 are treated as zero and get neither an arrow nor a label
                // line.
                if (Math.Abs(val) < 1e-9) continue;
                // i % 3 picks the global x, y or z axis for both the forces and the moments, and
                // the value's sign picks the direction along it.
                Point3D ax = Renderer.GlobalAxis[i % 3] * Math.Sign(val);
                bool rot = i >= 3;
                // Moment arrows start at the node and point outward, at 0.8 of the length; force
                // arrows end at the node and point toward it.
                if (rot) Renderer.Arrow(d, cam, p, p + ax * (len * 0.8), ReactionColor, 2f, false, true);
                else Renderer.Arrow(d, cam, p - ax * len, p, ReactionColor, 2f);
                // Each label line uses the moment unit for components 3–5 and the force unit for
                // 0–2.
                lines.Add(ReactionNames[i] + " = " + DisplayUnits.Text(val, rot ? UnitKind.Moment : UnitKind.Force));
            }
            if (lines.Count > 0)
                d.Text(p, string.Join("\n", lines), ReactionColor, 10, 8);
        }
    }

    /// <summary>Labels each support with the range of its reactions over the envelope.</summary>
    private static void DrawEnvelopeReactions(DrawLayer d, Camera3D cam, EnvelopeData env)
    {
        foreach (KeyValuePair<Node, ReactionRange> kv in env.Reactions)
        {
            if (Renderer.IsHidden(kv.Key)) continue;
            List<string> lines = [];
            for (int i = 0; i < 6; i++)
            {
                double max = kv.Value.Max[i], min = kv.Value.Min[i];
                // Components whose whole range is within 1e-9 of zero are left out of the label.
                if (Math.Abs(max) < 1e-9 && Math.Abs(min) < 1e-9) continue;
                UnitKind unit = i >= 3 ? UnitKind.Moment : UnitKind.Force;
                // Each line shows the range from min to max in the shown unit.
                lines.Add($"{ReactionNames[i]}: {DisplayUnits.Text(min, unit)} … {DisplayUnits.Text(max, unit)}");
            }
            if (lines.Count > 0)
                d.Text(kv.Key.Position, string.Join("\n", lines), ReactionColor, 10, 8);
        }
    }

    #endregion

    #region Report text

    /// <summary>A fixed-width value cell of a report, in the shown units.</summary>
    private static string F(double v, UnitKind k, int width = 13) => DisplayUnits.Out(v, k).ToString("0.0000").PadLeft(width);

    /// <summary>A scientific-notation cell for values that vanish on the analysis's unit scale (displacements, rotations).</summary>
    private static string F6(double v, UnitKind k = UnitKind.None) => (k == UnitKind.None ? v : DisplayUnits.Out(v, k)).ToString("0.000000E+00").PadLeft(15);

    /// <summary>A fixed-width header cell (so a name and its unit bracket line up in one column).</summary>
    private static string Head(params string[] cols)
    {
        var sb = new System.Text.StringBuilder();
        // Thirteen characters per column, the same width that F pads to, so headers line up with
        // the value cells.
        foreach (string c in cols) sb.Append(c.PadLeft(13));
        return sb.ToString();
    }

    /// <summary>A monospace text report of the results.</summary>
    public static string Report(DrawingModel model, AnalysisResult r)
    {
        // Envelope results have no single set of displacements, so they get their own range
        // report.
        if (r.Envelope is not null) return EnvelopeReport(model, r);
        var b = new System.Text.StringBuilder();
        UnitSystem u = DisplayUnits.Shown;
        // The bracketed unit names go on a second header line, under the column names.
        string fu = "[" + u.ForceName + "]", mu = "[" + u.MomentName + "]", lu = "[" + u.LengthName + "]";

        b.AppendLine($"SOLLAVIK.Frame 3D {AppInfo.Version} – {StructuralAnalysis.Name(r.Method)} (3D frame, direct stiffness method)");
        b.AppendLine("Developed by Dr. Jane Doe, Example University – freeware for teaching purposes. Contact: author@university.example");
        if (r.Loads is not null) b.AppendLine("Loads: " + (r.Loads.Combination is not null ? "combination " + r.Loads.Combination.Name + " = " + r.Loads.Combination.Formula(model.LoadCases) : "load case " + r.Loads.Name));
        b.AppendLine($"Nodes: {model.Nodes.Count}   Members: {model.Members().Count}   Areas: {model.Areas().Count}   Frame elements: {r.Elements.Count}   Shell elements: {r.Shells.Count}   Free DOFs: {r.FreeDofs}");
        // States the units the analysis itself works in, which the shown units are converted from.
        b.AppendLine($"Units: {DisplayUnits.Shown} (the analysis is done in kN, m). Global axes: Z up; rotations and moments by the right-hand rule.");
        b.AppendLine("Member forces in local axes: N > 0 tension; Mz > 0 tension on the −y face (sagging for local y up); My > 0 tension on the +z face; Vy = dMz/dx; Vz = −dMy/dx.");
        foreach (string note in r.MethodNotes) b.AppendLine(note);
        if (r.Warnings.Count > 0)
        {
            b.AppendLine().AppendLine("WARNINGS");
            foreach (string s in r.Warnings) b.AppendLine("  - " + s);
        }

        b.AppendLine().AppendLine("NODE DISPLACEMENTS");
        // The displacement columns are 15 wide, matching F6's padding; node ids are right-aligned
        // in 7 characters.
        b.AppendLine("   Node" + "Ux".PadLeft(15) + "Uy".PadLeft(15) + "Uz".PadLeft(15) + "Rx".PadLeft(15) + "Ry".PadLeft(15) + "Rz".PadLeft(15));
        b.AppendLine("       " + lu.PadLeft(15) + lu.PadLeft(15) + lu.PadLeft(15) + "[rad]".PadLeft(15) + "[rad]".PadLeft(15) + "[rad]".PadLeft(15));
        foreach (Model.Node n in model.Nodes)
        {
            NodeDisplacement disp = r.Displacement(n);
            // Rotations pass UnitKind.None, so F6 prints them unconverted in radians.
            b.AppendLine($"{n.Id,7}{F6(disp.Ux, UnitKind.Length)}{F6(disp.Uy, UnitKind.Length)}{F6(disp.Uz, UnitKind.Length)}{F6(disp.Rx)}{F6(disp.Ry)}{F6(disp.Rz)}");
        }

        b.AppendLine().AppendLine("SUPPORT REACTIONS (global axes)");
        b.AppendLine("   Node" + Head("Fx", "Fy", "Fz", "Mx", "My", "Mz"));
        b.AppendLine("       " + Head(fu, fu, fu, mu, mu, mu));
        foreach (KeyValuePair<Node, Reaction> kv in r.Reactions)
        {
            Reaction rc = kv.Value;
            b.AppendLine($"{kv.Key.Id,7}{F(rc.Fx, UnitKind.Force)}{F(rc.Fy, UnitKind.Force)}{F(rc.Fz, UnitKind.Force)}{F(rc.Mx, UnitKind.Moment)}{F(rc.My, UnitKind.Moment)}{F(rc.Mz, UnitKind.Moment)}");
        }
        // Sum and Applied are printed as rows under the reactions; in equilibrium Sum is about
        // −Applied, so an applied Fz of −100 should show a Sum Fz of 100.
        Point3D sum = r.ReactionTotal, applied = r.AppliedTotal;
        b.AppendLine($"    Sum{F(sum.X, UnitKind.Force)}{F(sum.Y, UnitKind.Force)}{F(sum.Z, UnitKind.Force)}");
        b.AppendLine($"Applied{F(applied.X, UnitKind.Force)}{F(applied.Y, UnitKind.Force)}{F(applied.Z, UnitKind.Force)}   (equilibrium check: sum of reactions = −applied loads)");

        b.AppendLine().AppendLine("MEMBER FORCES (member local axes)");
        b.AppendLine(" Member    End" + Head("N", "Vy", "Vz", "T", "My", "Mz"));
        b.AppendLine("              " + Head(fu, fu, fu, mu, mu, mu));
        foreach (Member m in model.Members())
        {
            List<AnalysisElement> seg = [];
            // Pieces are matched by member and taken in r.Elements order, including rigid-zone
            // stubs, without any ShownPart trimming.
            foreach (AnalysisElement e in r.Elements) if (e.Source == m) seg.Add(e);
            if (seg.Count == 0) continue;
            AnalysisElement first = seg[0], last = seg[^1];
            // The start row reads the first piece at x = 0 and the end row reads the last piece at
            // its own length.
            b.AppendLine($"{m.Id,7}  start{Row(first, 0)}");
            b.AppendLine($"{"",7}    end{Row(last, last.L)}");
            // extremes over the member's pieces
            double maxM = 0, maxMy = 0;
            foreach (AnalysisElement e in seg)
                for (int i = 0; i <= 10; i++)
                {
                    double x = e.L * i / 10.0;
                    double mz = e.Mz(x), my = e.My(x);
                    // Keeps the signed value of largest magnitude, sampled at 11 stations per
                    // piece.
                    if (Math.Abs(mz) > Math.Abs(maxM)) maxM = mz;
                    if (Math.Abs(my) > Math.Abs(maxMy)) maxMy = my;
                }
            // The 52 blank characters skip the four 13-wide columns N, Vy, Vz and T, so My and Mz
            // land under their own headings.
            b.AppendLine($"{"",7}    max{"",52}{F(maxMy, UnitKind.Moment)}{F(maxM, UnitKind.Moment)}");
        }

        if (r.Shells.Count > 0)
        {
            b.AppendLine().AppendLine("SHELL AREAS (forces per unit width in each area's local axes; M > 0 = tension on the +z face; largest and smallest element values)");
            // The empty first Head cell is the max/min label column; "   Area  Elements" is 17
            // characters, matching the 7 + 10 row prefix.
            b.AppendLine("   Area  Elements" + Head("", "Mxx", "Myy", "Mxy", "Qx", "Qy", "Nxx", "Nyy", "Nxy", "σvM top", "σvM bot"));
            var forAreas = new Dictionary<AreaElement, List<ShellElement>>();
            foreach (ShellElement s in r.Shells)
            {
                if (!forAreas.TryGetValue(s.Area, out List<ShellElement>? list)) forAreas[s.Area] = list = [];
                list.Add(s);
            }
            foreach (KeyValuePair<AreaElement, List<ShellElement>> kv in forAreas)
                for (int which = 0; which < 2; which++)
                {
                    // Only the max row carries the area id and element count; the min row is
                    // indented 17 blanks to line up under them.
                    var row = new System.Text.StringBuilder(which == 0 ? $"{kv.Key.Id,7}{kv.Value.Count,10}" : new string(' ', 17));
                    row.Append((which == 0 ? "max" : "min").PadLeft(13));
                    // The loop covers all ten outputs; the index is cast to ShellForce, so
                    // ShellOut picks each column's unit.
                    for (int index = 0; index < 10; index++)
                    {
                        double val = which == 0 ? double.MinValue : double.MaxValue;
                        // Each cell takes the largest or smallest element-centre value of the
                        // area.
                        foreach (ShellElement s in kv.Value) val = which == 0 ? Math.Max(val, s.Forces[index]) : Math.Min(val, s.Forces[index]);
                        row.Append(ShellOut(val, (ShellForce)index).ToString("0.0000").PadLeft(13));
                    }
                    b.AppendLine(row.ToString());
                }
            b.AppendLine($"Units: moments {ShellUnit(ShellForce.Mxx)}, forces {ShellUnit(ShellForce.Nxx)}, stresses {ShellUnit(ShellForce.vonMises1)}.");
        }
        return b.ToString();
    }

    /// <summary>
    /// The columns come in the same order as the header: N, Vy, Vz, T, My, Mz.
    /// </summary>
    private static string Row(AnalysisElement e, double x)
        => F(e.N(x), UnitKind.Force) + F(e.Vy(x), UnitKind.Force) + F(e.Vz(x), UnitKind.Force) + F(e.T(x), UnitKind.Moment) + F(e.My(x), UnitKind.Moment) + F(e.Mz(x), UnitKind.Moment);

    private static string EnvelopeReport(DrawingModel model, AnalysisResult r)
    {
        EnvelopeData env = r.Envelope!;
        var b = new System.Text.StringBuilder();
        UnitSystem u = DisplayUnits.Shown;
        b.AppendLine($"SOLLAVIK.Frame 3D {AppInfo.Version} – {r.Title}");
        b.AppendLine("Developed by Dr. Jane Doe, Example University – freeware for teaching purposes. Contact: author@university.example");
        // MaxAt and MinAt hold indices into Sources, which name the combination behind each value
        // below.
        b.AppendLine($"Largest and smallest values over {env.Sources.Count} results: {string.Join(", ", env.Sources)}");
        b.AppendLine($"Units: {DisplayUnits.Shown}.");
        // f serves both as an index into this array and as an EndForce, so the two orders must
        // agree.
        string[] names = ["N", "Vy", "Vz", "T", "My", "Mz"];
        b.AppendLine().AppendLine("MEMBER FORCE EXTREMES (member local axes; the combination giving each value is in brackets)");
        foreach (Member m in model.Members())
        {
            List<EnvelopeElement> seg = [];
            foreach (EnvelopeElement e in env.Elements) if (e.Element.Source == m) seg.Add(e);
            if (seg.Count == 0) continue;
            b.AppendLine($"Member {m.Id}");
            for (int f = 0; f < 6; f++)
            {
                double max = double.MinValue, min = double.MaxValue;
                // These hold the Sources index that produced the current maximum and minimum.
                int im = 0, iLo = 0;
                foreach (EnvelopeElement e in seg)
                    for (int i = 0; i < e.X.Length; i++)
                    {
                        if (e.Max[f, i] > max) { max = e.Max[f, i]; im = e.MaxAt[f, i]; }
                        if (e.Min[f, i] < min) { min = e.Min[f, i]; iLo = e.MinAt[f, i]; }
                    }
                // Force components that are zero throughout the member are left out.
                if (Math.Abs(max) < 1e-9 && Math.Abs(min) < 1e-9) continue;
                UnitKind unit = UnitOf((EndForce)f);
                b.AppendLine($"   {names[f],-3} max {F(max, unit)} {DisplayUnits.Sym(unit),-6} [{env.Sources[im]}]    min {F(min, unit)} {DisplayUnits.Sym(unit),-6} [{env.Sources[iLo]}]");
            }
        }
        b.AppendLine().AppendLine("SUPPORT REACTION RANGES (global axes)");
        // One line per support, showing each nonzero component's range.
        foreach (KeyValuePair<Node, ReactionRange> kv in env.Reactions)
        {
            b.Append($"Node {kv.Key.Id,5}: ");
            for (int i = 0; i < 6; i++)
            {
                if (Math.Abs(kv.Value.Max[i]) < 1e-9 && Math.Abs(kv.Value.Min[i]) < 1e-9) continue;
                UnitKind unit = i >= 3 ? UnitKind.Moment : UnitKind.Force;
                b.Append($"{ReactionNames[i]} {DisplayUnits.Text(kv.Value.Min[i], unit)} … {DisplayUnits.Text(kv.Value.Max[i], unit)}   ");
            }
            b.AppendLine();
        }
        b.AppendLine().AppendLine("NODE DISPLACEMENT RANGES");
        // Only the three translations are listed, with five decimals.
        foreach (KeyValuePair<Node, DisplacementRange> kv in env.Displacements)
        {
            DisplacementRange r2 = kv.Value;
            b.AppendLine($"Node {kv.Key.Id,5}: Ux {DisplayUnits.Text(r2.Min[0], UnitKind.Length, "0.#####")} … {DisplayUnits.Text(r2.Max[0], UnitKind.Length, "0.#####")}   "
                + $"Uy {DisplayUnits.Text(r2.Min[1], UnitKind.Length, "0.#####")} … {DisplayUnits.Text(r2.Max[1], UnitKind.Length, "0.#####")}   "
                + $"Uz {DisplayUnits.Text(r2.Min[2], UnitKind.Length, "0.#####")} … {DisplayUnits.Text(r2.Max[2], UnitKind.Length, "0.#####")}");
        }
        return b.ToString();
    }

    #endregion
}
