// Plain stand-in for the SolidWorks host (not SolidWorks itself): sketches and their entities,
// coordinates in metres in the sketch's own space.
using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.swconst;

namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// Each point and segment numbers itself from its sketch's counters and adds itself to the
    /// sketch's lists when constructed, which gives the names the record shows, such as
    /// Line2@Sketch1. SketchManager puts new entities into the open sketch or, in a drawing, into
    /// the active view's sketch, and logs each step with doc.Record. A new line reuses an existing
    /// segment end point that lies within 1e-10 of its end. InsertSketch builds the sketch
    /// transform from the plane normal and a perpendicular from V.Perp, so the plane origin maps to
    /// the sketch origin.
    /// </summary>
    public interface ISketchPoint
    {
        bool SelectByMark(bool append, int mark);
        Sketch GetSketch();
    }

    public interface ISketchSegment
    {
        int GetType();
        bool SelectByMark(bool append, int mark);
    }

    public class SketchPoint : ISketchPoint
    {
        internal readonly Sketch Sketch;
        internal readonly int Id;
        internal SketchPoint(Sketch sketch, double[] at, int type)
        {
            Sketch = sketch;
            X = at[0]; Y = at[1]; Z = at[2];
            Type = type;
            Id = ++sketch.PointCount;
            sketch.Points.Add(this);
        }
        public double X { get; internal set; }
        public double Y { get; internal set; }
        public double Z { get; internal set; }
        /// <summary>1 (swSketchPointType_Sketch) for a point made on its own, 0 for an end point of a segment.</summary>
        public int Type { get; internal set; }
        internal double[] At => new[] { X, Y, Z };
        internal double[] SheetPoint() => Sketch.ModelToSketchTransform.Inverse().Apply(At);

        public int[] GetID() => new[] { 0, Id };
        public Sketch GetSketch() => Sketch;
        public bool Select4(bool append, SelectData data) { Sketch.Doc.Select(this, append, 0, data?.View); return true; }
        public bool SelectByMark(bool append, int mark) { Sketch.Doc.Select(this, append, mark); return true; }
        public override string ToString() => "Point" + Id + "@" + Sketch.Name;
    }

    public class SketchSegment : ISketchSegment
    {
        internal readonly Sketch Sketch;
        internal readonly string Name;
        internal SketchSegment(Sketch sketch, string prefix)
        {
            Sketch = sketch;
            Name = prefix + (++sketch.SegmentCount);
            sketch.Segments.Add(this);
        }
        internal virtual swSketchSegments_e Kind => swSketchSegments_e.swSketchLINE;
        /// <summary>The segment type number, as SolidWorks gives it.</summary>
        public new int GetType() => (int)Kind;
        public bool Select4(bool append, SelectData data) { Sketch.Doc.Select(this, append, 0, data?.View); return true; }
        public bool Select(bool append) => Select4(append, null);
        public bool SelectByMark(bool append, int mark) { Sketch.Doc.Select(this, append, mark); return true; }
        public override string ToString() => Name + "@" + Sketch.Name;
    }

    public class SketchLine : SketchSegment
    {
        internal SketchPoint Start, End;
        internal SketchLine(Sketch sketch, SketchPoint start, SketchPoint end) : base(sketch, "Line") { Start = start; End = end; }
        public SketchPoint GetStartPoint2() => Start;
        public SketchPoint GetEndPoint2() => End;
        public SketchPoint IGetStartPoint2() => Start;
    }

    /// <summary>An arc from Start to End about Center, turning right-handed about Normal; a circle when Start is null.</summary>
    public class SketchArc : SketchSegment
    {
        internal SketchPoint Start, End, Center;
        internal double Radius;
        internal double[] Normal;
        internal SketchArc(Sketch sketch) : base(sketch, "Arc") { }
        internal override swSketchSegments_e Kind => swSketchSegments_e.swSketchARC;
        public SketchPoint GetEndPoint2() => End;
    }

    public class SketchRelationManager
    {
        private readonly Sketch sketch;
        internal SketchRelationManager(Sketch sketch) { this.sketch = sketch; }

        public object AddRelation(object entities, int relationType)
        {
            var items = ((object[])entities).ToList();
            // This stub only logs the relation and returns the type number, and nothing is
            // constrained. SolidWorks applies the relation to the geometry and returns a relation
            // object.
            sketch.Doc.Record("relation " + (swConstraintType_e)relationType + " on " + string.Join(", ", items));
            return relationType;
        }
    }

    public class Sketch : Feature
    {
        internal readonly List<SketchPoint> Points = new List<SketchPoint>();
        internal readonly List<SketchSegment> Segments = new List<SketchSegment>();
        internal int PointCount, SegmentCount;
        internal MathTransform ToSketch = MathTransform.Identity;
        internal View View;
        internal Face2 OnFace;

        internal Sketch(ModelDoc2 doc, string name, string typeName) : base(doc, name, typeName)
        {
            RelationManager = new SketchRelationManager(this);
        }

        public SketchRelationManager RelationManager { get; }
        public object[] GetSketchPoints2() => Points.Cast<object>().ToArray();
        public object[] GetSketchSegments() => Segments.Cast<object>().ToArray();
        /// <summary>Model (for a drawing view, sheet) space to this sketch's space.</summary>
        public MathTransform ModelToSketchTransform => View != null ? View.SheetToSketch() : ToSketch;
        public void SetSketchEditable(bool editable) => Doc.Record((editable ? "editing " : "closed ") + Name);

        internal SketchPoint EndPointAt(double[] at)
            => Points.FirstOrDefault(p => p.Type == 0 && V.Len(V.Sub(p.At, at)) < 1e-10);

        internal IEnumerable<SketchLine> LinesAt(double[] at)
            => Segments.OfType<SketchLine>().Where(l => V.Len(V.Sub(l.Start.At, at)) < 1e-10 || V.Len(V.Sub(l.End.At, at)) < 1e-10);
    }

    public class SketchManager
    {
        private readonly ModelDoc2 doc;
        internal SketchManager(ModelDoc2 doc) { this.doc = doc; }

        /// <summary>
        /// This is only stored, and no creation method here reads it. In SolidWorks, true adds
        /// entities straight to the database without snapping or inferencing.
        /// </summary>
        public bool AddToDB { get; set; }
        public Sketch ActiveSketch { get; private set; }

        /// <summary>The sketch new entities go into: the open sketch, or in a drawing the active view's.</summary>
        private Sketch Target => ActiveSketch ?? (doc as DrawingDoc)?.ActiveViewSketch;

        public void Insert3DSketch(bool updateEditRebuild)
        {
            if (ActiveSketch != null) { Close(); return; }
            ActiveSketch = doc.AddFeature(new Sketch(doc, doc.NextName("3DSketch"), "3DProfileFeature"));
            doc.Record(ActiveSketch.Name + ": 3D sketch opened");
        }

        /// <summary>Opens a sketch on the selected plane or planar face, or closes the open one; in a drawing it toggles editing of the active view's sketch.</summary>
        public void InsertSketch(bool updateEditRebuild)
        {
            if (ActiveSketch != null) { Close(); return; }
            if (doc is DrawingDoc)
                return;
            double[] origin, normal;
            Face2 face = null;
            var plane = doc.Selected<RefPlane>().FirstOrDefault();
            if (plane != null) { origin = plane.Origin; normal = plane.Normal; }
            else if ((face = doc.Selected<Face2>().FirstOrDefault(f => f.IsCap)) != null) { origin = face.CapPoint; normal = face.CapNormal; }
            else return;
            var u = V.Perp(normal);
            var v = V.Cross(normal, u);
            var r = new[] { u[0], u[1], u[2], v[0], v[1], v[2], normal[0], normal[1], normal[2] };
            var rot = new MathTransform(r, new double[3], 1);
            ActiveSketch = doc.AddFeature(new Sketch(doc, doc.NextName("Sketch"), "ProfileFeature") { OnFace = face });
            ActiveSketch.ToSketch = new MathTransform(r, V.Mul(rot.Rotate(origin), -1), 1);
            doc.Record(ActiveSketch.Name + ": sketch opened on " + (plane != null ? plane.Name : face.Name) + ", origin " + V.S(origin) + ", normal " + V.S(normal));
        }

        internal void Close()
        {
            doc.Record(ActiveSketch.Name + ": sketch closed");
            ActiveSketch = null;
        }

        private SketchPoint EndPoint(Sketch sketch, double[] at) => sketch.EndPointAt(at) ?? new SketchPoint(sketch, at, 0);

        public SketchSegment CreateLine(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            var sketch = Target;
            if (sketch == null)
                return null;
            var line = new SketchLine(sketch, EndPoint(sketch, new[] { x1, y1, z1 }), EndPoint(sketch, new[] { x2, y2, z2 }));
            doc.Record(line + ": line from " + V.S(line.Start.At) + " to " + V.S(line.End.At));
            doc.Select(line, false);
            return line;
        }

        public SketchPoint CreatePoint(double x, double y, double z)
        {
            var sketch = Target;
            if (sketch == null)
                return null;
            var point = new SketchPoint(sketch, new[] { x, y, z }, (int)swSketchPointType_e.swSketchPointType_Sketch);
            doc.Record(point + ": point at " + V.S(point.At));
            return point;
        }

        public SketchSegment CreateCircleByRadius(double xc, double yc, double zc, double radius)
        {
            var sketch = Target;
            if (sketch == null || radius <= 0)
                return null;
            var arc = new SketchArc(sketch) { Center = new SketchPoint(sketch, new[] { xc, yc, zc }, 0), Radius = radius, Normal = new double[] { 0, 0, 1 } };
            doc.Record(arc + ": circle centre " + V.S(arc.Center.At) + ", radius " + ModelDoc2.F(radius));
            return arc;
        }

        /// <summary>Four lines through p1, p2, p3 and the fourth corner p1 + p3 - p2.</summary>
        public object Create3PointCornerRectangle(double x1, double y1, double z1, double x2, double y2, double z2, double x3, double y3, double z3)
        {
            var sketch = Target;
            if (sketch == null)
                return null;
            var c = new[] { new[] { x1, y1, z1 }, new[] { x2, y2, z2 }, new[] { x3, y3, z3 }, null };
            c[3] = V.Sub(V.Add(c[0], c[2]), c[1]);
            var corners = c.Select(p => new SketchPoint(sketch, p, 0)).ToArray();
            var lines = Enumerable.Range(0, 4).Select(i => (object)new SketchLine(sketch, corners[i], corners[(i + 1) % 4])).ToArray();
            doc.Record(sketch.Name + ": rectangle corners " + string.Join(", ", c.Select(V.S)));
            return lines;
        }

        /// <summary>Rounds the corner at the selected point between two lines; null where the lines are colinear or too short.</summary>
        public SketchSegment CreateFillet(double radius, int constrainedCorners)
        {
            var sketch = Target;
            var corner = doc.Selected<SketchPoint>().FirstOrDefault();
            if (sketch == null || corner == null || radius <= 0)
                return null;
            var p = corner.At;
            var lines = sketch.LinesAt(p).ToList();
            if (lines.Count != 2)
                return null;
            double[] Away(SketchLine l) => V.Len(V.Sub(l.Start.At, p)) < 1e-10 ? l.End.At : l.Start.At;
            var d1 = V.Unit(V.Sub(Away(lines[0]), p));
            var d2 = V.Unit(V.Sub(Away(lines[1]), p));
            double theta = Math.Acos(Math.Max(-1, Math.Min(1, V.Dot(d1, d2))));
            if (Math.Sin(theta) < 1e-9)
                return null;
            double t = radius / Math.Tan(theta / 2);
            if (t > V.Len(V.Sub(Away(lines[0]), p)) || t > V.Len(V.Sub(Away(lines[1]), p)))
                return null;
            var tangent1 = new SketchPoint(sketch, V.Add(p, V.Mul(d1, t)), 0);
            var tangent2 = new SketchPoint(sketch, V.Add(p, V.Mul(d2, t)), 0);
            foreach (var (line, tangent) in new[] { (lines[0], tangent1), (lines[1], tangent2) })
            {
                if (V.Len(V.Sub(line.Start.At, p)) < 1e-10) line.Start = tangent; else line.End = tangent;
            }
            var centre = V.Add(p, V.Mul(V.Unit(V.Add(d1, d2)), radius / Math.Sin(theta / 2)));
            if (corner.Type == 0 && !sketch.Segments.OfType<SketchLine>().Any(l => l.Start == corner || l.End == corner))
                sketch.Points.Remove(corner);
            var arc = new SketchArc(sketch)
            {
                Start = tangent1, End = tangent2, Radius = radius,
                Center = new SketchPoint(sketch, centre, 0),
                Normal = V.Unit(V.Cross(V.Sub(tangent1.At, centre), V.Sub(tangent2.At, centre))),
            };
            doc.Record(arc + ": fillet radius " + ModelDoc2.F(radius) + " at " + V.S(p) + ", centre " + V.S(centre));
            return arc;
        }

        /// <summary>Converts the selected edges into the open sketch.</summary>
        public bool SketchUseEdge2(bool chain)
        {
            var edges = doc.Selected<Edge>().ToList();
            if (ActiveSketch == null || edges.Count == 0)
                return false;
            foreach (var edge in edges)
            {
                // Every selected edge becomes a circle of the edge's radius about the sketch
                // origin, and chain is ignored. SolidWorks instead converts each edge's own curve
                // where it lies.
                var arc = new SketchArc(ActiveSketch) { Center = new SketchPoint(ActiveSketch, new double[3], 0), Radius = edge.Radius, Normal = new double[] { 0, 0, 1 } };
                doc.Record(arc + ": converted edge, circle radius " + ModelDoc2.F(edge.Radius));
            }
            return true;
        }
    }
}
