/*
 * Decides whether a finished design analysis can be replayed with the current sections and, if it
 * can, re-runs the provision checks on its stored forces. Remember stamps a design with a SHA-256
 * key of everything in the model except member sections, plus one signature per member section.
 * CanRecheck recomputes the key and the signatures, refuses on any key mismatch or change in the
 * member set, and collects the members whose signature differs. Run copies the basis's analysis
 * sets, warnings and signatures into new results, calls the engine's per-member checks, notes the
 * changed members and takes over the basis's result store. Both the key and the signatures must be
 * built the same way each time, so ResolveTapers runs before signatures in both places.
 */
using System.Text;
using System.Text.Json;
using System.Security.Cryptography;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Analysis;
using SOLLAVIK.Frame3D.Sections;
using SOLLAVIK.Frame3D.Materials;
using Member = SOLLAVIK.Frame3D.Model.Member;

namespace SOLLAVIK.Frame3D.Design;

/// <summary>
/// "Design → Check (F6)": replay a finished design analysis through the provision
/// checks with the sections as they are now, WITHOUT re-solving – only valid when
/// the geometry, loads, supports, releases and material stiffness are unchanged
/// and the same members were analysed. Members whose sections changed are checked
/// with the forces of the sections analysed, with a note. Anything else is reported
/// and the re-check is refused.
/// </summary>
public static class DesignRecheck
{
	/// <summary>
	/// Run also matches this prefix to drop an earlier re-check's summary, so repeated F6 runs do
	/// not pile up warnings.
	/// </summary>
	public const string ChangedNote = "Section changed after the analysis";

	/// <summary>Hash of everything the analysis depends on besides the members'
	/// sections: grid ids and coordinates, supports, snow, present loads, cases,
	/// combinations, material stiffness (E, ν), tapers, shells and P-Δ.</summary>
	public static string AnalysisKey( DrawingModel model )
	{
		// The whole model is serialised, then fields that do not affect the solve are blanked, so
		// the hash changes only when analysis input does.
		var dto = ModelFile.ToDto( model );
		dto.ShownUnits = null;
		dto.ActiveLoadCase = 0;
		dto.ActiveWorkPlane = 0;
		// the steel code, the stability method and the composite factors only matter for the design provisions; what of them changes the analysis is added back below.
		dto.SteelCode = null;
		dto.SteelStability = null;
		dto.CompositeFactors = null;
		// Steel ASD with an analysis factor other than 1.6 gets a fixed marker, so switching
		// between that case and an ASD code analysed at 1.6 changes the key.
		if( DesignEngine.SteelAsd( model ) && DesignEngine.AnalysisAlpha( model ) != 1.6 )
			dto.SteelCode = "ASD at the working loads";
		string solve = DesignEngine.AnalysisSignature( model );
		// An empty signature adds nothing; otherwise it is joined after any ASD marker with "; ",
		// so both parts count.
		if( solve.Length > 0 )
			dto.SteelCode = ( dto.SteelCode != null ? dto.SteelCode + "; " : "" ) + solve;
		dto.WorkPlanes = new List<WorkPlaneDto>(); // drawing only
		dto.Grid = null; // design-proposal grid
		dto.BasePlates = null;
		dto.Connections = null; // moment connections (bolts and welds): a connection change is re-designed with the full design
		dto.BraceConnections = null;
		foreach( var dm in dto.Members )
		{
			dm.Design = null; // cross-section only
			// Section (id and properties) and group are read per member below –
			// sections can be edited/cloned without renumbering grid labels, and an
			// unchanged model followed by a Section AutoSelect gets a clean F6.
			dm.SectionId = 0;
			dm.Group = null; // group only matters for F2
		}
		var mats = new List<MaterialDto>();
		foreach( var m in dto.Materials )
			mats.Add( new MaterialDto { Id = m.Id, E = m.E, Nu = m.Nu, UnitWeight = m.UnitWeight, Alpha = m.Alpha, Type = m.Type } );
		dto.Materials = mats;
		dto.Sections = new List<SectionDto>(); // per member, below
		if( dto.ShellSections != null )
		{
			var s = new List<ShellSection>();
			foreach( var ss in dto.ShellSections )
				s.Add( new ShellSection { Id = ss.Id, Name = "", MaterialId = ss.MaterialId, Thickness = ss.Thickness, Kind = ss.Kind } );
			dto.ShellSections = s;
		}
		// Any difference in the serialised text gives a different key, so equal keys mean
		// identical JSON.
		return Hash( JsonSerializer.Serialize( dto ) );
	}

	/// <summary>Signature of one member's cross-section: every section parameter (id and
	/// name ignored), the material stiffness (E, Nu, unit weight, alpha, type)
	/// and the tapered sections at its ends.</summary>
	public static string SectionSignature( DrawingModel model, Member m )
	{
		Section s = model.GetSection( m.SectionId );
		// A member whose section is missing gets "none", which equals another missing section but
		// no real one.
		if( s == null )
			return "none";
		var sb = new StringBuilder();
		Append( sb, model, s );
		// For a tapered section the end sections are appended too, so editing an end section
		// changes the signature even when the tapered section itself is unchanged.
		if( s.IsTapered )
		{
			var ts = TaperedSection.Of( s );
			if( ts.TaperStart != null )
				Append( sb, model, ts.TaperStart );
			if( ts.TaperEnd != null )
				Append( sb, model, ts.TaperEnd );
		}
		return Hash( sb.ToString() );
	}

	private static void Append( StringBuilder sb, DrawingModel model, Section s )
	{
		var d = SectionDto.From( s );
		// Clearing the id and name makes a clone or renamed copy with the same properties give the
		// same text.
		d.Id = 0;
		d.Name = null;
		sb.Append( JsonSerializer.Serialize( d ) );
		Material mat = model.GetMaterial( s.MaterialId );
		if( mat != null )
			sb.Append( $"|{mat.E:R}|{mat.Nu:R}|{mat.UnitWeight:R}|{mat.Alpha:R}|{mat.Type}" );
		// The separator keeps the main and end section texts apart.
		sb.Append( ';' );
	}

	private static string Hash( string text )
	{
		using SHA256 sha = SHA256.Create();
		// The result is the uppercase hex of the SHA-256 of the UTF-8 text.
		return Convert.ToHexString( sha.ComputeHash( Encoding.UTF8.GetBytes( text ) ) );
	}

	/// <summary>Record, on a finished design, what the analysis was built from (to
	/// decide later whether it can be replayed after a section change).</summary>
	internal static void Remember( DrawingModel model, DesignResults d )
	{
		d.AnalysisKey = AnalysisKey( model );
		// Both maps are cleared first, so members removed since an earlier call leave no stale
		// entries.
		d.AnalysedSections.Clear();
		d.AnalysedSectionNames.Clear();
		// End sections must be resolved before signatures, exactly as in CanRecheck, or identical
		// models could give different signatures.
		model.ResolveTapers();
		foreach( Member m in model.Members() )
		{
			d.AnalysedSections[m.Id] = SectionSignature( model, m );
			Section s = model.GetSection( m.SectionId );
			// A missing section is stored as an empty name; Run then writes "another section" in
			// its note.
			d.AnalysedSectionNames[m.Id] = s != null ? s.Name : ""; // its name when analysed
		}
	}

	/// <summary>Whether <paramref name="basis"/> – the design that was analysed before the
	/// current model state – can be re-checked with the sections as they are now (the
	/// analysis did not need to be run, although section sizes may have been changed).
	/// <paramref name="changed"/> receives the members whose section signature differs;
	/// <paramref name="why"/> the reason otherwise.</summary>
	public static bool CanRecheck( DrawingModel model, DesignResults basis, out List<Member> changed, out string why )
	{
		// When the method returns false after members were found to be added, changed may already
		// hold members, so callers should use it only on true.
		changed = new List<Member>();
		why = null;
		if( basis == null )
		{
			why = "there is no design yet";
			return false;
		}
		if( basis.AnalysisKey == null )
		{
			why = "the design was saved by an earlier version";
			return false;
		}
		if( basis.StrengthSets.Count == 0 )
		{
			why = "the design has no analyses";
			return false;
		}
		if( basis.Scope != null )
		{
			why = "a part of a design";
			return false;
		}
		// Removed members are caught by looking up each basis member among the model's current
		// Member objects.
		List<Member> all = model.Members();
		var live = new HashSet<Member>( all );
		foreach( MemberDesign md in basis.Members )
			if( !live.Contains( md.Member ) )
			{
				why = "the model was loaded again or members were removed";
				return false;
			}
		// The key is recomputed from the live model; any difference refuses the re-check.
		if( AnalysisKey( model ) != basis.AnalysisKey )
		{
			why = "the geometry, supports, releases, loads, combinations, material stiffness, shells, P-Δ or the stability method (Direct Analysis / Effective Length) changed, or the steel code changed between ECP 205-2001 ASD (analysed at the working loads) and an ASD code analysed at 1.6 × the loads";
			return false;
		}
		model.ResolveTapers();
		foreach( Member m in all )
		{
			// A member with no stored signature was not in the analysis.
			if( !basis.AnalysedSections.TryGetValue( m.Id, out string sig ) )
			{
				why = "members were added";
				return false;
			}
			// A differing signature does not refuse: if a member was resized after the analysis,
			// it is added here and checked with the old forces.
			if( sig != SectionSignature( model, m ) )
				changed.Add( m ); // re-check this member with the forces of the sections analysed
		}
		return true;
	}

	/// <summary>The re-check without a solve: every checked member whose section signature
	/// differs is designed with the forces of the sections analysed (with a note). No loads
	/// are changed, so previously reported maxima stand.</summary>
	public static DesignResults Run( DrawingModel model, DesignResults basis,
		Action<string> progress = null, Action<double> fraction = null )
	{
		// A refusal becomes an AnalysisException that carries the reason.
		if( !CanRecheck( model, basis, out List<Member> changed, out string why ) )
			throw new AnalysisException( "The last design analysis cannot be used: " + why + ". Run the analysis (F5), then Design → Check (F6)." );
		var res = new DesignResults
		{
			Method = basis.Method,
			LeftOutCombinations = basis.LeftOutCombinations,
			DriftRatio = basis.DriftRatio,
			DriftRatioOf = basis.DriftRatioOf,
		};
		res.Rechecked = true;
		// The key and signatures are copied, not recomputed, so a later re-check still compares
		// against the sections actually analysed and keeps flagging the same members.
		res.AnalysisKey = basis.AnalysisKey;
		foreach( KeyValuePair<int, string> kv in basis.AnalysedSections )
			res.AnalysedSections[kv.Key] = kv.Value;
		foreach( KeyValuePair<int, string> kv in basis.AnalysedSectionNames )
			res.AnalysedSectionNames[kv.Key] = kv.Value;
		res.MethodNotes.AddRange( basis.MethodNotes );
		foreach( string w in basis.Warnings )
			// drop the previous re-check's notes – they are re-derived now
			if( !w.StartsWith( ChangedNote, StringComparison.Ordinal )
				&& !w.StartsWith( "Re-check:", StringComparison.Ordinal ) )
				res.Warnings.Add( w );
		progress?.Invoke( "Check: reading the last design analyses …" );
		// The stored analysis sets are reused as they are; their count is taken before the checks
		// and passed to UseStore.
		res.Strength.AddRange( basis.StrengthSets );
		res.Service.AddRange( basis.ServiceSets );
		int nStrength = res.Strength.Count;

		// the per-member provisions take over the fractions of the (skipped) analyses
		CheckAll( model, res, progress, fraction );

		// members with changed sections were designed with the OLD forces (the AnalysisResult
		// is shared, so per-member, with a note)
		var liveSet = new HashSet<Member>( changed );
		foreach( var md in res.Members )
		{
			if( !liveSet.Contains( md.Member ) )
				continue;
			basis.AnalysedSectionNames.TryGetValue( md.Member.Id, out string name );
			// Inserted at index 0, so the section-change note comes before the member's other
			// notes.
			md.Notes.Insert( 0, "Section changed after the analysis (analysed with "
				+ ( string.IsNullOrEmpty( name ) ? "another section" : name )
				+ "): the forces are those of that analysis – the new stiffness and self-weight are not in them. Run the analysis (F5), then Design → Check (F6), to confirm." );
		}
		res.SectionChanged.AddRange( changed );
		if( changed.Count > 0 )
		{
			var nums = new List<string>();
			foreach( Member m in changed )
			{
				// The list is capped: with 15 changed members it shows 12 ids and "…", while the
				// count in the text still says 15.
				if( nums.Count == 12 )
				{
					nums.Add( "…" );
					break;
				}
				nums.Add( m.Id.ToString() );
			}
			// The summary goes first among the warnings, ahead of those carried over from the
			// basis.
			res.Warnings.Insert( 0, $"{ChangedNote} for {changed.Count} member{( changed.Count == 1 ? "" : "s" )} ("
				+ string.Join( ", ", nums ) + "): checked with the forces of the sections analysed. Run the analysis (F5), then Design → Check (F6), to confirm." );
		}
		// The basis's stored case and combination results are handed to the new results, so they
		// can still be browsed.
		ResultStore store = basis.ReleaseStore();
		if( store != null )
			res.UseStore( store, nStrength ); // overlay: browse the saved case/combination results
		return res;
	}

	/// <summary>The provision part of <see cref="DesignEngine.Design"/> without the
	/// analysis – the per-member checks are the engine's own (<see cref="DesignEngine.CheckAll"/>).</summary>
	private static void CheckAll( DrawingModel model, DesignResults res, Action<string> progress, Action<double> fraction )
	{
		// Forwards to the engine's checks with fixed arguments and "Check" as the label.
		DesignEngine.CheckAll( model, res, progress, fraction, 0.1, 0.6, "Check" );
	}
}
