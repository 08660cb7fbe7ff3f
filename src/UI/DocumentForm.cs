/*
 * Hosts one document's drawing canvas and tools, and tracks whether the model has unsaved edits.
 * The numbered constructor builds one tool per definition, each bound to this canvas, selects the
 * "select" tool and listens for canvas edits. Edits, MarkDirty and SetSaved each change the dirty
 * flag or path and then refresh the title, which ends in " *" while dirty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.View;
using SOLLAVIK.Frame3D.Tools;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>The drawing panel hosted in each MDI document window.</summary>
public partial class DocumentForm : Form
{
    /// <summary>This document's drawing panel.</summary>
    public DrawingCanvas Canvas => canvas;

    /// <summary>Full path of the backing file, or null if never saved.</summary>
    public string? FilePath { get; private set; }

    /// <summary>Whether the model changed since the last save/load.</summary>
    public bool Dirty { get; private set; }

    /// <summary>The selectable drawing tools of this document, by id.</summary>
    public IReadOnlyDictionary<string, Tool> Tools { get; } = new Dictionary<string, Tool>();

    /// <summary>
    /// Used only in the fallback name "Untitled {n}"; the parameterless constructor leaves it at 0.
    /// </summary>
    private readonly int _number;

    /// <summary>Designer-created document.</summary>
    public DocumentForm()
    {
        InitializeComponent();
    }

    /// <summary>A document built from the host's tool registry.</summary>
    public DocumentForm(int number, IEnumerable<ToolDef> toolDefs)
        : this()
    {
        _number = number;
        var tools = new Dictionary<string, Tool>();
        foreach (ToolDef def in toolDefs)
        {
            // Dictionary.Add throws on a repeated Id, so two definitions sharing an id stop
            // construction.
            tools.Add(def.Id, def.Make(canvas));
        }
        Tools = tools;
        // The indexer throws KeyNotFoundException if no definition supplied the id "select".
        canvas.Tool = Tools["select"];
        canvas.ModelEdited += Canvas_ModelEdited;
        UpdateTitle();
    }

    /// <summary>
    /// Any edit the canvas reports makes the document dirty, even if a later edit undoes it.
    /// </summary>
    private void Canvas_ModelEdited(object? sender, EventArgs e)
    {
        Dirty = true;
        UpdateTitle();
    }

    /// <summary>Mark this document as saved to the given path.</summary>
    public void SetSaved(string path)
    {
        FilePath = path;
        Dirty = false;
        UpdateTitle();
    }

    /// <summary>Force the document into the unsaved-changes state.</summary>
    public void MarkDirty()
    {
        Dirty = true;
        UpdateTitle();
    }

    private void UpdateTitle()
    {
        // For example, document 3, never saved but edited, shows "Untitled 3 *"; after SetSaved it
        // shows only the file name.
        Text = DisplayName + (Dirty ? " *" : "");
    }

    /// <summary>File name shown in window titles, recent files and confirm prompts.</summary>
    public string DisplayName => FilePath != null ? Path.GetFileName(FilePath) : $"Untitled {_number}";

    /// <summary>True for a fresh document that has never been edited (may be reused by opens).</summary>
    public bool IsPristine => FilePath == null && !Dirty
                              && canvas.Model.Nodes.Count == 0
                              && canvas.Model.Entities.Count == 0;

    /// <summary>Keep focus on the canvas so its key handling works.</summary>
    protected override void OnActivated(EventArgs e)
    {
        base.OnActivated(e);
        canvas.Focus();
    }

    private void canvas_Click(object? sender, EventArgs e)
    {

    }
}
