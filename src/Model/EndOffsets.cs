/*
 * Works out member end offsets from the joints (Analysis → End offsets, "from the connected
 * members"): at each end, the length of the member that lies inside the other members meeting
 * there - half the column depth for a beam, half the beam depth for a column. A connected member's
 * section reaches Depth/2 along its local y and Width/2 along its local z, so its half-size in the
 * direction of this member is the projection of those two half-dimensions onto that direction.
 * Members running along this one (a continuous beam) are passed over.
 */
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.Model;

public static class EndOffsets
{
    /// <summary>Sets both end offsets of each member from the members meeting it, and the rigid-zone
    /// factor; returns how many member ends got an offset.</summary>
    public static int Assign(DrawingModel model, IEnumerable<Member> targets, double factor)
    {
        int count = 0;
        foreach (Member m in targets)
        {
            m.EndOffsetI = AtEnd(model, m, m.N1, m.TangentAt(0));
            m.EndOffsetJ = AtEnd(model, m, m.N2, -m.TangentAt(1));
            m.RigidZoneFactor = factor;
            if (m.EndOffsetI > 0) count++;
            if (m.EndOffsetJ > 0) count++;
        }
        return count;
    }

    /// <summary>The largest half-size, along <paramref name="into"/> (the direction from the joint into
    /// the member), of the other members at the node.</summary>
    static double AtEnd(DrawingModel model, Member m, Node node, Point3D into)
    {
        double best = 0;
        foreach (Member o in model.Members())
        {
            if (ReferenceEquals(o, m) || (o.N1 != node && o.N2 != node)) continue;
            var sec = model.GetSection(o.SectionId);
            if (sec == null) continue;
            Frame3 f = o.LocalAxesAt(o.N1 == node ? 0 : 1);
            // A member along this one adds no joint size.
            if (Math.Abs(Point3D.Dot(f.Ex, into)) > 0.999) continue;
            double half = 0.5 * (Math.Abs(Point3D.Dot(f.Ey, into)) * sec.Depth + Math.Abs(Point3D.Dot(f.Ez, into)) * sec.Width);
            best = Math.Max(best, half);
        }
        return best;
    }
}
