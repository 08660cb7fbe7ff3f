/*
 * Describes one drawing tool: its id, the label and single-key shortcut shown for it, and its tip
 * text, all fixed at construction. Make turns the id into a new tool object bound to the given
 * canvas, so each call yields a fresh tool rather than a shared one.
 */
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Tools;

namespace SOLLAVIK.Frame3D.UI
{
    /// <summary>One entry of the drawing tool palette / Tools menu.</summary>
    public sealed class ToolDef
    {
        public string Id { get; private set; }
        public string Label { get; private set; }
        public Keys Key { get; private set; }   // keyboard shortcut (single unmodified key)
        public string Tip { get; private set; }

        /// <summary>
        /// Stores the values as given without checking them, so an unknown id is accepted here.
        /// </summary>
        public ToolDef(string id, string label, Keys key, string tip)
        {
            Id = id; Label = label; Key = key; Tip = tip;
        }

        /// <summary>
        /// The three ids "area", "areapoly" and "opening" build the same AreaTool class and differ
        /// only in the mode passed to it.
        /// </summary>
        public Tool Make(DrawingCanvas c)
        {
            // Ids are compared exactly and case matters, so "Select" would not match "select".
            switch (Id)
            {
                case "select":      return new SelectTool(c);
                case "node":        return new NodeTool(c);
                case "line":        return new LineTool(c);
                case "arc":         return new ArcTool(c);
                case "spline":      return new SplineTool(c);
                case "move":        return new MoveTool(c);
                case "copy":        return new CopyTool(c);
                case "rotate":      return new RotateTool(c);
                case "mirror":      return new MirrorTool(c);
                case "divideshell": return new DivideShellTool(c);
                case "area":        return new AreaTool(c, AreaToolMode.Quick);
                case "areapoly":    return new AreaTool(c, AreaToolMode.Polygon);
                case "opening":     return new AreaTool(c, AreaToolMode.Opening);
                case "aload":       return new AreaLoadTool(c);
                case "support":     return new SupportTool(c);
                case "unsupport":   return new RemoveSupportTool(c);
                case "supportline": return new SupportLineTool(c);
                case "pload":       return new PointLoadTool(c);
                case "dload":       return new DistributedLoadTool(c);
                case "mpload":      return new MemberPointLoadTool(c);
                case "section":     return new AssignSectionTool(c);
                case "release":     return new ReleaseTool(c);
                // An id with no case here throws only when the tool is made, not when the ToolDef
                // is built.
                default:            throw new System.ArgumentException("Unknown tool: " + Id);
            }
        }
    }
}
