/*
 * Plain data shapes of a 2D drawing file, read only through Import2D.Into, which turns them into
 * the 3D model. Null lists are allowed and handled there, except Nodes and Entities, which start
 * empty.
 */
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Model.Legacy2D;

public sealed class ModelDto2D {
	/// <summary>
	/// Below 6, materials are taken from the members and moved onto sections.
	/// </summary>
	public int Version { get; set; }
	public List<MaterialDto> Materials { get; set; }
	public List<SectionDto> Sections { get; set; }
	public GridDto2D Grid { get; set; }
	/// <summary>
	/// Null means a default UnitSystem.
	/// </summary>
	public UnitsDto Units { get; set; }
	public UnitsDto ShownUnits { get; set; }
	/// <summary>
	/// Null or empty gives one default dead case.
	/// </summary>
	public List<LoadCaseDto> LoadCases { get; set; }
	public List<CombinationDto> Combinations { get; set; }
	/// <summary>
	/// Used only when above 0 and a case with that id exists.
	/// </summary>
	public int ActiveLoadCase { get; set; }
	public bool PDelta { get; set; }
	/// <summary>
	/// PDelta or DirectAnalysis also turns P-delta on.
	/// </summary>
	public AnalysisMethod AnalysisMethod { get; set; }
	public List<NodeDto2D> Nodes { get; set; } = new();
	public List<EntityDto2D> Entities { get; set; } = new();
}

public sealed class NodalLoadDto2D {
	public int Case { get; set; }
	public double Fx { get; set; }
	public double Fy { get; set; }
	public double Mz { get; set; }
	public double Dx { get; set; }
	public double Dy { get; set; }
	public double Drz { get; set; }
}

public sealed class MemberLoadDto2D {
	public int Case { get; set; }
	public double Wx { get; set; }
	public double Wy { get; set; }
	public LoadAxes Axes { get; set; }
	public List<PointLoadDto2D> Points { get; set; }
	public List<PatchDto2D> Patches { get; set; }
	public double DeltaT { get; set; }
	public double DeltaTGradient { get; set; }
}

public sealed class PatchDto2D {
	public double Start { get; set; }
	/// <summary>
	/// Defaults to 1, so a patch without End runs to the member end; both ends are clamped to 0..1.
	/// </summary>
	public double End { get; set; } = 1;
	public double Wx1 { get; set; }
	public double Wy1 { get; set; }
	public double Wx2 { get; set; }
	public double Wy2 { get; set; }
	public LoadAxes Axes { get; set; }
}

public sealed class PointLoadDto2D {
	/// <summary>
	/// Fraction along the member, clamped to 0..1.
	/// </summary>
	public double Position { get; set; }
	public double Px { get; set; }
	public double Py { get; set; }
	public double Mz { get; set; }
	public LoadAxes Axes { get; set; }
}

public sealed class GridDto2D {
	public List<GridLineDto> X { get; set; }
	/// <summary>
	/// Read into the 3D grid's Z lines.
	/// </summary>
	public List<GridLineDto> Y { get; set; }
	public bool ShowDimensions { get; set; } = true;
}

public sealed class NodeDto2D {
	public int Id { get; set; }
	public double X { get; set; }
	public double Y { get; set; }
	public bool FixX { get; set; }
	public bool FixY { get; set; }
	public bool FixRz { get; set; }
	/// <summary>
	/// Fx, Fy and Mz are read only when Loads is null, and they go to the first load case.
	/// </summary>
	public double Fx { get; set; }
	public double Fy { get; set; }
	public double Mz { get; set; }
	public List<NodalLoadDto2D> Loads { get; set; }
	public double SpringX { get; set; }
	public double SpringY { get; set; }
	public double SpringRz { get; set; }
}

public sealed class EntityDto2D {
	public int Id { get; set; }
	/// <summary>
	/// Used only for files before version 6.
	/// </summary>
	public int MaterialId { get; set; }
	public int SectionId { get; set; }
	public LineElementKind LineKind { get; set; }
	/// <summary>
	/// Must be "Line", "Arc" or "Spline"; anything else makes the import throw.
	/// </summary>
	public string Type { get; set; } = "";
	/// <summary>
	/// The first two ids are the start and end nodes.
	/// </summary>
	public List<int> Nodes { get; set; } = new();
	public double Bulge { get; set; }
	public List<double> FitPoints { get; set; }
	/// <summary>
	/// Wx, Wy and LoadAxes are read only when Loads is null.
	/// </summary>
	public double Wx { get; set; }
	public double Wy { get; set; }
	public LoadAxes LoadAxes { get; set; }
	/// <summary>
	/// Applied at index 5 of the member's releases, or at index 4 for minor-axis sections.
	/// </summary>
	public bool ReleaseStart { get; set; }
	public bool ReleaseEnd { get; set; }
	public double SpringStart { get; set; }
	public double SpringEnd { get; set; }
	public List<MemberLoadDto2D> Loads { get; set; }
	public MemberDesignDto Design { get; set; }
	public string Group { get; set; }
}
