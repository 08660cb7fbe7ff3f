/*
 * Defines the results of point queries on members, and the transforms used to copy, rotate and
 * mirror nodes. Each transform maps a point. ApplyDirection takes its linear part by subtracting
 * the image of the origin, so a translation leaves directions unchanged. NodeCopier applies one
 * transform to many nodes, adding each copy to the model once and reusing it when the same source
 * node comes up again, and it negates directions through a mirror.
 */
using System;
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.Model
{
    /// <summary>A hit on a member found by a point query: the member, where on it, and where in space.</summary>
    public sealed class MemberHit
    {
        public Member Member { get; private set; }
        public double Fraction { get; private set; }
        public Point3D Point { get; private set; }
        public MemberHit(Member member, double fraction, Point3D point)
        {
            Member = member; Fraction = fraction; Point = point;
        }
    }

    /// <summary>A node found on a member (an internal joint to merge).</summary>
    public sealed class NodeOnMember
    {
        public Node Node { get; private set; }
        public Member Member { get; private set; }
        public double Fraction { get; private set; }
        public NodeOnMember(Node node, Member member, double fraction)
        {
            Node = node; Member = member; Fraction = fraction;
        }
    }

    /// <summary>
    /// A point transform. Translations move points only; rotations and mirrors act on points and
    /// on direction vectors.
    /// </summary>
    public abstract class PointTransform3D
    {
        /// <summary>Transforms a point.</summary>
        public abstract Point3D Apply(Point3D p);

        /// <summary>Whether the transform reflects (a moment trio is negated by a mirror).</summary>
        public virtual bool Mirrors => false;

        /// <summary>Transforms a direction vector (moment, load): the linear part of the transform.</summary>
        public Point3D ApplyDirection(Point3D d) => Apply(d) - Apply(Point3D.Zero);

        /// <summary>
        /// Snaps values within 1e-12 of zero to exactly 0. A 90° rotation of (1,0,0) about Z, whose
        /// x comes out near 6e-17, therefore gives a plain (0,1,0).
        /// </summary>
        protected static double Clean(double v) => Math.Abs(v) < 1e-12 ? 0.0 : v;
        protected static Point3D Clean(Point3D p) => new Point3D(Clean(p.X), Clean(p.Y), Clean(p.Z));
    }

    public sealed class TranslationTransform : PointTransform3D
    {
        readonly Point3D _offset;
        public TranslationTransform(Point3D offset) { _offset = offset; }
        public Point3D Offset => _offset;
        public override Point3D Apply(Point3D p) => p + _offset;
    }

    public sealed class RotationTransform : PointTransform3D
    {
        readonly Point3D _pivot;
        readonly Point3D _axis;
        readonly double _angle;   // radians

        public RotationTransform(Point3D pivot, Point3D axis, double angleDeg)
        {
            _pivot = pivot;
            _axis = axis.Normalized(Point3D.UnitZ);
            // Takes degrees and stores radians: 90 becomes π/2.
            _angle = angleDeg * Math.PI / 180.0;
        }

        /// <summary>
        /// Rotates the offset from the pivot, then adds the pivot back. In ApplyDirection's
        /// difference the pivot cancels, leaving the plain rotation of the direction.
        /// </summary>
        public override Point3D Apply(Point3D p) =>
            Clean(_pivot + (p - _pivot).RotateAbout(_axis, _angle));
    }

    public sealed class MirrorTransform : PointTransform3D
    {
        readonly Point3D _point;
        readonly Point3D _normal;

        public MirrorTransform(Point3D point, Point3D normal)
        {
            _point = point;
            _normal = normal.Normalized(Point3D.UnitX);
        }

        public override bool Mirrors => true;

        public override Point3D Apply(Point3D p)
        {
            // d is the signed distance of p from the plane along the unit normal, and moving back
            // twice that lands on the other side. With the plane through the origin, normal
            // (1,0,0) and p = (3,1,0), d = 3 and the image is (-3,1,0).
            double d = Point3D.Dot(p - _point, _normal);
            return Clean(p - _normal * (2 * d));
        }
    }

    /// <summary>
    /// Copies nodes of a model through a transform, sharing one source-to-copy node map so each
    /// node is copied once.
    /// </summary>
    public sealed class NodeCopier
    {
        readonly DrawingModel _model;
        readonly PointTransform3D _transform;
        /// <summary>
        /// Maps each source node to its copy and lasts as long as the copier, so members that share
        /// a node get one shared copy.
        /// </summary>
        readonly Dictionary<Node, Node> _map = new Dictionary<Node, Node>();

        public NodeCopier(DrawingModel model, PointTransform3D transform)
        {
            _model = model;
            _transform = transform;
        }

        /// <summary>Whether the moments and the member loads must swap sign (a mirror).</summary>
        public bool Mirrors => _transform.Mirrors;

        /// <summary>The copy of a node: created once, the supports and the loads are copied with it.</summary>
        public Node Map(Node o)
        {
            // The first request creates the node at the transformed position and copies its
            // supports and loads. Later requests return that same node without adding another.
            if (!_map.TryGetValue(o, out var n))
            {
                n = _model.AddNode(_transform.Apply(o.Position));
                n.CopySupportFrom(o);
                n.CopyLoadsFrom(o);
                _map[o] = n;
            }
            return n;
        }

        /// <summary>A direction through the transform, reversed by a mirror.</summary>
        public Point3D MapDirection(Point3D d)
        {
            Point3D r = _transform.ApplyDirection(d);
            // Through the mirror in x = 0, ApplyDirection turns (1,0,0) into (-1,0,0), and the
            // negation gives back (1,0,0). For rotations and translations, ApplyDirection's result
            // is returned without negation.
            return _transform.Mirrors ? -r : r;
        }
    }
}
