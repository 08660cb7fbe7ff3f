/*
 * Pairs a curve member with the index of one of its control points, as found under the cursor.
 */
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>A handle of a selected member under the cursor: the member's data
/// item and the handle (control-point) index.</summary>
public sealed class HandleHit
{
    public HandleHit(CurveMember curve, int index)
    {
        Curve = curve;
        Index = index;
    }

    public CurveMember Curve { get; }
    public int Index { get; }
}
