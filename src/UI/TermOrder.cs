/*
 * Sorts combination terms to follow the order of the shared load case list.
 */
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

// Orders combination terms by the position of their load case in the case list.
internal sealed class TermOrder
{
    private readonly List<LoadCase> _cases;

    public TermOrder(List<LoadCase> cases)
    {
        _cases = cases;
    }

    /// <summary>
    /// A case id not in the list gives -1, so its terms sort first.
    /// </summary>
    private int IndexOf(int caseId)
    {
        for (int i = 0; i < _cases.Count; i++)
            if (_cases[i].Id == caseId) return i;
        return -1;
    }

    public int Compare(CombinationTerm a, CombinationTerm b)
        => IndexOf(a.CaseId).CompareTo(IndexOf(b.CaseId));
}
