// Plain stand-in for the SolidWorks host (not SolidWorks itself): features and the one solid body
// that a sweep makes, with planar end faces and curved side faces along the path.
using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.swconst;

namespace SolidWorks.Interop.sldworks
{
    public interface IFeature
    {
        string Name { get; set; }
        string GetTypeName2();
        object GetSpecificFeature2();
        bool SelectByMark(bool append, int mark);
        bool Select2(bool append, int mark);
        object[] GetFaces();
    }

    public interface Entity
    {
        bool Select4(bool append, SelectData data);
    }

    public interface IEntity : Entity { }

    public interface IFace2 : IEntity { }

    public interface ISurface
    {
        bool IsPlane();
    }

    public class Feature : IFeature
    {
        internal readonly ModelDoc2 Doc;
        internal readonly string TypeName;
        internal Body2 Body;
        internal Feature Owner;
        internal Feature(ModelDoc2 doc, string name, string typeName) { Doc = doc; Name = name; TypeName = typeName; }

        public string Name { get; set; }
        public string GetTypeName() => TypeName;
        public string GetTypeName2() => TypeName;
        public Feature GetNextFeature() => Doc.Features.SkipWhile(f => f != this).Skip(1).FirstOrDefault();
        public object GetSpecificFeature2() => this;
        public Feature GetOwnerFeature() => Owner;
        public object[] GetFaces() => Body?.Faces.Cast<object>().ToArray();
        public bool SelectByMark(bool append, int mark) { Doc.Select(this, append, mark); return true; }
        public bool Select2(bool append, int mark) => SelectByMark(append, mark);
        public override string ToString() => Name;
    }

    public class RefPlane : Feature, Entity
    {
        internal double[] Origin, Normal;
        internal RefPlane(ModelDoc2 doc, string name) : base(doc, name, "RefPlane") { }
        /// <summary>
        /// The SelectData is ignored and the selection mark is always 0. SolidWorks takes the mark
        /// from the data.
        /// </summary>
        public bool Select4(bool append, SelectData data) => SelectByMark(append, 0);
    }

    public class Vertex { }

    public class Surface : ISurface
    {
        private readonly bool plane;
        internal Surface(bool plane) { this.plane = plane; }
        public bool IsPlane() => plane;
    }

    public class Edge : Entity
    {
        internal readonly Face2 Face;
        internal readonly double Radius;
        internal Edge(Face2 face, double radius) { Face = face; Radius = radius; }
        /// <summary>
        /// As with faces below, the SelectData is ignored and the selection carries no mark from
        /// it, unlike SolidWorks.
        /// </summary>
        public bool Select4(bool append, SelectData data) { Face.Body.Doc.Select(this, append); return true; }
    }

    /// <summary>A straight or circular stretch of the tube's centre line.</summary>
    internal class Piece
    {
        internal double[] A, B;               // line ends, or arc start and end
        internal double[] Center, Normal;     // arcs only
        internal double Angle;                // arcs only, radians

        internal bool IsArc => Center != null;
        internal double Radius => V.Len(V.Sub(A, Center));
        internal double Length => IsArc ? Radius * Angle : V.Len(V.Sub(B, A));

        internal double[] PointAt(double t)
        {
            if (!IsArc)
                return V.Add(A, V.Mul(V.Sub(B, A), t));
            var r = V.Sub(A, Center);
            double a = Angle * t;
            var k = Normal;
            // Rodrigues' rotation of r about k by a.
            var rot = V.Add(V.Add(V.Mul(r, Math.Cos(a)), V.Mul(V.Cross(k, r), Math.Sin(a))), V.Mul(k, V.Dot(k, r) * (1 - Math.Cos(a))));
            return V.Add(Center, rot);
        }

        internal double[] TangentAt(double t) => IsArc ? V.Unit(V.Cross(Normal, V.Sub(PointAt(t), Center))) : V.Unit(V.Sub(B, A));

        internal double[] Centroid()
        {
            if (!IsArc)
                return PointAt(0.5);
            var mid = V.Unit(V.Sub(PointAt(0.5), Center));
            return V.Add(Center, V.Mul(mid, Radius * Math.Sin(Angle / 2) / (Angle / 2)));
        }

        internal IEnumerable<double[]> Samples(int n) => Enumerable.Range(0, n + 1).Select(i => PointAt((double)i / n));
    }

    public class Body2
    {
        internal readonly ModelDoc2 Doc;
        internal readonly List<Piece> Pieces;
        internal readonly List<Face2> Faces = new List<Face2>();
        internal double Outer, Inner;   // wall radii (for a rectangle, half its smaller side)
        internal double Width, Height;  // rectangle only
        internal Body2(ModelDoc2 doc, string name, List<Piece> pieces) { Doc = doc; Name = name; Pieces = pieces; }

        private string name;
        public string Name
        {
            get => name;
            set
            {
                if (name != null)
                    Doc.Record("body " + name + " renamed " + value);
                name = value;
            }
        }

        internal double Area => Width > 0
            ? Width * Height - (Inner > 0 ? (Width - 2 * (Outer - Inner)) * (Height - 2 * (Outer - Inner)) : 0)
            : Math.PI * (Outer * Outer - Inner * Inner);
        internal double Length => Pieces.Sum(p => p.Length);
        internal double Volume() => Area * Length;
        internal double[] Centroid()
        {
            var c = new double[3];
            foreach (var p in Pieces)
                c = V.Add(c, V.Mul(p.Centroid(), p.Length / Length));
            return c;
        }

        internal double[] StartPoint => Pieces.First().A;
        internal double[] EndPoint => Pieces.Last().B;
        internal double[] StartTangent => Pieces.First().TangentAt(0);
        internal double[] EndTangent => Pieces.Last().TangentAt(1);

        /// <summary>Points on the outer surface, for outlines and extreme points.</summary>
        internal IEnumerable<double[]> SurfacePoints()
        {
            foreach (var piece in Pieces)
                for (int i = 0; i <= 16; i++)
                {
                    var a = piece.PointAt(i / 16.0);
                    var t = piece.TangentAt(i / 16.0);
                    var u = V.Perp(t);
                    var w = V.Cross(t, u);
                    for (int k = 0; k < 16; k++)
                    {
                        double phi = k * Math.PI / 8;
                        yield return V.Add(a, V.Mul(V.Add(V.Mul(u, Math.Cos(phi)), V.Mul(w, Math.Sin(phi))), Outer));
                    }
                }
        }

        /// <summary>The point of the body farthest along the direction.</summary>
        public bool GetExtremePoint(double x, double y, double z, out double outx, out double outy, out double outz)
        {
            var d = new[] { x, y, z };
            var best = new double[3];
            double bestDot = double.NegativeInfinity;
            foreach (var piece in Pieces)
                for (int i = 0; i <= 32; i++)
                {
                    var a = piece.PointAt(i / 32.0);
                    var t = piece.TangentAt(i / 32.0);
                    var side = V.Sub(d, V.Mul(t, V.Dot(t, d)));
                    var p = V.Len(side) < 1e-12 ? a : V.Add(a, V.Mul(V.Unit(side), Outer));
                    if (V.Dot(p, d) > bestDot) { bestDot = V.Dot(p, d); best = p; }
                }
            outx = best[0]; outy = best[1]; outz = best[2];
            return true;
        }
    }

    public class Face2 : IFace2
    {
        internal readonly Body2 Body;
        internal readonly string Name;
        internal readonly int Cap;        // -1 start, +1 end, 0 side
        internal readonly Piece Side;
        internal Face2(Body2 body, string name, int cap, Piece side) { Body = body; Name = name; Cap = cap; Side = side; }

        internal bool IsCap => Cap != 0;
        internal double[] CapPoint => Cap < 0 ? Body.StartPoint : Body.EndPoint;
        /// <summary>Outward normal of an end face.</summary>
        internal double[] CapNormal => Cap < 0 ? V.Mul(Body.StartTangent, -1) : Body.EndTangent;

        public bool Select4(bool append, SelectData data) { Body.Doc.Select(this, append); return true; }
        public Body2 GetBody() => Body;
        public object GetSurface() => new Surface(IsCap);
        /// <summary>
        /// Side faces give an empty array here, although in SolidWorks a swept side face meets the
        /// end faces along edges.
        /// </summary>
        public object[] GetEdges()
        {
            var edges = new List<object>();
            if (IsCap)
            {
                edges.Add(new Edge(this, Body.Outer));
                if (Body.Inner > 0)
                    edges.Add(new Edge(this, Body.Inner));
            }
            return edges.ToArray();
        }

        public object GetClosestPointOn(double x, double y, double z)
        {
            var p = new[] { x, y, z };
            if (IsCap)
            {
                var c = CapPoint;
                var n = CapNormal;
                var radial = V.Sub(V.Sub(p, V.Mul(n, V.Dot(n, V.Sub(p, c)))), c);
                double r = V.Len(radial);
                if (r > Body.Outer) radial = V.Mul(V.Unit(radial), Body.Outer);
                else if (r < Body.Inner) radial = V.Mul(r == 0 ? V.Perp(n) : V.Unit(radial), Body.Inner);
                return V.Add(c, radial);
            }
            double[] axis = null;
            double best = double.MaxValue, bestT = 0;
            for (int i = 0; i <= 64; i++)
            {
                var q = Side.PointAt(i / 64.0);
                if (V.Len(V.Sub(p, q)) < best) { best = V.Len(V.Sub(p, q)); axis = q; bestT = i / 64.0; }
            }
            var t = Side.TangentAt(bestT);
            var dir = V.Sub(p, axis);
            dir = V.Sub(dir, V.Mul(t, V.Dot(t, dir)));
            return V.Add(axis, V.Mul(V.Len(dir) < 1e-12 ? V.Perp(t) : V.Unit(dir), Body.Outer));
        }

        public override string ToString() => Name;
    }

    public class FeatureManager
    {
        private readonly ModelDoc2 doc;
        internal FeatureManager(ModelDoc2 doc) { this.doc = doc; }

        /// <summary>
        /// topLevelOnly is ignored, so the document's whole feature list is always returned. With
        /// true, SolidWorks leaves out sub-features.
        /// </summary>
        public object GetFeatures(bool topLevelOnly) => doc.Features.Cast<object>().ToArray();

        /// <summary>A plane through the point selected with mark 0, perpendicular to the line selected with mark 1.</summary>
        public Feature InsertRefPlane(int firstConstraint, double firstValue, int secondConstraint, double secondValue, int thirdConstraint, double thirdValue)
        {
            var point = doc.Selection.FirstOrDefault(s => s.Mark == 0 && s.Item is SketchPoint)?.Item as SketchPoint;
            var line = doc.Selection.FirstOrDefault(s => s.Mark == 1 && s.Item is SketchLine)?.Item as SketchLine;
            // Only a first constraint of Coincident and a second of Perpendicular are accepted,
            // and the values and the third constraint are ignored. SolidWorks supports other
            // constraint combinations and uses the values.
            if (point == null || line == null
                || firstConstraint != (int)swRefPlaneReferenceConstraints_e.swRefPlaneReferenceConstraint_Coincident
                || secondConstraint != (int)swRefPlaneReferenceConstraints_e.swRefPlaneReferenceConstraint_Perpendicular)
                return null;
            var toModel = line.Sketch.ModelToSketchTransform.Inverse();
            var plane = doc.AddFeature(new RefPlane(doc, doc.NextName("Plane"))
            {
                Origin = point.SheetPoint(),
                Normal = V.Unit(V.Sub(toModel.Apply(line.End.At), toModel.Apply(line.Start.At))),
            });
            doc.ClearSelection2(true);
            doc.Record(plane.Name + ": plane through " + V.S(plane.Origin) + ", normal " + V.S(plane.Normal));
            return plane;
        }

        /// <summary>Sweeps the profile selected with mark 1 along the path selected with mark 4 into one solid body.</summary>
        public Feature InsertProtrusionSwept3(bool propagate, bool alignment, int twistCtrlOption, bool keepTangency, bool advancedSmoothing, int startMatchingType, int endMatchingType, bool isThinBody, double thickness1, double thickness2, int thinType, int pathAlign, bool merge, bool useFeatScope, bool useAutoSelect, double twistAngle, bool mergeSmoothFaces)
        {
            var profile = doc.Selection.FirstOrDefault(s => s.Mark == 1 && s.Item is Sketch)?.Item as Sketch;
            var path = doc.Selection.FirstOrDefault(s => s.Mark == 4 && s.Item is Sketch)?.Item as Sketch;
            // None of the sweep options is read, so thin-body, twist, tangency and merge settings
            // have no effect. SolidWorks applies them. The profile here must be a full circle or
            // at least four lines.
            if (!(doc is PartDoc part) || profile == null || path == null || profile == path)
                return null;
            var pieces = Chain(path);
            var circle = profile.Segments.OfType<SketchArc>().FirstOrDefault(a => a.Start == null);
            var lines = profile.Segments.OfType<SketchLine>().ToList();
            if (pieces == null || (circle == null && lines.Count < 4))
                return null;
            var sweep = doc.AddFeature(new Feature(doc, doc.NextName("Sweep"), "Sweep"));
            var body = new Body2(doc, sweep.Name, pieces);
            string shape;
            if (circle != null)
            {
                body.Outer = circle.Radius;
                shape = "circle radius " + ModelDoc2.F(circle.Radius);
            }
            else
            {
                // Trimmed corners leave the sides' end points spanning the full width and height.
                var ends = lines.SelectMany(l => new[] { l.Start.At, l.End.At }).ToList();
                double Span(double[] dir) => ends.Max(e => V.Dot(e, dir)) - ends.Min(e => V.Dot(e, dir));
                var along = V.Unit(V.Sub(lines[0].End.At, lines[0].Start.At));
                body.Width = Span(along);
                body.Height = Span(V.Cross(new double[] { 0, 0, 1 }, along));
                body.Outer = Math.Min(body.Width, body.Height) / 2;
                shape = "rectangle " + ModelDoc2.F(body.Width) + " x " + ModelDoc2.F(body.Height);
            }
            body.Faces.Add(new Face2(body, "Face1", -1, null));
            body.Faces.Add(new Face2(body, "Face2", 1, null));
            foreach (var piece in pieces)
                body.Faces.Add(new Face2(body, "Face" + (body.Faces.Count + 1), 0, piece));
            sweep.Body = body;
            profile.Owner = sweep;
            path.Owner = sweep;
            part.Bodies.Add(body);
            doc.ClearSelection2(true);
            doc.Record(sweep.Name + ": " + shape + " (" + profile.Name + ") swept along " + path.Name + ", " + pieces.Count + " pieces, length " + ModelDoc2.F(body.Length) + ", from " + V.S(body.StartPoint) + " to " + V.S(body.EndPoint) + ", body " + body.Name);
            return sweep;
        }

        /// <summary>The path's lines and arcs in order from one free end to the other.</summary>
        private static List<Piece> Chain(Sketch path)
        {
            var toModel = path.ModelToSketchTransform.Inverse();
            var left = path.Segments.Where(s => s is SketchLine || ((SketchArc)s).Start != null).ToList();
            if (left.Count == 0)
                return null;
            (double[], double[]) Ends(SketchSegment s) => s is SketchLine l ? (l.Start.At, l.End.At) : (((SketchArc)s).Start.At, ((SketchArc)s).End.At);
            bool Same(double[] a, double[] b) => V.Len(V.Sub(a, b)) < 1e-9;
            // The walk starts at the first free end, the first line's start for an open path.
            var current = left.SelectMany(s => new[] { Ends(s).Item1, Ends(s).Item2 })
                .FirstOrDefault(p => left.Count(s => Same(Ends(s).Item1, p) || Same(Ends(s).Item2, p)) == 1) ?? Ends(left[0]).Item1;
            var pieces = new List<Piece>();
            while (left.Count > 0)
            {
                var next = left.FirstOrDefault(s => Same(Ends(s).Item1, current) || Same(Ends(s).Item2, current));
                if (next == null)
                    return null;
                left.Remove(next);
                var (a, b) = Ends(next);
                bool reversed = !Same(a, current);
                var piece = new Piece { A = toModel.Apply(reversed ? b : a), B = toModel.Apply(reversed ? a : b) };
                if (next is SketchArc arc)
                {
                    piece.Center = toModel.Apply(arc.Center.At);
                    piece.Normal = reversed ? V.Mul(arc.Normal, -1) : arc.Normal;
                    var ra = V.Unit(V.Sub(piece.A, piece.Center));
                    var rb = V.Unit(V.Sub(piece.B, piece.Center));
                    piece.Angle = Math.Acos(Math.Max(-1, Math.Min(1, V.Dot(ra, rb))));
                }
                pieces.Add(piece);
                current = reversed ? a : b;
            }
            return pieces;
        }

        private Feature EndFeature(string prefix, string typeName, double depth, bool add)
        {
            var sketch = doc.SketchManager.ActiveSketch;
            var face = sketch?.OnFace;
            if (face == null || !sketch.Segments.Any() || depth <= 0)
                return null;
            doc.SketchManager.Close();
            var body = face.Body;
            var piece = face.Cap > 0 ? body.Pieces.Last() : body.Pieces.First();
            var outward = face.CapNormal;
            if (add)
            {
                var end = face.CapPoint;
                var extra = new Piece { A = end, B = V.Add(end, V.Mul(outward, depth)) };
                if (face.Cap > 0) body.Pieces.Add(extra);
                else body.Pieces.Insert(0, new Piece { A = extra.B, B = extra.A });
            }
            else
            {
                if (piece.IsArc || piece.Length <= depth)
                    return null;
                if (face.Cap > 0) piece.B = V.Sub(piece.B, V.Mul(outward, depth));
                else piece.A = V.Sub(piece.A, V.Mul(outward, depth));
            }
            var feature = doc.AddFeature(new Feature(doc, doc.NextName(prefix), typeName) { Body = body });
            sketch.Owner = feature;
            doc.Record(feature.Name + ": " + (add ? "extruded " : "cut ") + ModelDoc2.F(depth) + " at " + face.Name + " of " + body.Name + ", end now at " + V.S(face.CapPoint));
            return feature;
        }

        /// <summary>
        /// Only d1 is used, as a blind depth from the sketched end face. The end conditions,
        /// direction flags, draft and offsets are ignored, whereas SolidWorks honours them.
        /// </summary>
        public Feature FeatureExtrusion2(bool sd, bool flip, bool dir, int t1, int t2, double d1, double d2, bool dchk1, bool dchk2, bool ddir1, bool ddir2, double dang1, double dang2, bool offsetReverse1, bool offsetReverse2, bool translateSurface1, bool translateSurface2, bool merge, bool useFeatScope, bool useAutoSelect, int t0, double startOffset, bool flipStartOffset)
            => EndFeature("Boss-Extrude", "Extrusion", d1, true);

        /// <summary>
        /// Like the extrusion, this uses only d1 and ignores the other settings. It also gives null
        /// when the end piece is an arc or is no longer than the depth.
        /// </summary>
        public Feature FeatureCut3(bool sd, bool flip, bool dir, int t1, int t2, double d1, double d2, bool dchk1, bool dchk2, bool ddir1, bool ddir2, double dang1, double dang2, bool offsetReverse1, bool offsetReverse2, bool translateSurface1, bool translateSurface2, bool normalCut, bool useFeatScope, bool useAutoSelect, bool assemblyFeatureScope, bool autoSelectComponents, bool propagateFeatureToParts, int t0, double startOffset, bool flipStartOffset)
            => EndFeature("Cut-Extrude", "Cut", d1, false);

        /// <summary>Splits the bodies at the selected planes: here it hands back the part's bodies.</summary>
        public object PreSplitBody2()
        {
            if (!(doc is PartDoc part) || !doc.Selected<RefPlane>().Any())
                return null;
            return part.Bodies.Cast<object>().ToArray();
        }

        /// <summary>
        /// Only the body count is recorded, no feature is made, and null is returned. SolidWorks
        /// completes the split and returns the new split feature.
        /// </summary>
        public object PostSplitBody(object bodies, bool createSolidFeatures, object stopVertices, object names)
        {
            doc.Record("split into " + ((Array)bodies).Length + " bodies");
            return null;
        }
    }
}
