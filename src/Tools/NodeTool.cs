/*
 * Adds one node per left click at the snapped point and records it as a single undo step; a click
 * that snaps onto an existing node adds nothing.
 */
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.UI;

namespace SOLLAVIK.Frame3D.Tools;

/// <summary>Click to drop a node on the work plane (or onto a member / grid intersection).</summary>
public sealed class NodeTool : Tool
{
    public NodeTool(DrawingCanvas c) : base(c) { }

    public override string Name => "Node";

    public override string Prompt => "Click to place a node on the work plane (or on a member / grid intersection).";

    public override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
    {
        if (e.Button != System.Windows.Forms.MouseButtons.Left) return;
        var snap = C.Snap(e.Location);
        if (snap.Node is not null) return;          // clicked on an existing node → nothing to add
        var before = C.Undo.Snapshot();
        // Gets the snapped world point; the snapshot taken just before lets one undo remove what
        // was created.
        C.Model.GetOrCreateConnectedNode(snap.World);
        C.Undo.Push(before);
        C.OnModelEdited();
    }
}
