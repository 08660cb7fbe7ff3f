/*
 * Records whole-model JSON snapshots so edits can be undone and redone. A caller takes Snapshot
 * before changing the model and hands it to Push afterwards. Undo and Redo save the current JSON
 * onto the opposite stack and reload the model from the popped one. Any newly recorded edit
 * discards the redo history.
 */
namespace SOLLAVIK.Frame3D.Model;

using System.Collections.Generic;

/// <summary>Snapshot-based undo/redo. A 3D model is small, so a snapshot per edit is simple and
/// robust - no per-edit inverse bookkeeping to get wrong.</summary>
public sealed class UndoStack
{
    private readonly DrawingModel _model;
    private readonly Stack<string> _undo = new();
    private readonly Stack<string> _redo = new();
    private const int Limit = 200;

    public UndoStack(DrawingModel model) => _model = model;

    public bool CanUndo => _undo.Count > 0;
    public bool CanRedo => _redo.Count > 0;

    /// <summary>Capture the current state before an edit.</summary>
    public string Snapshot() => _model.ToJson();

    /// <summary>Record an edit whose <paramref name="before"/> state was taken by
    /// <see cref="Snapshot"/>. Skipped when nothing actually changed.</summary>
    public void Push(string before)
    {
        // An unchanged model records nothing and also leaves the redo history intact.
        if (before == _model.ToJson()) return;
        _undo.Push(before);
        _redo.Clear();
        // Trim runs once the 201st snapshot lands, dropping the oldest so that 200 remain.
        if (_undo.Count > Limit) Trim(_undo);
    }

    public bool Undo()
    {
        if (!CanUndo) return false;
        _redo.Push(_model.ToJson());
        _model.LoadJson(_undo.Pop());
        return true;
    }

    public bool Redo()
    {
        if (!CanRedo) return false;
        _undo.Push(_model.ToJson());
        _model.LoadJson(_redo.Pop());
        return true;
    }

    public void Clear()
    {
        _undo.Clear();
        _redo.Clear();
    }

    private static void Trim(Stack<string> s)
    {
        // ToArray lists the newest first, so pushing the first Limit entries back in reverse
        // rebuilds the same order without the oldest ones.
        var kept = s.ToArray();
        int n = Math.Min(Limit, kept.Length);
        s.Clear();
        for (int i = n - 1; i >= 0; i--) s.Push(kept[i]);
    }
}
