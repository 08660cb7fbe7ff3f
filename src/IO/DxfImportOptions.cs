/*
 * Holds the settings a DXF import is given and the tally it returns, including a one-line summary
 * for display.
 */
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.IO;

// ── what the reader was told before it started ──────────────────────────── //
public sealed class DxfImportOptions
{
    public DxfUnit Unit = DxfUnit.Metres;
    public DxfPlane Plane = DxfPlane.AsDrawn;

    public double MergeTolerance = 0.001; // m
    public bool Points = false;           // POINT entities are read only when asked

    // On: each layer becomes a member group.
    public bool LayersAsGroups = true;

    // On: circle-polylines become area elements rather than their outline.
    // Off: every wire is a plain polyline.
    public bool Areas = true;
    public double Thickness = 0.2; // m, given to every area element the import creates
}

public sealed class DxfImportResult
{
    public List<Member> Members { get; } = [];
    public List<AreaElement> Areas { get; } = [];
    public int Nodes;
    public int Duplicates;            // duplicate lines left out

    // The unit the file declares, or null when the file declares none.
    public DxfUnit? FileUnit;
    public Dictionary<string, int> Skipped { get; } = [];   // entity types left behind

    // one-line account for the status bar and the log
    public string Summary
    {
        // For example, 12 members, no areas, 8 nodes, 2 duplicates and Skipped {TEXT: 3} read "12
        // member(s), 0 area(s), 8 new node(s), 2 duplicate line(s) left out; not read: 3 TEXT".
        // The duplicate and skipped parts appear only when they are non-zero or non-empty, and
        // skipped types follow the dictionary's enumeration order.
        get
        {
            var left = new List<string>();
            foreach (var kv in Skipped) left.Add($"{kv.Value} {kv.Key}");
            return $"{Members.Count} member(s), {Areas.Count} area(s), {Nodes} new node(s)" +
                   (Duplicates > 0 ? $", {Duplicates} duplicate line(s) left out" : "") +
                   (left.Count > 0 ? "; not read: " + string.Join(", ", left) : "");
        }
    }
}
