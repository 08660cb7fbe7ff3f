/*
 * Holds one load case's uniform surface load on an area: a pressure along the area's normal plus
 * load per unit area in global X, Y and Z.
 */
namespace SOLLAVIK.Frame3D.Model
{
    using SOLLAVIK.Frame3D.Geometry;

    /// <summary>Uniform area load on a plate/shell.</summary>
    public sealed class AreaLoad
    {
        /// <summary>Pressure normal to the surface (+ pushes along the local normal).</summary>
        public double Pressure;

        /// <summary>Load per unit area in global axes.</summary>
        public double Gx, Gy, Gz;

        public bool IsZero
        {
            get
            {
                // Exact comparison: any non-zero value, however small, counts as a load.
                return Pressure == 0.0 && Gx == 0.0 && Gy == 0.0 && Gz == 0.0;
            }
        }

        public Point3D Global
        {
            get
            {
                return new Point3D(Gx, Gy, Gz);
            }
        }

        public AreaLoad Clone()
        {
            // All four fields are doubles, so the memberwise copy is fully independent of the
            // source.
            return (AreaLoad)MemberwiseClone();
        }
    }
}
