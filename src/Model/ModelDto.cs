/*
 * Plain records that System.Text.Json reads and writes for the model file. ModelDto3D is the root
 * that ModelFile.ToDto fills and FromDto reads, and NodeDto3D and NodalLoadDto3D hold per-node
 * data. Nullable properties mark optional data that ToDto leaves null at its default and FromDto
 * maps back to that default. List properties start as empty lists, so a file that omits them reads
 * as empty.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SOLLAVIK.Frame3D.Model
{
    /// <summary>
    /// The portable document model. A deliberately dumb record of the model's data — nothing
    /// here knows about the GUI, graphics or live geometry (specs/modelfile.md).
    /// </summary>
    public sealed class ModelDto3D
    {
        /// <summary>
        /// Matches ModelFile.FormatName. FromDto does not check it.
        /// </summary>
        public string Format { get; set; } = "FrameCraft3D";
        public int Version { get; set; }
        public UnitsDto? ShownUnits { get; set; }
        public int ActiveLoadCase { get; set; }
        /// <summary>
        /// Defaults to 1 when the key is absent. FromDto assigns it as read.
        /// </summary>
        public int ActiveWorkPlane { get; set; } = 1;
        public bool PDelta { get; set; }
        /// <summary>
        /// These three hold enum names, or null for the defaults: Aisc360, Lrfd and Ask.
        /// </summary>
        public string? SteelCode { get; set; }
        public string? SteelMethod { get; set; }
        public string? SteelStability { get; set; }
        /// <summary>The design's own composite-beam factors — kept only when they differ from the
        /// code defaults, so a saved project that never touched them omits the setting. Design-parameters.md §1.6.</summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public CompositeDesignFactors? CompositeFactors { get; set; }
        /// <summary>The seismic analysis definition. Optional: saved only when the model has a spectrum;
        /// an absent value loads as default settings.</summary>
        public SeismicSettings? Seismic { get; set; }
        /// <summary>The member mesh subdivision count. Defaults to 1 (no subdivision); absent in older files.</summary>
        public int MemberMesh { get; set; } = 1;

        /// <summary>The beam–shell DOF mask, in the order <c>[Ux,Uy,Uz,Rx,Ry,Rz]</c>. Absent when every
        /// DOF is kept (also in older files).</summary>
        public bool[]? BeamShellDofs { get; set; }
        /// <summary>
        /// Defaults to 1.0. FromDto applies it only when positive.
        /// </summary>
        public double ShellMesh { get; set; } = 1.0;

        public List<LoadCaseDto> LoadCases { get; set; } = new();
        public List<CombinationDto> Combinations { get; set; } = new();
        public List<NodeDto3D> Nodes { get; set; } = new();
        public List<MemberDto3D> Members { get; set; } = new();
        public List<AreaDto> Areas { get; set; } = new();
        /// <summary>
        /// Null when the model has no openings, since ToDto creates the list only on the first one.
        /// </summary>
        public List<OpeningDto>? Openings { get; set; }
        public List<MaterialDto> Materials { get; set; } = new();
        public List<SectionDto> Sections { get; set; } = new();
        /// <summary>The shell cross-section table. Optional, like <see cref="BasePlates"/>: an absent
        /// key means none, and <see cref="ModelFile.FromDto"/> creates the default "None" property, so
        /// an old file is byte-for-byte unchanged. Shell-modelling.md §2.4.</summary>
        public List<ShellSection>? ShellSections { get; set; }
        /// <summary>The column base-plate table. Optional: an absent key means none — an old file is
        /// therefore byte-for-byte unchanged. Column-connections.md §1.2.</summary>
        public List<BasePlate>? BasePlates { get; set; }
        /// <summary>The beam-connection (end-plate) table. Optional, like <see cref="BasePlates"/>:
        /// an absent key means none, so an old file is byte-for-byte unchanged. beam-connections.md §1.2.</summary>
        public List<BeamConnection>? Connections { get; set; }
        /// <summary>The brace-connection (fin-plate) table. Optional. brace-connections.md §1.</summary>
        public List<BraceConnection>? BraceConnections { get; set; }
        public List<WorkPlaneDto> WorkPlanes { get; set; } = new();
        /// <summary>
        /// Null when the grid is empty. FromDto then just clears the model's grid.
        /// </summary>
        public GridDto3D? Grid { get; set; }
    }

    public sealed class NodeDto3D
    {
        public int Id { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        /// <summary>
        /// Null for a node without support. FromDto copies at most six entries.
        /// </summary>
        public bool[]? Fix { get; set; }
        public double[]? Spring { get; set; }
        /// <summary>
        /// Written only when positive, and null reads as 0.
        /// </summary>
        public int? Diaphragm { get; set; }
        /// <summary>
        /// Written only as true, and anything else reads as false.
        /// </summary>
        public bool? DiaphragmMaster { get; set; }
        /// <summary>
        /// Holds only nonzero loads, and is null when a node has none.
        /// </summary>
        public List<NodalLoadDto3D>? Loads { get; set; }
    }

    public sealed class NodalLoadDto3D
    {
        /// <summary>
        /// Id of the load case this load belongs to. It is not checked against LoadCases on load.
        /// </summary>
        public int Case { get; set; }
        /// <summary>
        /// F is always written. A missing or short array leaves the NodalLoad's remaining entries
        /// at their starting values.
        /// </summary>
        public double[]? F { get; set; }
        /// <summary>
        /// D is written only when one of its entries is nonzero. Null leaves the NodalLoad's D at
        /// its starting values.
        /// </summary>
        public double[]? D { get; set; }
    }
}
