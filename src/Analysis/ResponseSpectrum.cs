/*
 * Runs a response-spectrum seismic analysis of a frame model and caches one result per model
 * state. Run takes the mass source and asks for modes, adding more until 90 % of the mass takes
 * part. It then builds the CQC correlation matrix and the CQC base shears, and scales them to the
 * ELF base shear with T ≤ Cu·Ta. It stores per-mode force and displacement coefficients and
 * support reactions, from which Stories builds the story rows. Accidental torsion is solved as a
 * static point-load run and may be re-run for the amplifier Ax. P-Δ amplification then rescales
 * the coefficients before the rows are built a last time. TermsFor, StaticPart and AsEnvelope let
 * load combinations use the cached result as static part ± spectrum part.
 */
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Analysis;

/// <summary>
/// The response-spectrum analysis after ASCE 7. It covers the modes of the model
/// with their periods and mass ratios and the CQC combination of the modal
/// responses. It finds the ELF base shear with the T ≤ Cu·Ta limit and scales
/// to it (§12.9.1.4.1). It adds the accidental torsion (§12.8.4.2), the story
/// drifts with Cd/Ie and the stability coefficient (§12.8.7), and writes a text
/// report.
/// </summary>
public static class ResponseSpectrum
{
	internal const int Pieces = 1;

	// one analysis per model state: every combination asks for it over and over
	private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<DrawingModel, CacheEntry> Cache = new();

	/// <summary>
	/// Pairs the model's JSON snapshot with the result computed from it; equal JSON is taken as the
	/// same model state.
	/// </summary>
	private sealed class CacheEntry
	{
		public string Json;
		public SpectrumResult Result;
	}

	/// <summary>The spectrum result of the model (cached); <paramref name="progress"/> gets the step texts from the model modal analysis.</summary>
	public static SpectrumResult Get(DrawingModel model, Action<string> progress = null)
	{
		// The snapshot is taken before Run, so the stored JSON records the state the analysis
		// started from.
		string json = model.ToJson();
		// The lock covers only the lookup and the store, not Run; two callers that both miss will
		// each compute, and the later store replaces the earlier one.
		lock (Cache)
			if (Cache.TryGetValue(model, out CacheEntry entry) && entry.Json == json
				// the cached result must have the model's objects as keys
				&& SameObjects(model, entry.Result))
				return entry.Result;
		SpectrumResult result = Run(model, progress);
		lock (Cache)
		{
			// The Remove is needed because ConditionalWeakTable.Add throws when the key already
			// has an entry, as it does when a stale result is being replaced.
			Cache.Remove(model);
			Cache.Add(model, new CacheEntry { Json = json, Result = result });
		}
		return result;
	}

	/// <summary>
	/// Equal JSON does not prove the result's dictionaries are keyed by the current Node and Member
	/// instances, so every node must be in NodeIndex and every member in the first mode's element
	/// map; with no modes the members are not checked.
	/// </summary>
	private static bool SameObjects(DrawingModel model, SpectrumResult r)
	{
		foreach (Node n in model.Nodes) if (!r.NodeIndex.ContainsKey(n)) return false;
		if (r.ElementMaps.Count > 0)
			foreach (Member m in model.Members()) if (!r.ElementMaps[0].ContainsKey(m)) return false;
		return true;
	}

	/// <summary>
	/// The usable spectrum terms of a load set: the spectrum load cases with
	/// their modal result and scale factor; empty when the set has none.
	/// </summary>
	public static List<SpectrumTerm> TermsFor(DrawingModel model, LoadSet ls)
	{
		// Every nonzero factor on a spectrum load case gives one term, and all terms share the one
		// cached result, differing only in direction and factor.
		var terms = new List<SpectrumTerm>();
		if (!model.HasSpectrum) return terms;
		foreach (KeyValuePair<int, double> term in ls.Factors)
		{
			if (term.Value == 0) continue;
			LoadCase lc = model.GetLoadCase(term.Key);
			if (lc == null || lc.Spectrum == SpectrumDirection.None) continue;
			terms.Add(new SpectrumTerm { Result = Get(model), Direction = lc.Spectrum, Factor = term.Value });
		}
		return terms;
	}

	/// <summary>
	/// The load set without its spectrum terms: what the analysis runs on when a
	/// combination has spectrum terms.
	/// </summary>
	public static LoadSet StaticPart(DrawingModel model, LoadSet ls)
	{
		// Without a spectrum the set itself is returned, not a new one.
		if (!model.HasSpectrum) return ls;
		var pure = new LoadSet { Name = ls.Name, Combination = ls.Combination, Case = ls.Case };
		foreach (KeyValuePair<int, double> term in ls.Factors)
		{
			LoadCase lc = model.GetLoadCase(term.Key);
			// Only known spectrum cases are dropped; an id with no load case stays in the static
			// part with its factor.
			if (lc != null && lc.Spectrum != SpectrumDirection.None) continue;
			pure.Factors[term.Key] = term.Value;
		}
		return pure;
	}

	/// <summary>
	/// The load set whose masses the spectrum lumps in: the mass-source load
	/// case (factor 1) or a seismic combination (its factors), the dead load
	/// cases by default.
	/// </summary>
	public static LoadSet MassSource(DrawingModel model)
	{
		// A positive MassSource is a load case id and a negative one is a negated combination id;
		// for example −3 picks the combination with Id 3. Zero or an id that finds nothing falls
		// through to the dead load cases.
		int source = model.Seismic.MassSource;
		if (source > 0)
		{
			LoadCase lc = model.GetLoadCase(source);
			if (lc != null) return LoadSet.ForCase(lc);
		}
		if (source < 0)
			foreach (LoadCombination c in model.Combinations)
				if (c.Id == -source) return LoadSet.ForCombination(c);
		// Every Dead case gets factor 1; with no dead cases the set is empty.
		var ls = new LoadSet { Name = "dead load cases" };
		foreach (LoadCase lc in model.LoadCases)
			if (lc.Type == LoadCaseType.Dead) ls.Factors[lc.Id] = 1;
		return ls;
	}

	/// <summary>
	/// The result of a set with spectrum terms as an envelope: the static part
	/// ± the spectrum part (the two signs).
	/// </summary>
	public static AnalysisResult AsEnvelope(AnalysisResult r)
	{
		AnalysisResult e = Envelope.Build(new[] { r }, r.Title);
		// the envelope keeps the set's loads and spectrum terms
		e.Loads = r.Loads;
		e.Spectrum.AddRange(r.Spectrum);
		// spectrum only: no static load case with a nonzero factor
		bool staticLoaded = false;
		// The result counts as spectrum only when no static factor in the set is nonzero,
		// including when Loads is null.
		if (r.Loads != null)
			foreach (double f in r.Loads.Factors.Values) if (f != 0) staticLoaded = true;
		e.SpectrumOnly = !staticLoaded;
		foreach (KeyValuePair<Node, Reaction> p in r.Reactions) e.Reactions[p.Key] = p.Value;
		e.U = r.U;
		e.Method = r.Method;
		e.MethodNotes.AddRange(r.MethodNotes);
		// the shells: the static forces ± the scaled spectrum response, the sign
		// with the larger magnitude
		bool shells = r.Shells.Count > 0;
		// Shell forces are combined only when every term's first mode carries as many shells as
		// the result; otherwise the envelope has no shells.
		foreach (SpectrumTerm t in r.Spectrum)
			if (t.Result.Modes.Count == 0 || t.Result.Modes[0].Shape.Shells.Count != r.Shells.Count)
				shells = false;
		if (shells)
		{
			for (int s = 0; s < r.Shells.Count; s++)
			{
				ShellElement shell = r.Shells[s];
				// Slot −1 is the element force array and slots 0 to 3 are the four node force
				// arrays.
				for (int slot = -1; slot < 4; slot++)
				{
					double[] force = slot < 0 ? shell.Forces : shell.NodeForces[slot];
					for (int c = 0; c < 8; c++)
					{
						double resp = 0;
						foreach (SpectrumTerm t in r.Spectrum)
							resp += Math.Abs(t.Factor) * t.Result.ShellForce(s, c, slot, t.Direction);
						// The sign whose total has the larger magnitude is kept: force 10 with
						// response 4 gives 14, and force −10 gives −14.
						force[c] = Math.Abs(force[c] + resp) >= Math.Abs(force[c] - resp) ? force[c] + resp : force[c] - resp;
					}
					// Components 8 and 9 are computed by VonMises from the new components 0 to 7,
					// so they must be recomputed after the loop over c.
					force[8] = ShellElement.VonMises(force, shell.Area.Thickness, 1);
					force[9] = ShellElement.VonMises(force, shell.Area.Thickness, -1);
				}
			}
			e.Shells.AddRange(r.Shells);
		}
		// The envelope's sources are replaced by the two sign cases of the one set.
		e.Envelope.Sources.Clear();
		e.Envelope.Sources.Add(r.Title + " (+E)");
		e.Envelope.Sources.Add(r.Title + " (−E)");
		return e;
	}

	public static SpectrumResult Run(DrawingModel model, Action<string> progress = null)
	{
		SeismicSettings s = model.Seismic.Clone();
		// The mass source is stripped of its spectrum cases, so the masses come only from static
		// loads.
		LoadSet mass = StaticPart(model, MassSource(model));
		int ask = Math.Max(1, s.Modes);
		Action<string> modalProgress = progress == null ? null :
			msg => progress("Response spectrum: " + msg.Replace("Modal analysis: ", "modal analysis – "));
		EigenResult er = EigenAnalysis.Modal(model, mass, ask, true, 1, modalProgress);
		// §12.9.1.1: the modes reach 90 % of the mass in each direction; more
		// modes are requested (up to the cap) until they do, or the cap is hit
		int pass = 0;
		// At most four doublings, capped at 300 modes: for example 12 asked becomes 24, 48, 96 and
		// 192.
		while (s.AutoModes && pass < 4 && ask < 300)
		{
			double sumX = 0, sumY = 0;
			foreach (EigenMode m in er.Modes) { sumX += m.MassRatioX; sumY += m.MassRatioY; }
			// && binds tighter than ||: the loop stops when both directions reach 90 % (a
			// direction with no participating mass counts as met), or when fewer modes come back
			// than were asked.
			if ((sumX >= 0.9 || sumX == 0) && (sumY >= 0.9 || sumY == 0) || er.Modes.Count < ask) break;
			ask = Math.Min(300, ask * 2);
			progress?.Invoke($"Response spectrum: less than 90 % of the mass – {ask} modes …");
			er = EigenAnalysis.Modal(model, mass, ask, true, 1, modalProgress);
			pass++;
		}
		progress?.Invoke($"Response spectrum: combining the {er.Modes.Count} modes (CQC), base shears and drifts …");
		var res = new SpectrumResult { Model = model, Settings = s, ModesAsked = s.Modes };
		res.Modes.AddRange(er.Modes);
		res.Mass = er.MassTotal;
		int m_ = er.Modes.Count;
		const double g = 9.80665;
		// The damping is clamped to 0.001 to 0.5, keeping ζ² nonzero in the correlation formula.
		double zeta = Math.Clamp(s.Damping, 0.001, 0.5);

		// the circular frequencies and the CQC correlation coefficients
		res.Omega = new double[m_];
		// The eigenvalue is floored at 1e-12, so a zero or slightly negative eigenvalue gives a
		// tiny positive ω instead of NaN.
		for (int i = 0; i < m_; i++) res.Omega[i] = Math.Sqrt(Math.Max(1e-12, er.Modes[i].Value));
		res.Rho = new double[m_, m_];
		for (int i = 0; i < m_; i++)
			for (int j = 0; j < m_; j++)
			{
				// This is the CQC correlation for equal modal damping. At β = 1 both numerator and
				// denominator are 16ζ², so ρ = 1. With ζ = 0.05 and β = 0.5, ρ ≈ 0.0106/0.574 ≈
				// 0.018.
				double beta = res.Omega[j] / res.Omega[i];
				res.Rho[i, j] = 8d * zeta * zeta * (1 + beta) * Math.Pow(beta, 1.5)
					/ (Math.Pow(1 - beta * beta, 2) + 4 * zeta * zeta * beta * Math.Pow(1 + beta, 2));
			}

		var sa = new double[m_];
		// Sa is in g; it is multiplied by g wherever an acceleration is needed.
		for (int i = 0; i < m_; i++) sa[i] = s.Sa(er.Modes[i].Period);

		// base shears (CQC) per direction: V_i = M_i·Sa·g/(R/Ie), and the
		// governing periods (the mode with most mass in the direction)
		var govPeriod = new double[2];
		for (int dir = 0; dir < 2; dir++)
		{
			var vi = new double[m_];
			double best = -1;
			for (int i = 0; i < m_; i++)
			{
				EigenMode mode = er.Modes[i];
				double ratio = dir == 0 ? mode.MassRatioX : mode.MassRatioY;
				// The modal shear is the effective mass (mass ratio times total mass) times Sa·g,
				// reduced by R/Ie. The governing period is the first mode with the largest ratio
				// in the direction.
				vi[i] = ratio * er.MassTotal * sa[i] * g / (s.R / s.Ie);
				if (ratio > best) { best = ratio; govPeriod[dir] = mode.Period; }
			}
			res.Vt[dir] = res.Cqc(vi);
		}

		// T ≤ Cu·Ta (§12.8.2), hn the height above the supports
		double hn = Height(model);
		s.PeriodCoefficients(out double ct, out double x);
		// hn is floored at 1e-9 so Pow never gets zero.
		double ta = ct * Math.Pow(Math.Max(hn, 1e-9), x);
		double cuTa = s.Cu * ta;

		var caption = new string[2];
		var tUsed = new double[2];
		var cs = new double[2];
		for (int dir = 0; dir < 2; dir++)
		{
			tUsed[dir] = Math.Min(govPeriod[dir], cuTa);
			cs[dir] = s.Cs(tUsed[dir], out caption[dir]);
			res.V[dir] = cs[dir] * res.W;
			// Forces are scaled up only when Vt falls short of V: Vt = 800 and V = 1000 give 1.25.
			// Vt ≥ V, or Vt = 0, leave a factor of 1.
			res.Scale[dir] = res.Vt[dir] > 0 && res.Vt[dir] < res.V[dir] ? res.V[dir] / res.Vt[dir] : 1;
		}

		// the drifts are scaled only when Cs is governed by Eq. 12.8-6
		// (§12.9.1.4.2)
		var driftScale = new double[] { 1, 1 };
		for (int dir = 0; dir < 2; dir++)
		{
			// Cs counts as set by the S1 floor when it equals 0.5·S1/(R/Ie) within 1e-12. For
			// example S1 = 0.8, R = 8 and Ie = 1 give 0.05; if Vt < 0.05·W, the drifts are scaled
			// by 0.05·W/Vt.
			double low = s.S1 >= 0.6 ? 0.5 * s.S1 / (s.R / s.Ie) : 0;
			if (low > 0 && Math.Abs(cs[dir] - low) < 1e-12 && res.Vt[dir] > 0 && res.Vt[dir] < low * res.W)
				driftScale[dir] = low * res.W / res.Vt[dir];
		}
		res.DriftScale[0] = driftScale[0];
		res.DriftScale[1] = driftScale[1];

		// the modal coefficients per direction and mode: Γ·Sa·g/ω² over R/Ie,
		// with the drift scale for the displacements and the base-shear scale
		// and ρ for the forces
		res.ForceCoef = new double[2, m_];
		res.DispCoef = new double[2, m_];
		for (int i = 0; i < m_; i++)
		{
			EigenMode mode = er.Modes[i];
			double aOverW2 = sa[i] * g / (res.Omega[i] * res.Omega[i]);
			for (int dir = 0; dir < 2; dir++)
			{
				double gamma = dir == 0 ? mode.GammaX : mode.GammaY;
				// Γ·Sa·g/ω² is the modal displacement per unit shape, divided by ShapeScale and
				// R/Ie. s.Rho here is the settings' redundancy factor, not the correlation matrix
				// res.Rho, and it enters the forces only.
				double d = gamma * aOverW2 / mode.ShapeScale / (s.R / s.Ie);
				res.DispCoef[dir, i] = d * driftScale[dir];
				res.ForceCoef[dir, i] = d * res.Scale[dir] * s.Rho;
			}
			// One element map per mode, in mode order; SameObjects reads the first one.
			res.ElementMaps.Add(Envelope.ElementsByMember(mode.Shape));
		}

		// the modal reactions on the supported and spring dofs
		res.NodeIndex = er.Template.NodeIndex;
		int nAll = er.Mass.Length;
		for (int i = 0; i < m_; i++)
		{
			// the mode expanded to the whole node index: the free nodes, then the
			// dependent nodes' image through the constraint map
			var full = new double[nAll];
			EigenMode mode = er.Modes[i];
			// Here the shape is multiplied by ShapeScale; Stories expands the unscaled Phi and
			// applies ShapeScale in its own formula.
			for (int f = 0; f < er.Free.Length; f++) full[er.Free[f]] = mode.Phi[f] * mode.ShapeScale;
			if (er.Template.Constraints != null) er.Template.Constraints.Expand(full);
			var reaction = new double[nAll]; // K·φ on supported (prescribed) dofs
			foreach (Node node in model.Nodes)
				if (!node.HasSupport && !node.HasSpring) continue;
				else
				{
					int n = er.Template.NodeIndex[node];
					for (int i6 = 0; i6 < 6; i6++)
					{
						int dof = 6 * n + i6;
						// A fixed dof takes its row of K times the shape as reaction; a free dof
						// with a spring takes −k·u, and a fixed dof never also counts its spring.
						if (node.Fix[i6]) reaction[dof] = er.K.RowDot(dof, full);
						else if (er.SpringK != null && er.SpringK[dof] > 0) reaction[dof] = -er.SpringK[dof] * full[dof];
					}
				}
			res.ModeReactions.Add(reaction);
		}

		// The first story pass has no torsion yet; it supplies the level forces and widths that
		// AccidentalTorsion needs.
		var stories = Stories(model, res, er);
		// §12.8.4.2: accidental torsion 5 % of the width at every level; an
		// amplifier Ax > 1 (§12.8.4.3) re-runs the point cases
		if (s.AccidentalTorsion)
		{
			// The first torsion run uses the rows' Ax as built. TorsionalAmplification then sets
			// Ax from that run, and the point cases are re-run once if any Ax grew; Ax is not
			// recomputed from the second run.
			AccidentalTorsion(model, res, er, stories);
			if (TorsionalAmplification(model, res, stories))
				AccidentalTorsion(model, res, er, stories);
		}
		// Stories builds new row objects, so CopyTorsion carries Mta, level force, width and Ax
		// over by index; both lists come in the same level and direction order.
		var levelside = Stories(model, res, er); // the stories again, with the torsion response
		CopyTorsion(stories, levelside);
		// §12.8.7: θ > 0.10 multiplies the forces and drifts of the direction by
		// 1/(1−θ), θ the largest of the direction
		if (s.AmplifyTheta)
			for (int dir = 0; dir < 2; dir++)
			{
				double maxTheta = 0;
				foreach (StoryRow r in levelside) if (r.Direction == dir) maxTheta = Math.Max(maxTheta, r.Theta);
				// θ must lie strictly between 0.1 and 1: θ = 0.2 gives 1/(1 − 0.2) = 1.25, and θ ≥
				// 1 leaves Amp unchanged.
				if (maxTheta > 0.1 && maxTheta < 1) res.Amp[dir] = 1 / (1 - maxTheta);
			}
		// Stories reads ForceCoef and DispCoef, so rebuilding the rows after scaling gives
		// amplified shears, drifts and θ.
		if (res.Amp[0] > 1 || res.Amp[1] > 1)
		{
			for (int i = 0; i < m_; i++)
				for (int d = 0; d < 2; d++)
				{
					res.ForceCoef[d, i] *= res.Amp[d];
					res.DispCoef[d, i] *= res.Amp[d];
				}
			levelside = Stories(model, res, er);
			CopyTorsion(stories, levelside);
		}
		res.Stories.AddRange(levelside);
		foreach (StoryRow r in levelside)
		{
			res.MaxDriftRatio = Math.Max(res.MaxDriftRatio, r.Drift / r.Hsx);
			res.MaxTheta = Math.Max(res.MaxTheta, r.Theta);
		}
		// govPeriod is passed as a copy to the report.
		res.Report = BuildReport(model, res, er, sa, mass.Name, hn, ta, cuTa, govPeriod.ToArray(), tUsed, cs, caption);
		return res;
	}

	/// <summary>The torsional amplification Ax = (δmax/1.2δavg)², 1 to 3, at the
	/// levels with a rigid diaphragm (§12.8.4.3). Returns true when an amplifier
	/// grew over 1 so the point cases have to be re-run.</summary>
	private static bool TorsionalAmplification(DrawingModel model, SpectrumResult res, List<StoryRow> rows)
	{
		bool grew = false;
		foreach (StoryRow row in rows)
		{
			var level = new List<Node>();
			bool rigid = false;
			// A level is the nodes within 0.001 of the row height; one node with a diaphragm makes
			// the whole level rigid.
			foreach (Node n in model.Nodes)
				if (Math.Abs(n.Position.Z - row.Z) <= 0.001)
				{
					level.Add(n);
					if (n.Diaphragm > 0) rigid = true;
				}
			row.Rigid = rigid;
			if (!rigid || level.Count < 2) continue;
			int dir = row.Direction;
			var drive = dir == 0 ? SpectrumDirection.X : SpectrumDirection.Y;
			// maxPos ends as the smallest and maxNeg as the largest coordinate across the
			// direction of motion, so they mark the two edges of the level.
			double maxPos = double.MaxValue, maxNeg = double.MinValue;
			foreach (Node n in level)
			{
				double p = dir == 0 ? n.Position.Y : n.Position.X;
				maxPos = Math.Min(maxPos, p);
				maxNeg = Math.Max(maxNeg, p);
			}
			if (maxNeg - maxPos < 1e-6) continue;
			AnalysisResult tor = res.Torsion[dir];
			double ratio = 0;
			// The torsion displacement is applied with both signs, and the larger edge ratio of
			// the two is kept.
			foreach (int s in new[] { 1, -1 })
			{
				double dA = 0, dB = 0;
				foreach (Node n in level)
				{
					double p = dir == 0 ? n.Position.Y : n.Position.X;
					double t = tor != null && tor.NodeIndex.ContainsKey(n) ? tor.Displacement(n).U[dir] * res.Amp[dir] : 0;
					double total = res.ModalDisplacement(n, dir, drive) + s * t;
					if (Math.Abs(p - maxPos) <= 0.001) dA = Math.Max(dA, Math.Abs(total));
					if (Math.Abs(p - maxNeg) <= 0.001) dB = Math.Max(dB, Math.Abs(total));
				}
				double avg = (dA + dB) / 2;
				// For example edges of 15 and 5 give avg 10 and ratio 1.5, so Ax = (1.5/1.2)² ≈
				// 1.56; edges of 12 and 8 give 1.2 and Ax = 1.
				if (avg > 0) ratio = Math.Max(ratio, Math.Max(dA, dB) / avg);
			}
			if (ratio <= 0) continue;
			row.TorsionRatio = ratio;
			// Ax is clamped to 1 through 3, so it grows over 1 only when the ratio exceeds 1.2.
			row.Ax = Math.Clamp(Math.Pow(row.TorsionRatio / 1.2, 2), 1, 3);
			if (row.Ax > 1)
				grew = true;
		}
		return grew;
	}

	private static void CopyTorsion(List<StoryRow> from, List<StoryRow> to)
	{
		for (int i = 0; i < to.Count && i < from.Count; i++)
		{
			to[i].Mta = from[i].Mta; to[i].LevelForce = from[i].LevelForce; to[i].Width = from[i].Width;
			to[i].Rigid = from[i].Rigid; to[i].TorsionRatio = from[i].TorsionRatio; to[i].Ax = from[i].Ax;
		}
	}

	// the distinct node heights (z) of the model, ascending
	private static List<double> Levels(DrawingModel model)
	{
		var z = new List<double>();
		foreach (Node n in model.Nodes)
		{
			bool added = false;
			// A height within 0.001 of one already listed is a duplicate; the first node found
			// sets the listed value.
			foreach (double v in z) if (Math.Abs(v - n.Position.Z) <= 0.001) added = true;
			if (!added) z.Add(n.Position.Z);
		}
		z.Sort();
		return z;
	}

	// --- the story shears, drifts and stability coefficient -----------------
	private static List<StoryRow> Stories(DrawingModel model, SpectrumResult res, EigenResult er)
	{
		SeismicSettings s = res.Settings;
		var result = new List<StoryRow>();
		var z = Levels(model);
		// With fewer than two levels there are no stories and the list is empty.
		if (z.Count < 2) return result;
		double eps = Math.Max(1e-6, model.GeometryTolerance);
		const double g = 9.80665;
		int m = res.Modes.Count;
		var order = er.Template.NodePositions;
		// Node i owns dofs 6i to 6i+5, and order[i] is its position.
		int nn = er.Mass.Length / 6;
		// the modal shape vectors, expanded to the whole node index
		var shapes = new List<double[]>();
		foreach (EigenMode mode in res.Modes)
		{
			var full = new double[er.Mass.Length];
			for (int f = 0; f < er.Free.Length; f++) full[er.Free[f]] = mode.Phi[f];
			if (er.Template.Constraints != null) er.Template.Constraints.Expand(full);
			shapes.Add(full);
		}
		for (int dir = 0; dir < 2; dir++)
		{
			var drive = dir == 0 ? SpectrumDirection.X : SpectrumDirection.Y;
			double above = 0; // the story shear of the story above
			var levelDown = new List<StoryRow>();
			for (int k = z.Count - 1; k >= 1; k--) // top story down: levels z[k] over z[k-1]
			{
				double top = z[k], bottom = z[k - 1];
				StoryRow row = new() { Z = top, Hsx = top - bottom, Direction = dir };
				// the weight at and above this height
				for (int i = 0; i < nn && i < order.Count; i++)
					if (order[i].Z >= top - 0.001) row.Px += er.Mass[6 * i] * g;
				// the story shear: the CQC of the modal story shears (kN)
				var terms = new double[m];
				for (int i = 0; i < m; i++)
				{
					double mass = 0; // ∑ m·φ_i over the nodes above
					for (int n = 0; n < nn && n < order.Count; n++)
						if (order[n].Z >= top - 0.001) mass += er.Mass[6 * n + dir] * shapes[i][6 * n + dir];
					// Dividing by s.Rho removes the redundancy factor from the story shear, and
					// ω²·ShapeScale turns the unscaled Φ back into the modal force. Each term is
					// Γ·Sa·g/(R/Ie) times the base-shear scale and Amp, times Σm·φ.
					terms[i] = res.ForceCoef[dir, i] / s.Rho * res.Omega[i] * res.Omega[i] * res.Modes[i].ShapeScale * mass;
				}
				row.Vx = res.Cqc(terms);
				// the level force: the increase of the story shear over the story above
				row.LevelForce = Math.Max(0, row.Vx - above);
				above = row.Vx;
				// the building width perpendicular to the motion at this level
				double lo = double.MaxValue, hi = double.MinValue;
				foreach (Node n in model.Nodes)
					if (Math.Abs(n.Position.Z - top) <= 0.001)
					{
						double p = dir == 0 ? n.Position.Y : n.Position.X;
						lo = Math.Min(lo, p);
						hi = Math.Max(hi, p);
					}
				// One node, or nodes sharing the coordinate, give a width of 0, and
				// AccidentalTorsion then skips the level.
				row.Width = hi > lo ? hi - lo : 0;
				// the design drift: the CQC of the modal drifts between the nodes
				// of the levels top and bottom, amplified by Cd/Ie, the largest
				// over the plan nodes of the levels
				double drift = 0;
				foreach (Node n in model.Nodes)
				{
					if (Math.Abs(n.Position.Z - top) > 0.001) continue;
					foreach (Node below in model.Nodes)
					{
						if (Math.Abs(below.Position.Z - bottom) > 0.001) continue;
						// within the plan tolerance each way
						if (Math.Abs(below.Position.X - n.Position.X) > eps || Math.Abs(below.Position.Y - n.Position.Y) > eps) continue;
						var modalTerms = new double[m];
						for (int i = 0; i < m; i++)
							modalTerms[i] = res.DispCoef[dir, i] * (res.Modes[i].Shape.Displacement(n).U[dir]
								- res.Modes[i].Shape.Displacement(below).U[dir]);
						double modal = res.Cqc(modalTerms);
						// accidental torsion (§12.8.4.2) adds its static response
						// to the spectrum response
						AnalysisResult tor = res.Torsion[dir];
						if (tor != null && tor.NodeIndex.ContainsKey(n) && tor.NodeIndex.ContainsKey(below))
							modal += Math.Abs(tor.Displacement(n).U[dir] - tor.Displacement(below).U[dir]) * res.Amp[dir];
						drift = Math.Max(drift, modal);
					}
				}
				row.Drift = s.Cd * drift / s.Ie;
				// For example Px = 5000, Δ = 0.02, Ie = 1, Vx = 400, hsx = 3.5 and Cd = 5 give θ =
				// 100/7000 ≈ 0.014; a zero shear gives θ = 0.
				row.Theta = row.Vx > 0 ? row.Px * row.Drift * s.Ie / (row.Vx * row.Hsx * s.Cd) : 0;
				// The loop runs top down, so inserting at the front leaves each direction bottom
				// up, with all X rows before all Y rows.
				levelDown.Insert(0, row); // keep height order within the direction
			}
			result.AddRange(levelDown);
		}
		return result;
	}

	// --- §12.8.4.2 accidental torsion (Mta = F·0.05·B·Ax per level) ---------
	private static void AccidentalTorsion(DrawingModel model, SpectrumResult res, EigenResult er, List<StoryRow> rows)
	{
		for (int dir = 0; dir < 2; dir++)
		{
			var points = new Dictionary<Node, Point3D>();
			foreach (StoryRow row in rows)
			{
				// Rows of the other direction and rows with no level force or width get no
				// torsional moment.
				if (row.Direction != dir || row.LevelForce <= 0 || row.Width <= 0) continue;
				// For example F = 100, B = 20 and Ax = 1 give Mta = 100.
				row.Mta = row.LevelForce * 0.05 * row.Width * row.Ax;
				var level = new List<Node>();
				foreach (Node n in model.Nodes)
					if (Math.Abs(n.Position.Z - row.Z) <= 0.001 && !n.HasSupport) level.Add(n);
				if (level.Count < 2) continue;
				// the level masses, their centroid and the polar inertia about
				// the vertical line through it
				var weight = new double[level.Count];
				double total = 0, cx = 0, cy = 0;
				for (int i = 0; i < level.Count; i++)
				{
					weight[i] = er.Template.NodeIndex.TryGetValue(level[i], out int nn) ? er.Mass[6 * nn] : 0;
					total += weight[i];
				}
				// A level with no lumped mass spreads the moment by equal weights.
				if (total <= 0) { for (int i = 0; i < level.Count; i++) weight[i] = 1; total = level.Count; }
				for (int i = 0; i < level.Count; i++) { cx += weight[i] * level[i].Position.X; cy += weight[i] * level[i].Position.Y; }
				cx /= total; cy /= total;
				double inertia = 0;
				for (int i = 0; i < level.Count; i++)
					inertia += weight[i] * (Math.Pow(level[i].Position.X - cx, 2) + Math.Pow(level[i].Position.Y - cy, 2));
				if (inertia <= 0) continue;
				for (int i = 0; i < level.Count; i++)
				{
					// Each force is Mta·wᵢ/I times the perpendicular of the node's arm, so the
					// moments sum to Mta·Σw·r²/I = Mta. The forces sum to zero because the arms
					// are measured from the weighted centroid.
					double momentI = row.Mta * weight[i] / inertia;
					// the nodal forces that give Mta about the vertical line
					// through the centroid
					var rotation = new Point3D(-(level[i].Position.Y - cy) * momentI, (level[i].Position.X - cx) * momentI, 0);
					points[level[i]] = points.TryGetValue(level[i], out Point3D q) ? q + rotation : rotation;
				}
			}
			if (points.Count == 0) continue;
			// The torsion forces are the only nodal forces passed, on an empty load set with
			// LoadScale 0.
			var pointLoads = new AnalysisOptions { LoadScale = 0, MinPieces = 1, ExtraNodalForces = points };
			AnalysisResult tor = FrameSolver.Run(model, new LoadSet { Name = "accidental torsion" }, pointLoads);
			res.Torsion[dir] = tor;
			res.TorsionMaps[dir] = Envelope.ElementsByMember(tor);
		}
	}

	private static double Height(DrawingModel model)
	{
		double low = double.MaxValue, high = double.MinValue;
		foreach (Node n in model.Nodes)
		{
			high = Math.Max(high, n.Position.Z);
			// hn is measured from the lowest supported node; a model with no supports uses the
			// lowest node, and a flat model gives 0.
			if (n.HasSupport) low = Math.Min(low, n.Position.Z);
		}
		if (low == double.MaxValue) foreach (Node n in model.Nodes) low = Math.Min(low, n.Position.Z);
		return high > low ? high - low : 0;
	}

	// --- the report ----------------------------------------------------------
	private static string BuildReport(DrawingModel model, SpectrumResult res, EigenResult er, double[] sa, string massName,
		double hn, double ta, double cuTa, double[] tDir, double[] tUsed, double[] cs, string[] csHow)
	{
		SeismicSettings s = res.Settings;
		int m = res.Modes.Count;
		const double g = 9.80665;
		var sb = new System.Text.StringBuilder();
		sb.AppendLine("RESPONSE SPECTRUM ANALYSIS – ASCE 7-22 §12.9.1 (CQC, design spectrum §11.4.6)");
		sb.AppendLine($"SDS = {s.SDS:0.###} g, SD1 = {s.SD1:0.###} g, S1 = {s.S1:0.###} g, TL = {s.TL:0.##} s;  T0 = {s.T0:0.###} s, TS = {s.TS:0.###} s");
		sb.AppendLine($"R = {s.R:0.##}, Cd = {s.Cd:0.##}, Ie = {s.Ie:0.##}, ρ = {s.Rho:0.##}, damping {s.Damping * 100:0.#} %{(s.Orthogonal ? ", each direction + 30 % of the other (§12.5.3.1)" : "")}");
		sb.AppendLine($"Mass source: {massName} (horizontal mass, lumped at the nodes);  W = {res.W:0.##} kN ({res.Mass:0.###} t);  {m} modes{(m > res.ModesAsked ? $" (more than the {res.ModesAsked} asked for, to reach 90 % of the mass, §12.9.1.1)" : "")}");
		sb.AppendLine();
		sb.AppendLine("Mode   Period T (s)   Sa (g)    Mass X %   Mass Y %   Sum X %   Sum Y %   Vx elastic (kN)   Vy elastic (kN)");
		double sx = 0, sy = 0;
		for (int i = 0; i < m; i++)
		{
			EigenMode mode = res.Modes[i];
			sx += mode.MassRatioX;
			sy += mode.MassRatioY;
			// The elastic shear columns are M·Sa·g per mode without R/Ie and without CQC, unlike
			// Vt.
			sb.AppendLine($"{mode.Number,4}   {mode.Period,12:0.####}   {sa[i],6:0.####}   {100 * mode.MassRatioX,8:0.##}   {100 * mode.MassRatioY,8:0.##}   {100 * sx,7:0.##}   {100 * sy,7:0.##}   {mode.MassRatioX * res.Mass * sa[i] * g,15:0.##}   {mode.MassRatioY * res.Mass * sa[i] * g,15:0.##}");
		}
		if (sx < 0.9 || sy < 0.9)
			sb.AppendLine($"WARNING: the modes reach {100 * sx:0.#} % of the mass in X and {100 * sy:0.#} % in Y; §12.9.1.1 requires 90 % – ask for more modes{(s.AutoModes ? " (the automatic increase stopped at its limit)" : " or let the program add them")}.");
		sb.AppendLine();
		sb.AppendLine("BASE SHEAR AND SCALING (§12.8, §12.9.1.4.1)");
		s.PeriodCoefficients(out double ct, out double x);
		sb.AppendLine($"hn = {hn:0.###} m;  Ta = Ct·hn^x = {ct}·{hn:0.###}^{x} = {ta:0.####} s;  Cu = {s.Cu:0.##} → Cu·Ta = {cuTa:0.####} s");
		string[] names = { "X", "Y" };
		for (int dir = 0; dir < 2; dir++)
		{
			sb.AppendLine($"{names[dir]}: T = {tDir[dir]:0.####} s (mode with most mass) → T used = min(T, Cu·Ta) = {tUsed[dir]:0.####} s;  {csHow[dir]}");
			sb.AppendLine($"   V = Cs·W = {cs[dir]:0.#####} × {res.W:0.##} = {res.V[dir]:0.##} kN;  Vt (CQC, after Ie/R) = {res.Vt[dir]:0.##} kN → "
				+ (res.Scale[dir] > 1 ? $"forces scaled by V/Vt = {res.Scale[dir]:0.###}" : "no scaling (Vt ≥ V)")
				+ (res.DriftScale[dir] > 1 ? $"; drifts scaled by {res.DriftScale[dir]:0.###} (Cs from Eq. 12.8-6, §12.9.1.4.2)" : "; drifts not scaled (§12.9.1.4.2)"));
		}
		sb.AppendLine();
		Drifts(model, res, er, sb);
		sb.AppendLine();
		sb.AppendLine("Load cases with a spectrum (X or Y) give the CQC member forces, reactions and displacements; a combination with them gives");
		sb.AppendLine("the static part ± the spectrum part (shown as an envelope). Displacements on the Results tab are elastic (δxe, after Ie/R);");
		sb.AppendLine("the design story drifts above are multiplied by Cd/Ie." + (s.AccidentalTorsion ? " Accidental torsion: its static result is added (either sign) to the spectrum response; Ax (§12.8.4.3) is applied at levels with a rigid diaphragm." : " Accidental torsion (§12.8.4.2) is not included."));
		return sb.ToString();
	}

	// --- the diaphragms, the story drifts and the stability coefficient -----
	private static void Drifts(DrawingModel model, SpectrumResult res, EigenResult er, System.Text.StringBuilder sb)
	{
		SeismicSettings s = res.Settings;
		var dia = er.Template.Constraints;
		if (dia != null)
		{
			sb.AppendLine("RIGID DIAPHRAGMS (§12.3.1) – nodes tied in plan (Ux, Uy, Rz); centre of mass from the seismic mass");
			sb.AppendLine("Diaphragm   z (m)    Nodes   Mass (t)   CM x (m)   CM y (m)   Master x (m)   Master y (m)");
			foreach (DiaphragmInfo d in dia.Diaphragms)
			{
				double sumM = 0, sx = 0, sy = 0;
				foreach (int n in d.Nodes)
				{
					// The diaphragm mass and centre use the x mass at dof 6n of each node.
					double m = er.Mass[6 * n];
					Point3D p = er.Template.NodePositions[n];
					sumM += m; sx += m * p.X; sy += m * p.Y;
				}
				Point3D master = er.Template.NodePositions[d.Master];
				sb.AppendLine($"{"D" + d.Id,9}   {d.Z,5:0.###}   {d.Nodes.Count,5}   {sumM,8:0.###}   {(sumM > 0 ? sx / sumM : 0),8:0.###}   {(sumM > 0 ? sy / sumM : 0),8:0.###}   {master.X,12:0.###}   {master.Y,12:0.###}");
			}
			sb.AppendLine();
		}
		if (res.Stories.Count == 0) return;
		// θmax with β = 1: Cd = 5 gives min(0.1, 0.25) = 0.1.
		double thetaMax = Math.Min(0.5 / s.Cd, 0.25);
		sb.AppendLine("STORY DRIFT, STABILITY AND ACCIDENTAL TORSION (§12.8.4.2, §12.8.6, §12.8.7, §12.12) – design drift Δ = Cd·δxe/Ie");
		sb.AppendLine($"Allowable drift Δa = {s.DriftLimit:0.###}·hsx;  θmax = min(0.5/(β·Cd), 0.25) = {thetaMax:0.###} (β = 1)" + (s.AccidentalTorsion ? ";  Mta = F·0.05·B·Ax added (drifts and forces include it); Ax = (δmax/1.2δavg)² on rigid diaphragm levels" : ";  accidental torsion not included"));
		sb.AppendLine("Level z (m)   hsx (m)   Dir   Δ (mm)   Δ/hsx      Px (kN)   Vx (kN)    θ        F (kN)   B (m)   Mta (kN·m)   δmax/δavg   Ax");
		foreach (StoryRow row in res.Stories)
		{
			double ratio = row.Drift / row.Hsx;
			string flags = (ratio > s.DriftLimit ? "  ← drift exceeds Δa" : "")
				+ (row.Theta > thetaMax ? "  ← θ > θmax: unstable" : "");
			// Torsion flags appear only on rigid levels, and the 1.4 test comes first so a level
			// gets one flag.
			if (row.Rigid && row.TorsionRatio > 1.4) flags += "  ← extreme torsional irregularity 1b (> 1.4)";
			else if (row.Rigid && row.TorsionRatio > 1.2) flags += "  ← torsional irregularity 1a (> 1.2)";
			string tCols = row.Rigid ? $"{row.TorsionRatio,9:0.###}   {row.Ax,4:0.##}" : $"{"–",9}   {"–",4}";
			sb.AppendLine($"{row.Z,11:0.###}   {row.Hsx,7:0.###}   {(row.Direction == 0 ? "X" : "Y"),3}   {row.Drift * 1000,6:0.##}   {ratio,7:0.#####}   {row.Px,9:0.##}   {row.Vx,7:0.##}   {row.Theta,6:0.####}   {row.LevelForce,7:0.##}   {row.Width,5:0.##}   {row.Mta,10:0.##}   " + tCols + flags);
		}
		for (int dir = 0; dir < 2; dir++)
			sb.AppendLine(res.Amp[dir] > 1 ? $"{(dir == 0 ? "X" : "Y")}: θ > 0.10 → forces and drifts multiplied by 1/(1 − θ) = {res.Amp[dir]:0.###} (§12.8.7, the largest θ of the direction)."
				: $"{(dir == 0 ? "X" : "Y")}: θ ≤ 0.10 → no P-Δ amplification (§12.8.7).");
	}
}
