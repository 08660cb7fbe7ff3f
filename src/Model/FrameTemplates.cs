/*
 * Builds parametric frame models from a TemplateInput: a multi-storey grid building, a portal shed
 * or a planar truss. FrameTemplates.Build creates a TemplateBuilder, runs the method for the
 * input's Kind and returns every line and area added, in creation order. All coordinates are
 * offset by Origin. Nodes come through one lookup with a tolerance scaled to the template's Size,
 * so repeated coordinates give shared joints and members connect. Supports, groups, design roles
 * and truss kinds are set as each member is added.
 */
using System;
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Sections;

namespace SOLLAVIK.Frame3D.Model
{
    public sealed class TemplateInput
    {
        /// <summary>
        /// Kind chooses the template. Origin shifts every node the builder makes.
        /// </summary>
        public TemplateKind Kind;
        public Point3D Origin;

        // Building
        public int BaysX = 3, BaysY = 2, Stories = 3;
        public double BayX = 6.0, BayY = 5.0, StoryHeight = 3.5;
        /// <summary>
        /// A SlabThickness of zero or less adds no slabs.
        /// </summary>
        public double SlabThickness;
        public bool Bracing;

        // Portal shed
        public int Frames = 5;
        public double Span = 12.0, FrameSpacing = 6.0, EaveHeight = 6.0, ApexRise = 1.5;

        // Truss
        public TrussPattern Pattern = TrussPattern.Pratt;
        public int Panels = 8;
        public double Depth = 2.5;

        /// <summary>
        /// Building and Shed use this for their base supports; Truss sets its own.
        /// </summary>
        public bool FixedBases = true;
    }

    /// <summary>
    /// Frame templates. Each returns the entities it created.
    /// </summary>
    public static class FrameTemplates
    {
        public static List<Entity> Build(DrawingModel model, TemplateInput t)
        {
            var b = new TemplateBuilder(model, t);
            // A Kind with no case adds nothing and returns an empty list.
            switch (t.Kind)
            {
                case TemplateKind.Building: b.Building(); break;
                case TemplateKind.PortalShed: b.Shed(); break;
                case TemplateKind.Truss: b.Truss(); break;
            }
            return b.Made;
        }

        /// <summary>Overall size of the template.</summary>
        public static Point3D Size(TemplateInput t)
        {
            // The values are used raw, without the clamps the builder applies. Default building: 3
            // × 6 by 2 × 5 by 3 × 3.5 gives (18, 10, 10.5).
            switch (t.Kind)
            {
                case TemplateKind.Building:
                    return new Point3D(t.BaysX * t.BayX, t.BaysY * t.BayY, t.Stories * t.StoryHeight);
                case TemplateKind.PortalShed:
                    // The shed length counts at least one frame spacing.
                    return new Point3D(t.Span, Math.Max(1, t.Frames - 1) * t.FrameSpacing, t.EaveHeight + t.ApexRise);
                default:
                    return new Point3D(t.Span, 0, t.Depth);
            }
        }
    }

    internal sealed class TemplateBuilder
    {
        private readonly DrawingModel _model;
        private readonly TemplateInput _t;
        private readonly double _tol;
        private readonly SupportType _base;
        public readonly List<Entity> Made = new List<Entity>();

        public TemplateBuilder(DrawingModel model, TemplateInput t)
        {
            _model = model;
            _t = t;
            Point3D s = FrameTemplates.Size(t);
            // For the default building the largest extent is 18, giving 1.8e-5. Small templates
            // keep a floor of 1e-6.
            _tol = 1e-6 * Math.Max(1.0, Math.Max(s.X, Math.Max(s.Y, s.Z)));
            _base = t.FixedBases ? SupportType.Fixed : SupportType.Pinned;
        }

        private Node N(double x, double y, double z)
        {
            // Coordinates are visited many times, and members join only because this lookup
            // returns the existing node there.
            return _model.GetOrCreateNode(new Point3D(_t.Origin.X + x, _t.Origin.Y + y, _t.Origin.Z + z), _tol);
        }

        private Member Line(Node a, Node b, string group, bool truss = false)
        {
            LineElement li = _model.AddLine(a, b);
            li.Group = group;
            // Only truss members get a Kind; the others keep what AddLine gives them.
            if (truss) li.Kind = LineElementKind.Truss;
            Made.Add(li);
            return li;
        }

        public void Building()
        {
            TemplateInput t = _t;
            // Counts are clamped to at least one, but lengths are not checked.
            int nx = Math.Max(1, t.BaysX), ny = Math.Max(1, t.BaysY), nl = Math.Max(1, t.Stories);
            double bx = t.BayX, by = t.BayY, h = t.StoryHeight;

            // Every one of the (nx+1)(ny+1) base grid nodes gets the base support.
            for (int i = 0; i <= nx; i++)
                for (int j = 0; j <= ny; j++)
                    N(i * bx, j * by, 0.0).Support = _base;

            for (int l = 1; l <= nl; l++)
            {
                double z0 = (l - 1) * h, z1 = l * h;

                for (int i = 0; i <= nx; i++)
                    for (int j = 0; j <= ny; j++)
                        Line(N(i * bx, j * by, z0), N(i * bx, j * by, z1), "Columns L" + l, false).DesignRole = MemberRole.Column;

                for (int j = 0; j <= ny; j++)
                    for (int i = 0; i < nx; i++)
                        Line(N(i * bx, j * by, z1), N((i + 1) * bx, j * by, z1), "Beams X L" + l).DesignRole = MemberRole.Beam;

                for (int i = 0; i <= nx; i++)
                    for (int j = 0; j < ny; j++)
                        Line(N(i * bx, j * by, z1), N(i * bx, (j + 1) * by, z1), "Beams Y L" + l).DesignRole = MemberRole.Beam;

                if (t.SlabThickness > 0)
                {
                    for (int i = 0; i < nx; i++)
                        for (int j = 0; j < ny; j++)
                        {
                            // One area per bay, on the same corner nodes as the beams around it.
                            AreaElement ar = _model.AddArea(new[]
                            {
                                N(i * bx, j * by, z1), N((i + 1) * bx, j * by, z1),
                                N((i + 1) * bx, (j + 1) * by, z1), N(i * bx, (j + 1) * by, z1)
                            });
                            ShellSection ss = _model.ShellSectionFor(t.SlabThickness, _model.DefaultAreaMaterialId(), ShellKind.Shell);
                            ar.ShellSectionId = ss.Id;
                            ar.Thickness = ss.Thickness;
                            ar.MaterialId = ss.MaterialId;
                            ar.Kind = ss.Kind;
                            ar.Group = "Slab L" + l;
                            Made.Add(ar);
                        }
                }

                if (t.Bracing)
                {
                    // X-braces go in the first and last X bay on the two outer Y lines. Example:
                    // nx = 3 braces bays starting at i = 0 and i = 2. The two diagonals cross with
                    // no node between them.
                    foreach (int i in nx > 1 ? new[] { 0, nx - 1 } : new[] { 0 })
                        foreach (int j in new[] { 0, ny })
                        {
                            Line(N(i * bx, j * by, z0), N((i + 1) * bx, j * by, z1), "Bracing L" + l, true);
                            Line(N((i + 1) * bx, j * by, z0), N(i * bx, j * by, z1), "Bracing L" + l, true);
                        }
                    foreach (int j in ny > 1 ? new[] { 0, ny - 1 } : new[] { 0 })
                        foreach (int i in new[] { 0, nx })
                        {
                            Line(N(i * bx, j * by, z0), N(i * bx, (j + 1) * by, z1), "Bracing L" + l, true);
                            Line(N(i * bx, (j + 1) * by, z0), N(i * bx, j * by, z1), "Bracing L" + l, true);
                        }
                }
            }
        }

        public void Shed()
        {
            TemplateInput t = _t;
            int nf = Math.Max(1, t.Frames);
            double span = t.Span, sp = t.FrameSpacing;
            // An ApexRise of about zero or less gives one flat rafter per frame instead of an
            // apex.
            bool gable = t.ApexRise > 1e-9;

            for (int f = 0; f < nf; f++)
            {
                double y = f * sp;
                Node l = N(0, y, 0), r = N(span, y, 0);
                l.Support = _base; r.Support = _base;
                Node el = N(0, y, t.EaveHeight), er = N(span, y, t.EaveHeight);
                Line(l, el, "Columns").DesignRole = MemberRole.Column;
                Line(r, er, "Columns").DesignRole = MemberRole.Column;
                if (gable)
                {
                    Node apex = N(span / 2.0, y, t.EaveHeight + t.ApexRise);
                    Line(el, apex, "Rafters").DesignRole = MemberRole.Beam;
                    Line(apex, er, "Rafters").DesignRole = MemberRole.Beam;
                }
                else
                    Line(el, er, "Rafters").DesignRole = MemberRole.Beam;
            }
            for (int f = 0; f + 1 < nf; f++)
            {
                // Eave beams, and the ridge beam when gabled, link each pair of consecutive
                // frames.
                double y0 = f * sp, y1 = (f + 1) * sp;
                Line(N(0, y0, t.EaveHeight), N(0, y1, t.EaveHeight), "Eave beams").DesignRole = MemberRole.Beam;
                Line(N(span, y0, t.EaveHeight), N(span, y1, t.EaveHeight), "Eave beams").DesignRole = MemberRole.Beam;
                if (gable)
                    Line(N(span / 2.0, y0, t.EaveHeight + t.ApexRise), N(span / 2.0, y1, t.EaveHeight + t.ApexRise), "Ridge beam").DesignRole = MemberRole.Beam;
            }
            // Wall bracing goes in the end bays of both side walls, and only with two or more
            // frames. Example: nf = 5 braces bays 0 and 3; nf = 2 braces only bay 0.
            if (nf > 1)
                foreach (int f in nf > 2 ? new[] { 0, nf - 2 } : new[] { 0 })
                    foreach (double x in new[] { 0.0, span })
                    {
                        double y = f * sp, y2 = (f + 1) * sp;
                        Line(N(x, y, 0), N(x, y2, t.EaveHeight), "Wall bracing", true);
                        Line(N(x, y2, 0), N(x, y, t.EaveHeight), "Wall bracing", true);
                    }
        }

        public void Truss()
        {
            TemplateInput t = _t;
            int n = Math.Max(2, t.Panels);
            // At least two panels are used. Odd counts are raised to even except for Warren, so
            // the two halves match. Example: Pratt with Panels 7 builds 8.
            if (n % 2 == 1 && t.Pattern != TrussPattern.Warren) n += 1;
            // Example: span 12 over 8 panels gives dx = 1.5.
            double dx = t.Span / n, h = t.Depth;
            bool offsetTop = t.Pattern == TrussPattern.Warren || t.Pattern == TrussPattern.WarrenWithVerticals;

            var bottom = new List<Node>();
            for (int i = 0; i <= n; i++) bottom.Add(N(i * dx, 0, 0));
            var top = new List<Node>();
            if (offsetTop)
                for (int i = 0; i < n; i++) top.Add(N((i + 0.5) * dx, 0, h));
            else
                for (int i = 0; i <= n; i++) top.Add(N(i * dx, 0, h));

            if (t.Pattern == TrussPattern.WarrenWithVerticals)
            {
                // The bottom chord has a node every half panel, so each vertical runs
                // from a top-chord node straight down to the bottom chord.
                var bot = new List<Node>();
                // This chord has 2n+1 nodes at half panels. The even ones coincide with the bottom
                // list's nodes through the node lookup.
                for (int i = 0; i <= 2 * n; i++) bot.Add(N(i * dx / 2.0, 0, 0));
                for (int i = 0; i < 2 * n; i++) Line(bot[i], bot[i + 1], "Bottom chord", true);
                for (int i = 0; i + 1 < top.Count; i++) Line(top[i], top[i + 1], "Top chord", true);
                for (int k = 0; k < n; k++)
                {
                    Line(bot[2 * k], top[k], "Diagonals", true);
                    Line(top[k], bot[2 * k + 2], "Diagonals", true);
                    // bot[2k+1] lies at (k + 0.5)·dx, straight under top[k].
                    Line(bot[2 * k + 1], top[k], "Verticals", true);
                }
            }
            else
            {
                for (int i = 0; i < n; i++) Line(bottom[i], bottom[i + 1], "Bottom chord", true);
                for (int i = 0; i + 1 < top.Count; i++) Line(top[i], top[i + 1], "Top chord", true);

                if (offsetTop)
                    for (int k = 0; k < n; k++)
                    {
                        Line(bottom[k], top[k], "Diagonals", true);
                        Line(top[k], bottom[k + 1], "Diagonals", true);
                    }
                else
                {
                    // A vertical stands at every panel point; the two outermost are grouped as End
                    // posts.
                    for (int k = 0; k <= n; k++)
                        Line(bottom[k], top[k], (k == 0 || k == n) ? "End posts" : "Verticals", true);
                    // half splits the diagonals into left and right halves. Example: n = 8 gives
                    // half = 4.
                    int half = n / 2;
                    for (int k = 0; k < n; k++)
                    {
                        bool left = k < half;
                        bool down = t.Pattern == TrussPattern.Pratt;
                        // For Pratt, left-half diagonals run from top[k] down to bottom[k+1], and
                        // the right half mirrors them. Any other pattern here takes the opposite
                        // directions.
                        if (left == down)
                            Line(top[k], bottom[k + 1], "Diagonals", true);
                        else
                            Line(bottom[k], top[k + 1], "Diagonals", true);
                    }
                }
            }

            // FixY on every node keeps the truss in its XZ plane.
            foreach (Entity e in Made)
                foreach (Node nd in e.Nodes)
                    nd.FixY = true;

            // Supports: pinned at the left end, roller at the right end.
            Node leftEnd = N(0, 0, 0), rightEnd = N(t.Span, 0, 0);
            // These lookups return the bottom chord's end nodes, since n·dx equals Span within
            // tolerance. The right end stays free in X.
            leftEnd.FixX = true; leftEnd.FixY = true; leftEnd.FixZ = true;
            rightEnd.FixY = true; rightEnd.FixZ = true;
        }
    }
}
