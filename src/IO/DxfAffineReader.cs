/*
 * Splits a flat list of DXF group-code pairs into entities: a pair with code 0 starts an entity
 * named by its value, and the pairs up to the next code 0 become that entity's data.
 */
using System.Globalization;
using System.Numerics;
using SOLLAVIK.Frame3D.Geometry;
namespace SOLLAVIK.Frame3D.IO;

/// <summary>Bare-bones group-code pair as it appears in a DXF file: an integer code followed by its value.</summary>
internal sealed class DxfPair
{
    public int Code;
    public string Value;
    public DxfPair(int code, string value) { Code = code; Value = value; }
}

/// <summary>One entity parsed out of the file: a string type name and its group-code/value pairs.</summary>
internal sealed class DxfEntity
{
    public string Type;
    public List<DxfPair> Data = new();
    /// <summary>
    /// Returns the first pair with the code, or null; later pairs with the same code are never
    /// reached.
    /// </summary>
    public string Get(int code) { foreach (var p in Data) if (p.Code == code) return p.Value; return null; }
    /// <summary>
    /// A missing or unparseable value reads as 0.
    /// </summary>
    public double Number(int code) { var s = Get(code); return double.TryParse(s ?? "0", NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0; }
}

/// <summary>Walks the raw DXF pair list one entity at a time.</summary>
internal sealed class DxfEntityReader
{
    private readonly List<DxfPair> _pairs;
    private int _idx;
    public DxfEntityReader(List<DxfPair> pairs, int start) { _pairs = pairs; _idx = start; }
    public DxfEntity Next()
    {
        while (_idx < _pairs.Count && _pairs[_idx].Code != 0) _idx++;
        if (_idx >= _pairs.Count) return null;
        var ent = new DxfEntity { Type = _pairs[_idx].Value };
        _idx++;
        while (_idx < _pairs.Count && _pairs[_idx].Code != 0) ent.Data.Add(_pairs[_idx++]);
        return ent;
    }
}
