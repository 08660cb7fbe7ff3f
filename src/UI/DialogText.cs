/*
 * NumericColumn ties one grid column to the design field it edits, with its lower limit and a
 * positive-only flag. DialogText converts between internal values and text in the current culture,
 * using DisplayUnits for the unit of each kind. The range overload of Read runs the plain Read
 * first. Both overloads warn the user, then focus and select the text box, when they reject input.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI
{
	/// <summary>
	/// One numeric column of a per-member grid: the grid column that is its editor, the design
	/// field it stores, the lowest value it accepts, and whether the value may only be positive.
	/// </summary>
	internal sealed class NumericColumn
	{
		public DataGridViewColumn Column;
		public DesignField Field;
		public double Min;
		public bool Positive;

		public NumericColumn(DataGridViewColumn column, DesignField field, double min, bool positive)
		{
			Column = column; Field = field; Min = min; Positive = positive;
		}
	}

	/// <summary>
	/// Numbers for a text box, written and read in the current culture in the display unit of the
	/// file: "1,234" in Norway, "1.234" in the US.
	/// </summary>
	internal static class DialogText
	{
		/// <summary>Writes an internal value, in the display unit of its kind, up to six decimals.</summary>
		public static string Num(double v, UnitKind kind = UnitKind.None)
		{
			double x = kind == UnitKind.None ? v : DisplayUnits.Out(v, kind);
			// Values within 1e-12 of zero are written as 0.
			if (Math.Abs(x) < 1e-12) x = 0;
			// Example: 1.5 becomes "1.5" in a culture that uses a point and "1,5" in one that uses
			// a comma. 2.0 becomes "2".
			return x.ToString("0.######", CultureInfo.CurrentCulture);
		}

		/// <summary>Reads a number and converts it to the internal unit. False (and a warning) when it is not a number.</summary>
		public static bool Read(Form owner, TextBox box, UnitKind kind, out double v)
		{
			string s = box.Text.Trim();
			double d = 0;
			// accept a point in Norway and vice versa, so pasted numbers still work
			if (s.Length > 0 && !double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out d)
				&& !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
			{
				MessageBox.Show(owner, "Type a number.", owner.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				box.Focus(); box.SelectAll(); v = 0; return false;
			}
			// UnitKind.None leaves the number unconverted.
			v = kind == UnitKind.None ? d : DisplayUnits.In(d, kind);
			return true;
		}

		/// <summary>The same, plus a range in the internal unit; false (with a warning) when out of it.</summary>
		public static bool Read(Form owner, TextBox box, UnitKind kind, double min, double max, out double v)
		{
			if (!Read(owner, box, kind, out v)) return false;
			// A tolerance of 1e-12 in the internal unit on both bounds accepts values that miss a
			// limit only by rounding.
			if (v >= min - 1e-12 && v <= max + 1e-12) return true;
			// An infinite max gives "at least …". Otherwise both bounds are written back in the
			// display unit through Num.
			string range = double.IsPositiveInfinity(max) ? "at least " + Num(min, kind) : "between " + Num(min, kind) + " and " + Num(max, kind);
			MessageBox.Show(owner, "Type a value " + range + ".", owner.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			box.Focus(); box.SelectAll();
			return false;
		}

		/// <summary>Sets a NumericUpDown, clamped to its own range.</summary>
		public static void Set(NumericUpDown n, int v) => n.Value = Math.Max(n.Minimum, Math.Min(n.Maximum, v));
	}
}
