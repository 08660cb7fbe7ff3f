/*
 * Rebuilds a 3D drawing model from a deserialized 2D drawing, placing the old drawing plane on
 * global X–Z with drawing y as global Z. Into clears the model and fills it in a fixed order:
 * units, load cases and combinations, nodes, materials and sections, members, then ids, the pre-v6
 * material split, tapers, grid, work planes and unit conversion. MemberFromDto builds each member
 * and turns its 2D loads into 3D ones through Convert, using the member's local frame at midspan.
 * Loads that older files stored without a case go to the first load case.
 */
using System.IO;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Model.Legacy2D;

public static class Import2D {
	/// <summary>
	/// Out-of-plane normal of the drawing plane; curved members are built in the plane it defines,
	/// and directions across a member in that plane come from crossing it with a tangent.
	/// </summary>
	public static readonly Point3D PlaneNormal = new Point3D(0, -1, 0);

	/// <summary>
	/// Drawing y becomes global Z and global Y stays 0, e.g. (3, 4) becomes (3, 0, 4).
	/// </summary>
	public static Point3D To3D(double x, double y) {
		return new Point3D(x, 0, y);
	}

	public static Point3D To3D(PointD p) {
		return new Point3D(p.X, 0, p.Y);
	}

	public static void Into(DrawingModel m, ModelDto2D dto) {
		// Everything is cleared first so nothing from the model that was open before survives the
		// import.
		m.Clear();
		m.LoadCases.Clear();
		m.WorkPlanes.Clear();
		// A default UnitSystem is used when the file has no units; the model is built in these
		// units and converted only at the end.
		var legacy = new UnitSystem();
		if (dto.Units != null) {
			legacy.Force = dto.Units.Force;
			legacy.Length = dto.Units.Length;
		}

		m.SetUnits(legacy.Clone());
		int legacyCase;
		if (dto.LoadCases != null && dto.LoadCases.Count > 0) {
			foreach (LoadCaseDto lc in dto.LoadCases) m.LoadCases.Add(new LoadCase {
				Id = lc.Id,
				Name = lc.Name ?? "",
				Type = lc.Type,
				SelfWeight = lc.SelfWeight,
				Description = lc.Description ?? "",
			});
		} else {
			// Files without load cases get a single dead case with id 1, so every load below has a
			// case to go to.
			m.LoadCases.Add(new LoadCase {
				Id = 1,
				Name = "D",
				Type = LoadCaseType.Dead,
				SelfWeight = 0,
				Description = "Loads from an older file",
			});
		}

		// Loads that older files kept directly on nodes and members go to this first case, whether
		// it was read or is the default one.
		legacyCase = m.LoadCases[0].Id;
		if (dto.Combinations != null)
			foreach (CombinationDto c in dto.Combinations) {
				var co = new LoadCombination {
					Id = c.Id,
					Name = c.Name ?? "",
					Type = c.Type,
					TimeEffect = c.TimeEffect
				};
				// Terms keep the case ids as written; they are not checked against the cases here.
				if (c.Terms != null) foreach (TermDto t in c.Terms) co.Terms.Add(new CombinationTerm(t.Case, t.Factor));
				m.Combinations.Add(co);
			}

		m.EnsureLibraries();
		// The active case changes only if the file names one that exists.
		if (dto.ActiveLoadCase > 0 && m.GetLoadCase(dto.ActiveLoadCase) != null) m.ActiveLoadCaseId = dto.ActiveLoadCase;
		var map = new Dictionary<int, Node>();
		foreach (NodeDto2D nd in dto.Nodes) {
			Node n = m.NewNode(nd.Id, To3D(nd.X, nd.Y));
			// Fix indices 0, 2 and 4 take the in-plane freedoms of the 2D node; the other three
			// are always fixed, which keeps the node in the plane.
			n.Fix[0] = nd.FixX;
			n.Fix[2] = nd.FixY;
			n.Fix[4] = nd.FixRz;
			n.Fix[1] = n.Fix[3] = n.Fix[5] = true;
			n.Spring[0] = nd.SpringX;
			n.Spring[2] = nd.SpringY;
			n.Spring[4] = nd.SpringRz;
			// A per-case list wins; the single Fx, Fy, Mz of older files is used only when that
			// list is null and one of them is non-zero. A later entry for the same case overwrites
			// an earlier one.
			if (nd.Loads != null)
				foreach (NodalLoadDto2D ld in nd.Loads) n.Loads[ld.Case] = NodalLoad3D(ld.Fx, ld.Fy, ld.Mz, ld.Dx, ld.Dy, ld.Drz);
			else if (nd.Fx != 0 || nd.Fy != 0 || nd.Mz != 0)
				n.Loads[legacyCase] = NodalLoad3D(nd.Fx, nd.Fy, nd.Mz, 0, 0, 0);
			m.NodeList.Add(n);
			map[n.Id] = n;
		}

		m.Materials.Clear();
		m.Sections.Clear();
		// Materials and sections replace whatever EnsureLibraries created earlier.
		if (dto.Materials != null) foreach (MaterialDto md in dto.Materials) m.Materials.Add(md.ToMaterial());
		var minor = new HashSet<int>();
		if (dto.Sections != null)
			foreach (SectionDto sd in dto.Sections) {
				m.Sections.Add(sd.ToSection());
				// Ids of minor-axis sections; members using them are turned by 90° in
				// MemberFromDto.
				if (sd.MinorAxis) minor.Add(sd.Id);
			}

		// Each member's 2D material id, needed only by the split for files before version 6.
		var legacyMaterial = new Dictionary<Member, int>();
		foreach (EntityDto2D ed in dto.Entities) {
			Member me = MemberFromDto(m, ed, map, legacyCase, minor.Contains(ed.SectionId));
			legacyMaterial[me] = ed.MaterialId;
			m.EntityList.Add(me);
		}

		m.SetNextIds();
		// The split must follow the members, since it reads their section ids, and precede
		// ResolveTapers, since it may give members new sections.
		if (dto.Version < 6) MoveMaterialsToSections(m, legacyMaterial);
		m.ResolveTapers();
		m.EnsureLibraries();
		m.Grid.Clear();
		if (dto.Grid != null) {
			m.Grid.ShowDimensions = dto.Grid.ShowDimensions;
			ModelFile.ReadLines(dto.Grid.X, m.Grid.X);
			// The 2D Y grid lines become Z lines, matching To3D.
			ModelFile.ReadLines(dto.Grid.Y, m.Grid.Z);
			m.Grid.Sort();
		}

		m.WorkPlanes.Clear();
		m.WorkPlanes.AddRange(WorkPlane.Defaults());
		m.ActiveWorkPlaneId = 2;
		// Conversion runs once, after every value is read, so all values move to the model display
		// units together; nothing is converted when the units already match.
		if (!UnitConvert.Same(legacy, DisplayUnits.Model))
			m.ConvertUnits(DisplayUnits.Model);
		if (dto.ShownUnits != null)
			m.ShownUnits = new UnitSystem { Force = dto.ShownUnits.Force, Length = dto.ShownUnits.Length };
		else
			m.ShownUnits = legacy;
		// P-delta is on if the file sets it directly or picks either analysis method that includes
		// it.
		m.PDelta = dto.PDelta || dto.AnalysisMethod == AnalysisMethod.PDelta || dto.AnalysisMethod == AnalysisMethod.DirectAnalysis;
		m.ImportedFrom2D = true; //  kept in its plane when opened
	}

	/// <summary>
	/// Forces go to indices 0 and 2 as in To3D; the moment goes to index 4 with its sign flipped
	/// because the 2D moment is about global Y while the drawing normal is −Y. Example: mz = 10
	/// gives F[4] = −10; drz is treated the same way.
	/// </summary>
	static NodalLoad NodalLoad3D(double fx, double fy, double mz, double dx, double dy, double drz) {
		return new NodalLoad {
			F = {[0] = fx, [2] = fy, [4] = -mz}, D = { [0] = dx, [2] = dy, [4] = -drz }
		};
	}

	/// <summary>
	/// An end node id not in map makes the dictionary lookup throw, and an unknown type throws
	/// InvalidDataException.
	/// </summary>
	static Member MemberFromDto(DrawingModel model, EntityDto2D ed, Dictionary<int, Node> map, int legacyCase,
		bool minor) {
		Node i = map[ed.Nodes[0]], j = map[ed.Nodes[1]];
		Member me;
		if (ed.Type == "Line") me = new LineElement(i, j);
		else if (ed.Type == "Arc") me = new ArcElement(i, j, ed.Bulge, PlaneNormal);
		else if (ed.Type == "Spline") me = SplineElement.FromLocal(i, j, ModelFile.Pairs(ed.FitPoints), PlaneNormal);
		else throw new InvalidDataException("Entity type '" + ed.Type + "' is not supported (only Line, Arc, Spline).");
		me.Id = ed.Id;
		me.SectionId = ed.SectionId;
		me.Kind = ed.LineKind;
		me.Group = ed.Group ?? "";
		me.Cursor = model.CursorRef;
		// Minor-axis sections turn the member by 90° and move releases and end springs from index
		// 5 to index 4.
		me.BetaDeg = minor ? 90 : 0;
		int cyz = minor ? 4 : 5;
		me.ReleaseI[cyz] = ed.ReleaseStart;
		me.ReleaseJ[cyz] = ed.ReleaseEnd;
		me.SpringI[cyz] = ed.SpringStart;
		me.SpringJ[cyz] = ed.SpringEnd;
		// sN is the in-plane normal to the member at midspan; sy and sz are its parts on the local
		// y and z axes there, used to split in-plane transverse loads and the thermal gradient.
		Frame3 mid = me.LocalAxesAt(0.5);
		Point3D sN = Point3D.Cross(PlaneNormal, me.TangentAt(0.5)).Normalized();
		double sy = Point3D.Dot(sN, mid.Ey), sz = Point3D.Dot(sN, mid.Ez);
		bool straight = me is LineElement;
		// Chord direction from i to j, which is local x for loads on straight members.
		Point3D ex = (j.Position - i.Position).Normalized();
		if (ed.Loads != null)
			foreach (MemberLoadDto2D l in ed.Loads) {
				var ml = new MemberLoad();
				SetUniform(ml, l.Wx, l.Wy, l.Axes, straight, ex, sy, sz);
				ml.DeltaT = l.DeltaT;
				//  the 2D gradient is about local y - the local-z one is new here
				ml.DeltaTGradient = l.DeltaTGradient * sy;
				ml.DeltaTGradientZ = l.DeltaTGradient * sz;
				if (l.Patches != null)
					foreach (PatchDto2D p in l.Patches) {
						// Ends are ordered and clamped to 0..1, e.g. Start 1.2, End 0.3 gives 0.3
						// to 1.
						var dp = new DistributedPatch {
							Start = Math.Clamp(Math.Min(p.Start, p.End), 0, 1),
							End = Math.Clamp(Math.Max(p.Start, p.End), 0, 1)
						};
						Point3D w1 = Convert(p.Wx1, p.Wy1, p.Axes, straight, ex, sy, sz, out dp.Axes);
						// Both calls use the same p.Axes, so the second one writes the same axes
						// as the first.
						Point3D w2 = Convert(p.Wx2, p.Wy2, p.Axes, straight, ex, sy, sz, out dp.Axes);
						(dp.Wx1, dp.Wy1, dp.Wz1) = (w1.X, w1.Y, w1.Z);
						(dp.Wx2, dp.Wy2, dp.Wz2) = (w2.X, w2.Y, w2.Z);
						ml.Patches.Add(dp);
					}
				if (l.Points != null)
					foreach (PointLoadDto2D p in l.Points) {
						var dp = new MemberPointLoad { Position = Math.Clamp(p.Position, 0, 1) };
						Point3D f = Convert(p.Px, p.Py, p.Axes, straight, ex, sy, sz, out dp.Axes);
						dp.Px = f.X;
						dp.Py = f.Y;
						dp.Pz = f.Z;
						Point3D mo = PlaneNormal * p.Mz; //  2D Mz is about global Y; PlaneNormal = -Y
						// Local point moments are turned into the midspan frame; global ones stay
						// as the vector (0, −Mz, 0).
						if (dp.Axes == LoadAxes.Local) mo = mid.ToLocal(mo);
						dp.Mx = mo.X;
						dp.My = mo.Y;
						dp.Mz = mo.Z;
						ml.Points.Add(dp);
					}

				me.Loads[l.Case] = ml;
			}
		else if (ed.Wx != 0 || ed.Wy != 0) {
			// Old single uniform load, read only when the per-case list is null, goes to the first
			// case.
			var ml = new MemberLoad();
			SetUniform(ml, ed.Wx, ed.Wy, ed.LoadAxes, straight, ex, sy, sz);
			me.Loads[legacyCase] = ml;
		}

		ed.Design?.ApplyTo(me);
		return me;
	}

	static void SetUniform(MemberLoad ml, double wx, double wy, LoadAxes axes, bool straight, Point3D ex, double sy,
		double sz) {
		Point3D w = Convert(wx, wy, axes, straight, ex, sy, sz, out ml.Axes);
		(ml.Wx, ml.Wy, ml.Wz) = (w.X, w.Y, w.Z);
	}

	//  a 2D load vector -> (x, y in the drawing plane): Global -> its global direction in the plane; Local -> on a
	//  straight member x along the chord and y across it in the plane (stored as global); on a curved member the
	//  local axes stay, y split onto local y and z.
	static Point3D Convert(double x, double y, LoadAxes axes, bool straight, Point3D ex, double sy, double sz,
		out LoadAxes outAxes) {
		// Global: the same mapping as To3D, e.g. (2, −5) gives (2, 0, −5).
		if (axes == LoadAxes.Global) {
			outAxes = LoadAxes.Global;
			return To3D(x, y);
		}

		// For a member along +X, ex = (1, 0, 0) and eyG = (0, 0, 1), so local (2, −5) is stored as
		// global (2, 0, −5).
		if (straight) {
			Point3D eyG = Point3D.Cross(PlaneNormal, ex);
			outAxes = LoadAxes.Global;
			return ex * x + eyG * y;
		}

		// Curved: x stays on local x and y is split by the midspan factors sy and sz.
		outAxes = LoadAxes.Local;
		return new Point3D(x, y * sy, y * sz);
	}

	//  before v6 the material was stored with each member: collect the 2D materials into a library and split each
	//  section so the members that used it keep it.
	static void MoveMaterialsToSections(DrawingModel m, Dictionary<Member, int> legacy) {
		m.EnsureLibraries();
		// mid0 replaces any material id not found in the library.
		int mid0 = m.Materials[0].Id;
		// New section ids start above the highest existing one, or at 1 when there are none.
		int nextSection = m.Sections.Count == 0 ? 1 : m.MaxSectionId() + 1;
		// A snapshot, because clones are added to m.Sections inside the loop.
		var existing = new List<Sections.Section>(m.Sections);
		foreach (Sections.Section s in existing) {
			var used = new List<Member>();
			var mats = new List<int>();
			foreach (KeyValuePair<Member, int> kv in legacy) {
				if (kv.Key.SectionId != s.Id) continue;
				used.Add(kv.Key);
				int mid = m.GetMaterial(kv.Value) != null ? kv.Value : mid0;
				if (!mats.Contains(mid)) mats.Add(mid);
			}

			// A section no member uses gets mid0.
			s.MaterialId = mats.Count > 0 ? mats[0] : mid0; //  existing, shared section keeps its name
			// Example: members of section 3 use materials 1 and 2; section 3 keeps 1, a clone with
			// the next free id takes 2 and is named after section 3 and that material, and the
			// members with material 2 move to it.
			for (int i = 1; i < mats.Count; i++) {
				int mid = mats[i];
				Sections.Section n = s.Clone();
				n.Id = nextSection++;
				n.MaterialId = mid;
				Materials.Material mt = m.GetMaterial(mid);
				n.Name = s.Name + " (" + (mt != null ? mt.Name : null) + ")";
				m.Sections.Add(n);
				foreach (Member me in used) {
					int lm = legacy[me];
					// Same fallback as above, so members with an unknown id match mid0.
					if ((m.GetMaterial(lm) != null ? lm : mid0) == mid) me.SectionId = n.Id;
				}
			}
		}
	}
}
