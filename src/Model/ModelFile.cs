/*
 * Turns a DrawingModel into the flat ModelDto3D record for System.Text.Json and rebuilds a model
 * from one. ToDto walks load cases, combinations, nodes, entities, libraries, connection tables,
 * work planes and grid. It writes null for optional data that is at its default, and FromDto maps
 * each null back to that same default. FromDto checks the version, empties the model and refills
 * it in a fixed order. Load cases and combinations come first, then nodes go into a local id
 * dictionary that members, areas and openings resolve their corner ids against. After that come
 * libraries, connection tables filtered against the rebuilt geometry, work planes, grid and
 * analysis settings. Dangling node ids, too few corners, unknown member types and newer format
 * versions throw InvalidDataException.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Model
{
    /// <summary>
    /// Converts a <see cref="DrawingModel"/> to and from the portable document model
    /// (SOLLAVIK.Frame 3D/specs/modelfile.md).
    /// </summary>
    public static class ModelFile
    {
        /// <summary>
        /// Written into every file's Format field. FromDto does not compare it; only Version is
        /// checked on load.
        /// </summary>
        public const string FormatName = "FrameCraft3D";
        /// <summary>
        /// FromDto refuses a file whose Version is higher than this. Equal or lower versions are
        /// read, and keys the file lacks fall back to defaults.
        /// </summary>
        public const int CurrentVersion = 1;

        // ---- save ----

        public static ModelDto3D ToDto(DrawingModel m)
        {
            var dto = new ModelDto3D();
            dto.Format = FormatName;
            dto.Version = CurrentVersion;
            dto.ShownUnits = new UnitsDto { Force = m.ShownUnits.Force, Length = m.ShownUnits.Length };
            dto.ActiveLoadCase = m.ActiveLoadCaseId;
            dto.ActiveWorkPlane = m.ActiveWorkPlaneId;
            dto.PDelta = m.PDelta;
            // The default code, method and stability are stored as null. Other values are stored
            // by enum name. On load, null or an unparseable name gives back Aisc360, Lrfd and
            // Ask, so a default model round-trips unchanged.
            dto.SteelCode = m.SteelCode == SteelDesignCode.Aisc360 ? null : m.SteelCode.ToString();
            dto.SteelMethod = m.SteelMethod == SteelDesignMethod.Lrfd ? null : m.SteelMethod.ToString();
            dto.SteelStability = m.SteelStability == SteelStabilityMethod.Ask ? null : m.SteelStability.ToString();
            // Null when unset or at default. FromDto turns null into a new
            // CompositeDesignFactors(), and the DTO's JsonIgnore attribute keeps the key out of
            // the file.
            dto.CompositeFactors = m.CompositeFactors == null || m.CompositeFactors.IsDefault
                                      ? null : m.CompositeFactors.Clone();
            dto.MemberMesh = m.MemberMeshElements;
            // Null means every beam–shell DOF is kept. Otherwise the bool array is cloned, so the
            // record does not share the model's array.
            dto.BeamShellDofs = m.BeamShellAllDofs ? null : (bool[])m.BeamShellDofs.Clone();
            // A case with no spectrum direction stores null. On load, null or an unknown name
            // becomes SpectrumDirection.None.
            foreach (var lc in m.LoadCases)
                dto.LoadCases.Add(new LoadCaseDto
                {
                    Id = lc.Id,
                    Name = lc.Name,
                    Type = lc.Type,
                    SelfWeight = lc.SelfWeight,
                    Description = lc.Description,
                    Spectrum = lc.Spectrum == SpectrumDirection.None ? null : lc.Spectrum.ToString()
                });

            // The seismic analysis — design codes, periods, spectrum and mass sources — is saved only
            // when the model has a spectrum.
            if (m.HasSpectrum) dto.Seismic = m.Seismic.Clone();

            // NotInDesign is written only as true, so a combination used in design carries null.
            // FromDto treats anything other than true as UseInDesign.
            foreach (var cmb in m.Combinations)
            {
                var c = new CombinationDto { Id = cmb.Id, Name = cmb.Name, Type = cmb.Type,
                                             TimeEffect = cmb.TimeEffect,
                                             NotInDesign = cmb.UseInDesign ? (bool?)null : true,
                                             Terms = new List<TermDto>() };
                foreach (var t in cmb.Terms) c.Terms.Add(new TermDto { Case = t.CaseId, Factor = t.Factor });
                dto.Combinations.Add(c);
            }

            // Supports, springs, diaphragm number, master flag and loads are each written only
            // when set. A load that is all zero for a case is skipped. The D array is kept only if
            // one of its entries is nonzero.
            foreach (Node n in m.Nodes)
            {
                var nd = new NodeDto3D { Id = n.Id, X = n.X, Y = n.Y, Z = n.Z };
                if (n.HasSupport) nd.Fix = (bool[])n.Fix.Clone();
                if (n.HasSpring) nd.Spring = (double[])n.Spring.Clone();
                if (n.Diaphragm > 0) nd.Diaphragm = n.Diaphragm;
                if (n.DiaphragmMaster) nd.DiaphragmMaster = true;
                foreach (var (caseId, load) in n.Loads)
                {
                    if (load.IsZero) continue;
                    // The list is created on the first nonzero load, so a node without loads keeps
                    // Loads null.
                    nd.Loads ??= new List<NodalLoadDto3D>();
                    nd.Loads.Add(new NodalLoadDto3D { Case = caseId, F = (double[])load.F.Clone(),
                                                      D = AnyNonZero(load.D) ? (double[])load.D.Clone() : null });
                }
                dto.Nodes.Add(nd);
            }

            // Each entity goes into one list by its runtime type: member, area or opening. An
            // entity of any other kind is not written to the file.
            foreach (Entity e in m.Entities)
            {
                if (e is Member mb) dto.Members.Add(MemberToDto(mb));
                if (e is AreaElement ab) dto.Areas.Add(AreaToDto(ab));
                if (e is OpeningElement op)
                {
                    var od = new OpeningDto { Id = op.Id };
                    foreach (Node n in op.Nodes) od.Nodes.Add(n.Id);
                    dto.Openings ??= new List<OpeningDto>();
                    dto.Openings.Add(od);
                }
            }
            dto.ShellMesh = m.ShellMeshSize;

            foreach (Material mat in m.Materials) dto.Materials.Add(MaterialDto.From(mat));
            foreach (Section sec in m.Sections) dto.Sections.Add(SectionDto.From(sec));
            // Shell properties are saved only when a property other than "None" exists — so a model with
            // every shell untagged is byte-for-byte the file it always was (EnsureShellSections re-creates
            // the default None on load). Shell-modelling.md §2.4.
            if (m.ShellSections.Count > 0)
            {
                dto.ShellSections = new System.Collections.Generic.List<ShellSection>();
                foreach (ShellSection s in m.ShellSections) dto.ShellSections.Add(s.Clone());
            }
            // Base plates are optional, like shell properties. Column-connections.md §1.2.
            if (m.BasePlates.Count > 0)
            {
                dto.BasePlates = new System.Collections.Generic.List<BasePlate>();
                // A plate is written only if its node still exists. FromDto applies the same test,
                // so a plate left on a deleted node is dropped at the next save.
                foreach (var b in m.BasePlates) if (m.NodeById(b.NodeId) != null) dto.BasePlates.Add(b.Clone());
            }
            // Beam connections (end plates) — optional, like base plates. beam-connections.md §1.2.
            if (m.Connections.Count > 0)
            {
                dto.Connections = new System.Collections.Generic.List<BeamConnection>();
                // Uses the model's own ConnectionValid. FromDto filters with the same test after
                // rebuilding the geometry.
                foreach (var c in m.Connections) if (m.ConnectionValid(c)) dto.Connections.Add(c.Clone());
            }
            // Brace connections — fin plates. brace-connections.md §1.
            if (m.BraceConnections.Count > 0)
            {
                dto.BraceConnections = new System.Collections.Generic.List<BraceConnection>();
                foreach (var c in m.BraceConnections) if (m.BraceConnectionValid(c)) dto.BraceConnections.Add(c.Clone());
            }
            // Custom grid-line distances are copied to arrays, and a null list stays null. FromDto
            // ignores zero spacings or extent and empty arrays and keeps the plane's defaults.
            foreach (WorkPlane wp in m.WorkPlanes)
                dto.WorkPlanes.Add(new WorkPlaneDto
                {
                    Id = wp.Id, Name = wp.Name, Kind = wp.Kind,
                    Origin = Arr(wp.Origin), U = Arr(wp.U), V = Arr(wp.V),
                    GridSpacing = wp.GridSpacing, GridSpacingV = wp.GridSpacingV, GridExtent = wp.GridExtent,
                    GridLinesU = wp.DistancesU?.ToArray(), GridLinesV = wp.DistancesV?.ToArray()
                });

            // An empty grid leaves Grid null. Inside a non-empty grid, an axis with no lines is
            // also null, through Lines.
            if (!m.Grid.IsEmpty)
            {
                dto.Grid = new GridDto3D { ShowDimensions = m.Grid.ShowDimensions };
                dto.Grid.X = Lines(m.Grid.X);
                dto.Grid.Y = Lines(m.Grid.Y);
                dto.Grid.Z = Lines(m.Grid.Z);
            }
            return dto;
        }

        /// <summary>
        /// Builds one shell record. Group is null when empty and ShellSection is null when zero,
        /// and FromDto restores these as "" and 0. Corners are stored as node ids, and loads that
        /// are all zero are skipped.
        /// </summary>
        private static AreaDto AreaToDto(AreaElement a)
        {
            var d = new AreaDto { Id = a.Id, Nodes = new List<int>(), Thickness = a.Thickness,
                                  MaterialId = a.MaterialId, Kind = a.Kind, Mesh = a.MeshSize,
                                  Angle = a.AngleDeg, Flip = a.FlipNormal,
                                  Group = a.Group.Length > 0 ? a.Group : null,
                                  ShellSection = a.ShellSectionId > 0 ? (int?)a.ShellSectionId : null };
            // Corner order is kept as given, because FromDto rebuilds the AreaElement from the ids
            // in this same order.
            foreach (Node n in a.Nodes) d.Nodes.Add(n.Id);
            foreach (var (caseId, load) in a.Loads)
            {
                if (load.IsZero) continue;
                d.Loads ??= new List<AreaLoadDto>();
                // G holds the global load as [x,y,z]. FromDto reads a short or missing array as
                // zero.
                d.Loads.Add(new AreaLoadDto { Case = caseId, Pressure = load.Pressure, G = Arr(load.Global) });
            }
            return d;
        }

        /// <summary>
        /// Builds one member record: end nodes by id, optional end data only when set, the geometry
        /// tag, nonzero loads and the design settings.
        /// </summary>
        private static MemberDto3D MemberToDto(Member m)
        {
            var d = new MemberDto3D { Id = m.Id, N1 = m.N1.Id, N2 = m.N2.Id, SectionId = m.SectionId,
                                      Kind = m.Kind, Beta = m.BetaDeg, Mesh = m.MeshElements,
                                      Group = m.Group.Length > 0 ? m.Group : null,
                                      Host = m.HostAreaId > 0 ? (int?)m.HostAreaId : null };
            // Releases are written only when the member reports one at that end. FromDto copies at
            // most six flags into the member's arrays.
            if (m.HasReleaseAtStart) d.ReleaseI = (bool[])m.ReleaseI.Clone();
            if (m.HasReleaseAtEnd) d.ReleaseJ = (bool[])m.ReleaseJ.Clone();
            if (AnyNonZero(m.SpringI)) d.SpringI = (double[])m.SpringI.Clone();
            if (AnyNonZero(m.SpringJ)) d.SpringJ = (double[])m.SpringJ.Clone();
            // Both offsets and the rigid factor are written together, and only when an end offset
            // is positive. Otherwise FromDto restores 0, 0 and a factor of 1.
            if (m.EndOffsetI > 0 || m.EndOffsetJ > 0)
            {
                d.OffsetI = m.EndOffsetI;
                d.OffsetJ = m.EndOffsetJ;
                d.RigidFactor = m.RigidZoneFactor;
            }
            if (m.TensionOnly) d.TensionOnly = true;

            // The Type string must match the cases FromDto switches on: "Line", "Arc" and
            // "Spline". Any other Member subclass throws NotSupportedException and aborts the
            // whole ToDto call.
            switch (m)
            {
                case LineElement:
                    d.Type = "Line";
                    break;
                case ArcElement ar:
                    d.Type = "Arc";
                    d.Bulge = ar.Bulge;
                    d.Normal = Arr(ar.PlaneNormal);
                    break;
                case SplineElement sp:
                    d.Type = "Spline";
                    d.Normal = Arr(sp.PlaneNormal);
                    d.FitPoints = new List<double>();
                    // Fit points are flattened to x,y pairs in the member's local plane, so
                    // (1,2),(3,4) becomes [1,2,3,4]. Pairs undoes this on load.
                    foreach (PointD p in sp.FitPointsLocal) { d.FitPoints.Add(p.X); d.FitPoints.Add(p.Y); }
                    break;
                default:
                    throw new NotSupportedException(m.GetType().Name);
            }

            foreach (var (caseId, load) in m.Loads)
            {
                if (load.IsZero) continue;
                var ld = new MemberLoadDto3D { Case = caseId, Wx = load.Wx, Wy = load.Wy, Wz = load.Wz,
                                               Axes = load.Axes, DeltaT = load.DeltaT,
                                               DeltaTGradient = load.DeltaTGradient, DeltaTGradientZ = load.DeltaTGradientZ };
                // Patches and point loads get lists only when there are any. Each vector is stored
                // as a three-value array that Vec reads back.
                if (load.Patches.Count > 0)
                {
                    ld.Patches = new List<PatchDto3D>();
                    foreach (DistributedPatch patch in load.Patches)
                        ld.Patches.Add(new PatchDto3D { Start = patch.Start, End = patch.End,
                                                        W1 = Arr(patch.W1), W2 = Arr(patch.W2), Axes = patch.Axes });
                }
                if (load.Points.Count > 0)
                {
                    ld.Points = new List<PointLoadDto3D>();
                    foreach (MemberPointLoad p in load.Points)
                        ld.Points.Add(new PointLoadDto3D { Position = p.Position, P = Arr(p.Force), M = Arr(p.Moment), Axes = p.Axes });
                }
                d.Loads ??= new List<MemberLoadDto3D>();
                d.Loads.Add(ld);
            }
            // Design settings are handed to MemberDesignDto in both directions: From here and
            // ApplyTo in FromDto.
            d.Design = MemberDesignDto.From(m);
            return d;
        }

        // ---- load ----

        public static void FromDto(DrawingModel m, ModelDto3D dto)
        {
            // Checked before anything is cleared, so a refused file leaves the current model as it
            // was.
            if (dto.Version > CurrentVersion)
                throw new System.IO.InvalidDataException(
                    $"This file was written by a newer version of SOLLAVIK.Frame 3D (file format {dto.Version}).");

            // LoadCases and WorkPlanes are cleared here on top of Clear, and ImportedFrom2D is
            // reset, because a file loaded here is never a 2D import.
            m.Clear();
            m.LoadCases.Clear();
            m.WorkPlanes.Clear();
            m.ImportedFrom2D = false;

            foreach (LoadCaseDto lc in dto.LoadCases)
            {
                // A null or unrecognised spectrum name falls back to None.
                var spectrum = lc.Spectrum is not null && Enum.TryParse<SpectrumDirection>(lc.Spectrum, out var sp) ? sp : SpectrumDirection.None;
                m.LoadCases.Add(new LoadCase { Id = lc.Id, Name = lc.Name ?? "", Type = lc.Type,
                                               SelfWeight = lc.SelfWeight, Description = lc.Description ?? "",
                                               Spectrum = spectrum });
            }
            // A file without seismic data gets fresh default settings, matching ToDto, which saves
            // them only when the model has a spectrum.
            m.Seismic = dto.Seismic != null ? dto.Seismic.Clone() : new SeismicSettings();
            foreach (CombinationDto cmb in dto.Combinations)
            {
                var c = new LoadCombination { Id = cmb.Id, Name = cmb.Name ?? "", Type = cmb.Type,
                                              TimeEffect = cmb.TimeEffect,
                                              UseInDesign = cmb.NotInDesign != true };
                if (cmb.Terms != null)
                    foreach (TermDto t in cmb.Terms) c.Terms.Add(new CombinationTerm(t.Case, t.Factor));
                m.Combinations.Add(c);
            }
            m.EnsureLibraries();
            // The saved active case is adopted only if it is positive and found among the cases
            // just loaded. Otherwise the model's current ActiveLoadCaseId stays.
            if (dto.ActiveLoadCase > 0 && m.GetLoadCase(dto.ActiveLoadCase) != null) m.ActiveLoadCaseId = dto.ActiveLoadCase;

            // Nodes
            var nodes = new Dictionary<int, Node>();
            // Every node goes into NodeList and into the local dictionary that members, areas and
            // openings look up below. With a duplicate id, the later node wins in the dictionary,
            // but both stay in NodeList.
            foreach (NodeDto3D nd in dto.Nodes)
            {
                Node n = m.NewNode(nd.Id, new Point3D(nd.X, nd.Y, nd.Z));
                // At most six entries are read. A shorter array leaves the rest at the new node's
                // starting values.
                if (nd.Fix != null) for (int i = 0; i < 6 && i < nd.Fix.Length; i++) n.Fix[i] = nd.Fix[i];
                if (nd.Spring != null) for (int i = 0; i < 6 && i < nd.Spring.Length; i++) n.Spring[i] = nd.Spring[i];
                n.Diaphragm = nd.Diaphragm ?? 0;
                n.DiaphragmMaster = nd.DiaphragmMaster == true;
                if (nd.Loads != null)
                    foreach (NodalLoadDto3D l in nd.Loads)
                    {
                        var load = new NodalLoad();
                        Copy(l.F, load.F);
                        Copy(l.D, load.D);
                        // A second load for the same case replaces the first.
                        n.Loads[l.Case] = load;
                    }
                m.NodeList.Add(n);
                nodes[n.Id] = n;
            }

            // Members
            foreach (MemberDto3D md in dto.Members)
            {
                // Both end nodes must already be loaded. Otherwise the whole load aborts with
                // InvalidDataException and the model stays partly filled.
                if (!nodes.TryGetValue(md.N1, out Node? a) || !nodes.TryGetValue(md.N2, out Node? b))
                    throw new System.IO.InvalidDataException($"Member {md.Id} refers to a node that does not exist.");

                // A missing normal, or one with fewer than three values, becomes +Z. Line members
                // do not use it.
                Point3D normal = Vec(md.Normal, Point3D.UnitZ);
                Member mb;
                switch (md.Type)
                {
                    case "Line":
                        mb = new LineElement(a, b);
                        break;
                    case "Arc":
                        mb = new ArcElement(a, b, md.Bulge, normal);
                        break;
                    case "Spline":
                        // Pairs drops a trailing odd value, so a broken fit-point list loses at
                        // most its last coordinate.
                        mb = SplineElement.FromLocal(a, b, Pairs(md.FitPoints), normal);
                        break;
                    default:
                        throw new System.IO.InvalidDataException($"Member type '{md.Type}' is not supported.");
                }
                mb.Id = md.Id;
                mb.SectionId = md.SectionId;
                mb.Kind = md.Kind;
                mb.BetaDeg = md.Beta;
                mb.MeshElements = md.Mesh;
                mb.Group = md.Group ?? "";
                mb.HostAreaId = md.Host ?? 0;
                mb.Cursor = m.CursorRef;
                if (md.ReleaseI != null) for (int i = 0; i < 6 && i < md.ReleaseI.Length; i++) mb.ReleaseI[i] = md.ReleaseI[i];
                if (md.ReleaseJ != null) for (int i = 0; i < 6 && i < md.ReleaseJ.Length; i++) mb.ReleaseJ[i] = md.ReleaseJ[i];
                Copy(md.SpringI, mb.SpringI);
                Copy(md.SpringJ, mb.SpringJ);
                // Absent offsets mean 0 and an absent factor means 1, which matches ToDto omitting
                // all three when neither offset is positive.
                mb.EndOffsetI = md.OffsetI ?? 0;
                mb.EndOffsetJ = md.OffsetJ ?? 0;
                mb.RigidZoneFactor = md.RigidFactor ?? 1;
                mb.TensionOnly = md.TensionOnly ?? false;

                if (md.Loads != null)
                    foreach (MemberLoadDto3D ld in md.Loads)
                    {
                        var load = new MemberLoad { Wx = ld.Wx, Wy = ld.Wy, Wz = ld.Wz, Axes = ld.Axes, DeltaT = ld.DeltaT,
                                                    DeltaTGradient = ld.DeltaTGradient, DeltaTGradientZ = ld.DeltaTGradientZ };
                        if (ld.Patches != null)
                            foreach (PatchDto3D patch in ld.Patches)
                            {
                                Point3D one = Vec(patch.W1, Point3D.Zero);
                                Point3D two = Vec(patch.W2, Point3D.Zero);
                                load.Patches.Add(new DistributedPatch
                                {
                                    Start = Math.Clamp(Math.Min(patch.Start, patch.End), 0, 1),
                                    End = Math.Clamp(Math.Max(patch.Start, patch.End), 0, 1),
                                    Wx1 = one.X, Wy1 = one.Y, Wz1 = one.Z,
                                    Wx2 = two.X, Wy2 = two.Y, Wz2 = two.Z,
                                    Axes = patch.Axes
                                });
                            }
                        if (ld.Points != null)
                            foreach (PointLoadDto3D l in ld.Points)
                            {
                                Point3D force = Vec(l.P, Point3D.Zero);
                                Point3D moment = Vec(l.M, Point3D.Zero);
                                // The position is clamped to [0,1] in the same way, so 1.2 loads
                                // as 1.
                                load.Points.Add(new MemberPointLoad { Position = Math.Clamp(l.Position, 0, 1),
                                                                      Px = force.X, Py = force.Y, Pz = force.Z,
                                                                      Mx = moment.X, My = moment.Y, Mz = moment.Z,
                                                                      Axes = l.Axes });
                            }
                        mb.Loads[ld.Case] = load;
                    }

                // Design data is applied after geometry, section and loads are set on the member.
                if (md.Design != null) md.Design.ApplyTo(mb);

                m.EntityList.Add(mb);
            }

            // Area elements (shells).
            if (dto.Areas != null)
                foreach (AreaDto ad in dto.Areas)
                {
                    var corners = new List<Node>();
                    foreach (int id in ad.Nodes)
                    {
                        if (!nodes.TryGetValue(id, out Node? n))
                            throw new System.IO.InvalidDataException($"Area {ad.Id} refers to a node that does not exist.");
                        corners.Add(n);
                    }
                    // A shell needs at least three corners. Each id must resolve, or
                    // InvalidDataException is thrown.
                    if (corners.Count < 3) throw new System.IO.InvalidDataException($"Area {ad.Id} must have at least 3 corner nodes.");
                    var a = new AreaElement(corners) { Id = ad.Id, Thickness = ad.Thickness,
                                                       MaterialId = ad.MaterialId, Kind = ad.Kind,
                                                       MeshSize = ad.Mesh, AngleDeg = ad.Angle, FlipNormal = ad.Flip,
                                                       Group = ad.Group ?? "" };
                    a.Cursor = m.CursorRef;
                    a.ShellSectionId = ad.ShellSection ?? 0;
                    if (ad.Loads != null)
                        foreach (AreaLoadDto l in ad.Loads)
                        {
                            Point3D g = Vec(l.G, Point3D.Zero);
                            a.Loads[l.Case] = new AreaLoad { Pressure = l.Pressure, Gx = g.X, Gy = g.Y, Gz = g.Z };
                        }
                    m.EntityList.Add(a);
                }

            if (dto.Openings != null)
                foreach (OpeningDto od in dto.Openings)
                {
                    var corners = new List<Node>();
                    foreach (int id in od.Nodes)
                    {
                        if (!nodes.TryGetValue(id, out Node? n))
                            throw new System.IO.InvalidDataException($"Opening {od.Id} refers to a node that does not exist.");
                        corners.Add(n);
                    }
                    // Openings follow the same rules as areas: every corner id must exist and
                    // there must be at least three.
                    if (corners.Count < 3) throw new System.IO.InvalidDataException($"Opening {od.Id} must have at least 3 corner nodes.");
                    m.EntityList.Add(new OpeningElement(corners) { Id = od.Id });
                }

            // Runs once every node and entity has been added with its saved id.
            m.SetNextIds();
            // A non-positive value keeps the model's current shell mesh size.
            if (dto.ShellMesh > 0) m.ShellMeshSize = dto.ShellMesh;

            // Materials and sections are replaced wholesale by the file's lists.
            m.Materials.Clear();
            m.Sections.Clear();
            foreach (MaterialDto md in dto.Materials) m.Materials.Add(md.ToMaterial());
            foreach (SectionDto sd in dto.Sections) m.Sections.Add(sd.ToSection());
            // Shell properties: the saved list (shell-modelling.md §2.4), then ensure "None" — an old file
            // has no list, so every area keeps the unmodelled default.
            m.ShellSections.Clear();
            if (dto.ShellSections != null)
                foreach (ShellSection s in dto.ShellSections) m.ShellSections.Add(s.Clone());
            // After the saved list is copied, EnsureShellSections runs so that areas with
            // ShellSectionId 0 still have a property to refer to.
            m.EnsureShellSections();
            // Column base plates: skip one whose column was deleted (its NodeId matches no node). An old
            // file has no BasePlates key — the list stays empty. Column-connections.md §1.2.
            m.BasePlates.Clear();
            // A plate is read only if its node exists. Otherwise it is skipped.
            if (dto.BasePlates != null)
                foreach (var b in dto.BasePlates) if (m.NodeById(b.NodeId) != null) m.BasePlates.Add(b.Clone());
            // Beam connections likewise — a joint whose members are gone is dropped. beam-connections.md §1.2.
            m.Connections.Clear();
            if (dto.Connections != null)
                foreach (var c in dto.Connections) if (m.ConnectionValid(c)) m.Connections.Add(c.Clone());
            m.BraceConnections.Clear();
            if (dto.BraceConnections != null)
                foreach (var c in dto.BraceConnections) if (m.BraceConnectionValid(c)) m.BraceConnections.Add(c.Clone());
            // Runs after both members and sections are in the model.
            m.ResolveTapers();

            m.WorkPlanes.Clear();
            foreach (WorkPlaneDto wp in dto.WorkPlanes)
            {
                var p = new WorkPlane { Id = wp.Id, Name = wp.Name ?? "Plane", Kind = wp.Kind };
                // If SetAxes rejects the saved U and V, the plane is set up again on global X and
                // Y about the same origin. Missing vectors already default to UnitX and UnitY.
                if (!p.SetAxes(Vec(wp.Origin, Point3D.Zero), Vec(wp.U, Point3D.UnitX), Vec(wp.V, Point3D.UnitY)))
                    p.SetAxes(Vec(wp.Origin, Point3D.Zero), Point3D.UnitX, Point3D.UnitY);
                // Spacings and extent are taken only when positive, and grid-line lists only when
                // non-empty. Otherwise the WorkPlane keeps its own defaults.
                if (wp.GridSpacing > 0) p.GridSpacing = wp.GridSpacing;
                if (wp.GridSpacingV > 0) p.GridSpacingV = wp.GridSpacingV;
                if (wp.GridExtent > 0) p.GridExtent = wp.GridExtent;
                if (wp.GridLinesU != null && wp.GridLinesU.Length > 0) p.DistancesU = new List<double>(wp.GridLinesU);
                if (wp.GridLinesV != null && wp.GridLinesV.Length > 0) p.DistancesV = new List<double>(wp.GridLinesV);
                m.WorkPlanes.Add(p);
            }
            // The active plane id is taken as saved, then EnsureLibraries runs again now that the
            // planes are rebuilt.
            m.ActiveWorkPlaneId = dto.ActiveWorkPlane;
            m.EnsureLibraries();

            m.Grid.Clear();
            if (dto.Grid != null)
            {
                m.Grid.ShowDimensions = dto.Grid.ShowDimensions;
                ReadLines(dto.Grid.X, m.Grid.X);
                ReadLines(dto.Grid.Y, m.Grid.Y);
                ReadLines(dto.Grid.Z, m.Grid.Z);
                // The lines are sorted after reading, so the order in the file does not matter.
                m.Grid.Sort();
            }

            // Without a ShownUnits entry the model keeps its current display units.
            if (dto.ShownUnits != null) m.ShownUnits = new UnitSystem { Force = dto.ShownUnits.Force, Length = dto.ShownUnits.Length };
            m.PDelta = dto.PDelta;
            // As in ToDto, null or an unknown name restores the defaults: Aisc360, Lrfd and
            // Ask.
            m.SteelCode = dto.SteelCode != null && Enum.TryParse<SteelDesignCode>(dto.SteelCode, out var sc) ? sc : SteelDesignCode.Aisc360;
            m.SteelMethod = dto.SteelMethod != null && Enum.TryParse<SteelDesignMethod>(dto.SteelMethod, out var sm) ? sm : SteelDesignMethod.Lrfd;
            m.SteelStability = dto.SteelStability != null && Enum.TryParse<SteelStabilityMethod>(dto.SteelStability, out var ss) ? ss : SteelStabilityMethod.Ask;
            m.CompositeFactors = dto.CompositeFactors != null ? dto.CompositeFactors.Clone() : new CompositeDesignFactors();
            // A value below 1, such as 0 in a hand-edited file, is raised to 1.
            m.MemberMeshElements = Math.Max(1, dto.MemberMesh);
            // Null means every beam–shell DOF is kept, matching how ToDto writes the mask.
            m.SetBeamShellDofs(dto.BeamShellDofs);
        }

        // ---- small helpers ----

        internal static double[] Arr(Point3D p) => new[] { p.X, p.Y, p.Z };

        /// <summary>
        /// Null or fewer than three values gives the fallback. Entries past the third are ignored.
        /// </summary>
        internal static Point3D Vec(double[]? a, Point3D fallback)
            => a is { Length: >= 3 } ? new Point3D(a[0], a[1], a[2]) : fallback;

        /// <summary>
        /// An empty array counts as all zero.
        /// </summary>
        private static bool AnyNonZero(double[] a)
        {
            foreach (double v in a) if (v != 0) return true;
            return false;
        }

        /// <summary>
        /// Copies only the overlap. A null source leaves the target untouched, a shorter source
        /// fills its own length, and a longer one is cut at the target's length.
        /// </summary>
        private static void Copy(double[]? from, double[] to)
        {
            if (from == null) return;
            for (int i = 0; i < to.Length && i < from.Length; i++) to[i] = from[i];
        }

        /// <summary>
        /// Reads consecutive pairs. An odd trailing value is dropped, so [1,2,3] gives the single
        /// point (1,2).
        /// </summary>
        internal static List<PointD> Pairs(List<double>? flat)
        {
            var list = new List<PointD>();
            if (flat == null) return list;
            for (int i = 0; i + 1 < flat.Count; i += 2) list.Add(new PointD(flat[i], flat[i + 1]));
            return list;
        }

        /// <summary>
        /// An axis with no lines returns null rather than an empty list.
        /// </summary>
        private static List<GridLineDto>? Lines(List<GridLine> lines)
        {
            if (lines.Count == 0) return null;
            var listable = new List<GridLineDto>();
            foreach (GridLine g in lines) listable.Add(new GridLineDto { Label = g.Label, Coordinate = g.Coordinate });
            return listable;
        }

        /// <summary>
        /// Appends to the target, so the caller clears it first, as FromDto does with Grid.Clear. A
        /// null label becomes "".
        /// </summary>
        internal static void ReadLines(List<GridLineDto>? from, List<GridLine> to)
        {
            if (from == null) return;
            foreach (GridLineDto g in from) to.Add(new GridLine(g.Label ?? "", g.Coordinate));
        }
    }
}
