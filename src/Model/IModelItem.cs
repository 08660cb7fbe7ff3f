using System.Text.Json.Serialization;
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.Model;

/// <summary>Common contract for node, line and area - supports and utilities work through it, not with concrete types.</summary>
public interface IModelItem
{
    /// <summary>The node or entity number shown to the user.</summary>
    int Id { get; }
}
