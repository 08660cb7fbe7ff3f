/*
 * Keeps the hidden entity ids and derives from them the nodes to hide. Entities can be edited
 * directly, but the node set changes only in Prepare, so Prepare must run after an edit before Has
 * is asked about nodes.
 */
using M = SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.View;

/// <summary>
/// The set of hidden items: entity ids, and the nodes that belong only to hidden entities.
/// </summary>
public sealed class HiddenItems
{
    public bool Any => Entities.Count > 0;
    public HashSet<int> Entities { get; } = new();
    private HashSet<M.Node> _nodes = new(); // nodes of the hidden entities, minus nodes shared with non-hidden entities

    public bool Has(M.Entity? e) => e is not null && Entities.Contains(e.Id);
    public bool Has(M.Node? n) => n is not null && _nodes.Contains(n);
    /// <summary>
    /// Items that are neither an entity nor a node count as not hidden.
    /// </summary>
    public bool Has(M.IModelItem it) => it is M.Entity e ? Has(e) : it is M.Node n && Has(n);

    /// <summary>Recomputes the hidden node set from the model's entities.</summary>
    public void Prepare(M.DrawingModel model)
    {
        // Cleared first, so emptying Entities and calling Prepare unhides every node.
        _nodes = new HashSet<M.Node>();
        if (!Any)
            return;
        HashSet<M.Node> visible = new(); // nodes ALSO owned by at least one non-hidden entity: those stay drawn
        foreach (M.Entity e in model.Entities)
        {
            bool hidden = Has(e);
            foreach (M.Node n in e.Nodes)
                if (n is not null)
                {
                    if (hidden)
                        _nodes.Add(n);
                    else
                        visible.Add(n);
                }
        }
        _nodes.ExceptWith(visible); // a hidden member's end shared with a visible entity keeps its mark
    }
}
