/*
 * Base for all materials: holds the shared elastic values and unit weight, and leaves the type,
 * design values and orthotropic constants to the derived classes. Create makes a material from its
 * type, ConvertTo carries the shared values across to another type, and setting Grade loads preset
 * values.
 */
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Materials;

//  A material. E, Nu, UnitWeight and Alpha are shared by every material.

//  The derived classes keep strength and design data in the shared units.
//  A timber or composite member is orthotropic and uses thus more constants.
//  Every other material is isotropic.
public abstract class Material {
	string _grade = "";
	public int Id { get; set; }
	public string Name { get; set; } = "Material";
	public double E { get; set; } = 2.0e8;
	public double Nu { get; set; } = 0.3;
	public double UnitWeight { get; set; } = 77;
	public double Alpha { get; set; } = 1.2e-5;

	protected Material() { }

	/// <summary>
	/// True for subclasses of OrthotropicMaterial, e.g. CompositeMaterial.
	/// </summary>
	public bool IsOrthotropic => this is OrthotropicMaterial;

	//  The grade code, e.g. "60". Setting it applies the matching preset's values, written in PresetUnits.
	public string Grade {
		get => _grade;
		set {
			_grade = value ?? "";
			// An unknown grade only stores the text; when a preset matches, its values are applied
			// to this material with PresetUnits.
			MaterialPreset? p = MaterialPreset.Find(Type, _grade);
			p?.ApplyTo(this, PresetUnits);
		}
	}

	/// <summary>
	/// Sets the text without looking up a preset, so values read from a file are not overwritten.
	/// </summary>
	internal void SetGradeText(string g) {
		_grade = g ?? "";
	} //  the file keeps the text - the values are already stored

	/// <summary>
	/// Example: E = 2.0e8 and ν = 0.3 give 2.0e8 / 2.6 ≈ 7.692e7.
	/// </summary>
	public double G => E / (2 * (1 + Nu));
	public abstract MaterialType Type { get; }

	//  The strength and design values, each with its numeric flag for the dialog.
	public virtual List<(string, object, bool)> DesignValues() {
		return new List<(string, object, bool)>();
	}

	//  Fill the values that come from other values. They are only used if the user has not entered something else.
	public virtual void FillAutomaticValues() { }
	public abstract Material.OrthotropicConstants Constants();

	//  The Material dialog's check; null if the values are correct.
	public abstract string? ElasticProblem();

	//  One ply for the composite stacking. The plane modulus e1 is along the fibres, e2 across them.
	//  For every isotropic material they are the same, so it has to work for all materials.
	public void PlyModuli(out double e1, out double e2, out double g12, out double nu12, out double g13, out double g23) {
		// Isotropic materials return E, ν and G for every direction, so e1 = e2 for them.
		Material.OrthotropicConstants c = Constants();
		e1 = c.E1;
		e2 = c.E2;
		nu12 = c.Nu12;
		g12 = c.G12;
		g13 = c.G13;
		g23 = c.G23;
	}

	//  A material type that needs the orthotropic constants.
	public static bool IsOrthotropicType(MaterialType t) {
		// Matches TypesOf(true).
		return t == MaterialType.Timber || t == MaterialType.Composite;
	}

	public static MaterialType[] TypesOf(bool orthotropic) {
		return orthotropic
			? new[] { MaterialType.Timber, MaterialType.Composite }
			: new[] { MaterialType.Steel, MaterialType.Aluminum, MaterialType.Concrete, MaterialType.Other };
	}

	/// <summary>
	/// Steel and any type not listed both give SteelMaterial.
	/// </summary>
	public static Material Create(MaterialType t) {
		switch (t) {
			case MaterialType.Aluminum: return new AluminumMaterial();
			case MaterialType.Timber: return new TimberMaterial();
			case MaterialType.Concrete: return new ConcreteMaterial();
			case MaterialType.Composite: return new CompositeMaterial();
			case MaterialType.Other: return new GenericMaterial();
			default: return new SteelMaterial();
		}
	}

	//  The common values, an Id and a name stay, everything else is created from the type's defaults.
	public Material ConvertTo(MaterialType t) {
		// Type-specific values start at the new type's defaults; only the id, the name and the
		// four shared values carry over.
		Material n = Create(t);
		n.Id = Id;
		n.Name = Name;
		n.E = E;
		n.Nu = Nu;
		n.UnitWeight = UnitWeight;
		n.Alpha = Alpha;
		// Runs after the shared values are set, so derived values are based on them.
		n.FillAutomaticValues();
		return n;
	}

	/// <summary>
	/// Shallow copy of all fields, including the grade text.
	/// </summary>
	public Material Clone() => (Material)MemberwiseClone();

	public override string ToString() {
		return $"{Id}: {Name}";
	}

	//  the recovered steel modulus etc. have only a few good digits – round to four significant digits
	internal static double Round4(double v) {
		// Zero is handled first because Log10(0) is negative infinity.
		if (v == 0) return 0;
		// Example: 76923076.9 has Log10 ≈ 7.89, so scale = 10^4 and the result is 7692 × 10^4 =
		// 76920000; negative values round the same way through Abs.
		double scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(v))) - 3);
		return Math.Round(v / scale) * scale;
	}

	//  The units a grade preset is written in.
	public static UnitSystem PresetUnits { get; set; } = new UnitSystem();

	/// <summary>
	/// Nine orthotropic constants; isotropic materials fill all three directions alike.
	/// </summary>
	public struct OrthotropicConstants {
		public double E1, E2, E3;
		public double Nu12, Nu13, Nu23;
		public double G12, G13, G23;
	}
}
