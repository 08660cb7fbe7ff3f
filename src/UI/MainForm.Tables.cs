/*
 * Holds the fixed tables the main window draws its drawing tools, support, unit, result-view and
 * text-size choices from, plus divide-shell settings shared by every window in the process and the
 * state of a member design check. Several tables are read as parallel arrays, so entries at the
 * same index belong together and their order matters. The design-check types pair a mode with a
 * reason text and the list of members it changed.
 */
using SOLLAVIK.Frame3D.IO;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.View;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SOLLAVIK.Frame3D.UI {
    public partial class MainForm : Form, IRibbonCommandHost {
        /// <summary>
        /// Each entry carries an id, a label, a shortcut key and a tooltip; no two tools share a
        /// letter, and Keys.None marks the three tools without a shortcut.
        /// </summary>
        private static readonly ToolDef[] ToolDefs = {
            new ToolDef("select", "Select", Keys.S, "Select / move  (S)"),
            new ToolDef("node", "Node", Keys.N, "Node  (N)"),
            new ToolDef("line", "Line", Keys.L, "Line member  (L)"),
            new ToolDef("arc", "Arc", Keys.A, "Arc member: start, end, point on arc  (A)"),
            new ToolDef("spline", "Spline", Keys.B, "Spline member through clicked points  (B)"),
            new ToolDef("move", "Move", Keys.M, "Move selected  (M) – type ΔX / ΔY / ΔZ and copies, or pick points"),
            new ToolDef("copy", "Copy", Keys.O, "Copy selected  (O) – type spacing ΔX / ΔY / ΔZ and number of copies, or pick points"),
            new ToolDef("rotate", "Rotate", Keys.T, "Rotate selected  (T) – type angle, axis, pivot and copies, or pick points in the work plane"),
            new ToolDef("mirror", "Mirror", Keys.E, "Mirror selected  (E) – in a global plane, the work plane, or a line picked in the work plane"),
            new ToolDef("divideshell", "Divide shell", Keys.None, "Divide the selected shell areas into smaller areas: nx × ny along their local axes, or cut by a line through two points"),
            new ToolDef("area", "Area", Keys.Q, "Shell area with 3 or 4 corners  (Q) – one object, meshed internally by the analysis"),
            new ToolDef("areapoly", "Polygon area", Keys.F, "Shell area with any number of corners  (F) – Enter or a click on the first corner closes it"),
            new ToolDef("opening", "Opening", Keys.D, "Opening in a shell area  (D) – click its corners inside the area"),
            new ToolDef("aload", "Area load", Keys.K, "Uniform loads on shell areas  (K)"),
            new ToolDef("support", "Support", Keys.U, "Assign supports to nodes  (U) – type from the list"),
            new ToolDef("unsupport", "Free", Keys.None, "Remove supports: the clicked nodes (or the selected ones) become free – restraints and springs removed"),
            new ToolDef("supportline", "Support Line", Keys.None, "Support line: click two points – every node on the line gets the support type from the list (e.g. the stud ends along a wall's base or top)"),
            new ToolDef("pload", "Point load", Keys.P, "Assign nodal forces / moments  (P)"),
            new ToolDef("dload", "Distributed load", Keys.W, "Distributed loads on members  (W) – uniform, partial or trapezoidal"),
            new ToolDef("mpload", "Member point load", Keys.J, "Concentrated force / moment at a point along members  (J)"),
            new ToolDef("section", "Assign section", Keys.C, "Assign a section to members  (C)"),
            new ToolDef("release", "Member release", Keys.H, "Member end moment releases / hinges  (H)"),
        };
        /// <summary>
        /// Free comes first, so index 0 is the "no support" choice; Custom last opens the restraint grid.
        /// </summary>
        private static readonly SupportType[] SupportChoices = {
            SupportType.Free, SupportType.Pinned, SupportType.Fixed, SupportType.RollerZ, SupportType.RollerX,
            SupportType.RollerY, SupportType.PinnedNoTwist, SupportType.RotationsFixed, SupportType.Custom,
        };
        /// <summary>
        /// Parallel to ResultViews: the name at index i selects the view at index i, so both arrays
        /// must keep the same length and order; for example index 3, "shear", maps to ShearY, not
        /// ShearZ.
        /// </summary>
        private static readonly string[] ResultViewNames = {
            "none", "deformed", "axial", "shear", "moment", "reactions", "shearz", "torsion", "momenty"
        };
        private static readonly ResultView[] ResultViews = {
            ResultView.None, ResultView.Deformed, ResultView.Axial, ResultView.ShearY, ResultView.MomentZ, ResultView.Reactions,
            ResultView.ShearZ, ResultView.Torsion, ResultView.MomentY
        };
        /// <summary>
        /// Indexed 0, 1, 2 for the work plane's x, y and z axes.
        /// </summary>
        private static readonly string[] PlaneAxisNames = {
            "its x (u) axis", "its y (v) axis", "its z (normal) axis"
        };
        // Remembered "Divide shell areas" settings — how the shells were divided last time
        // (they stay remembered while the program runs)
        private static bool s_divideByNumber = true;
        /// <summary>
        /// With the default 2, each selected shell is cut into 2 × 2 = 4 areas.
        /// </summary>
        private static int s_divideCount = 2;                       // nx = ny
        /// <summary>
        /// Two numbers separated by a space, the first for u and the second for v.
        /// </summary>
        private static string s_divideLengths = "2 3";              // target lengths along u / v
        private static DivideFrom s_divideFrom = DivideFrom.Start;
        /// <summary>
        /// In the order of the force unit combos' rows (N, kN, kip, lbf), so a row index is an index here.
        /// </summary>
        private static readonly ForceUnit[] ForceChoices = {
            ForceUnit.N, ForceUnit.kN, ForceUnit.kip, ForceUnit.lbf,
        };
        /// <summary>
        /// In the order of the length unit combos' rows (mm, m, in, ft), so a row index is an index here.
        /// </summary>
        private static readonly LengthUnit[] LengthChoices = {
            LengthUnit.mm, LengthUnit.m, LengthUnit.inch, LengthUnit.ft,
        };
        /// <summary>
        /// These three views are also in ResultViews, where they come after Reactions.
        /// </summary>
        private static readonly ResultView[] OtherForceViews = { ResultView.ShearZ, ResultView.MomentY, ResultView.Torsion };
        /// <summary>
        /// Parallel to DxfUnitNames: index 0 is millimetres in both, so the two arrays must change
        /// together.
        /// </summary>
        private static readonly DxfUnit[] DxfUnits = { DxfUnit.Millimetres, DxfUnit.Centimetres, DxfUnit.Metres, DxfUnit.Inches, DxfUnit.Feet };
        private static readonly string[] DxfUnitNames = { "Millimetres", "Centimetres", "Metres", "Inches", "Feet" };
        /// <summary>
        /// Sorted ascending, with 1.0 as the third entry.
        /// </summary>
        private static readonly double[] TextSizes = { 0.7, 0.85, 1.0, 1.2, 1.4, 1.7, 2.0, 2.5 };
        /// <summary>
        /// The corners are listed in order around the rectangle, so each corner follows the one
        /// before it along an edge.
        /// </summary>
        private static readonly string[] CornerNames = { "Front Left", "Front Right", "Back Right", "Back Left" };

        /// <summary>
        /// Changed starts as an empty list, so it is not null when the state is created, and Mode
        /// starts at Disabled, the enum's zero value.
        /// </summary>
        private sealed class DesignCheckState {
            public DesignCheckMode Mode;
            public string Why;
            public List<Model.Member> Changed = new List<Model.Member>();
        }

        /// <summary>
        /// Disabled is the first member and the default value of a DesignCheckMode field.
        /// </summary>
        private enum DesignCheckMode {
            Disabled,
            Reuse,
            FromAnalysis,
        }
    }
}
