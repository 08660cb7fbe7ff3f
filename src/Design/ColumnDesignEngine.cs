/*
 * Plain mutable holders with public fields and no checks: constructors store their arguments
 * exactly as given, so zero, negative or NaN values pass through unchanged.
 */
using System.Collections.Generic;

namespace SOLLAVIK.Frame3D.Design
{
    // ---------------- Điểm biểu đồ tương tác M–P ---------------
    internal sealed class PMPoint
    {
        public double M;
        public double P;
        /// <summary>
        /// Arguments go in moment-first order, so passing the axial force first silently swaps the
        /// curve axes.
        /// </summary>
        public PMPoint(double m, double p) { M = m; P = p; }
    }

    // --------- Lớp thép dùng trong bản kiểm toán -----------------
    // Toạ độ y (m) theo chieu cao mat. Diện tích (m²)
    internal sealed class RebarLayer
    {
        public double Y;       // toa do dong (chieu cao mat)
        public double Area;    // dien tich (m²)
        public RebarLayer(double y, double area)
        {
            Y = y; Area = area;
        }
    }

    // --------- Cỡ thép thường dùng khi thiết kế ------------------
    internal sealed class BarSize
    {
        public string Name;          // vd "FI20"
        public double Diameter;      // m
        public double Area;          // m²
        /// <summary>
        /// Diameter and area are stored separately and never checked against each other.
        /// </summary>
        public BarSize(string name, double diameter, double area)
        { Name = name; Diameter = diameter; Area = area; }
    }

    internal sealed class MomentMagnifier
    {
        public double Delta;
        public double MMin;
        public List<string> Steps;
        /// <summary>
        /// The list is kept by reference, not copied, so later additions to the caller's list
        /// appear in Steps, and a null list stays null.
        /// </summary>
        public MomentMagnifier(double delta, double mMin, List<string> steps)
        { Delta = delta; MMin = mMin; Steps = steps; }
    }
}
