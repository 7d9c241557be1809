// Plain stand-in for the SolidWorks host (not SolidWorks itself): a drawing with one sheet, views
// of saved documents, and the notes, balloons and sketch lines placed on them. Sheet coordinates
// are metres on the paper; a view maps the model by its orientation and scale onto the sheet.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolidWorks.Interop.sldworks
{
    public interface ISheet
    {
        double[] GetProperties2();
    }

    public class Sheet : ISheet
    {
        private readonly DrawingDoc drawing;
        internal double PaperSize = 8, TemplateIn = 12, Scale1 = 1, Scale2 = 1, Width = 0.42, Height = 0.297;
        internal bool FirstAngle, SameCustomProps;
        internal Sheet(DrawingDoc drawing) { this.drawing = drawing; }

        internal double Scale => Scale1 / Scale2;
        internal string Format = "";

        /// <summary>Paper sizes in metres, landscape, by this stand-in's paper numbers.</summary>
        internal static readonly Dictionary<int, double[]> Papers = new Dictionary<int, double[]>
        {
            [0] = new[] { 0.2794, 0.2159 }, [2] = new[] { 0.4318, 0.2794 }, [3] = new[] { 0.5588, 0.4318 },
            [4] = new[] { 0.8636, 0.5588 }, [5] = new[] { 1.1176, 0.8636 }, [6] = new[] { 0.297, 0.21 },
            [8] = new[] { 0.42, 0.297 }, [9] = new[] { 0.594, 0.42 }, [10] = new[] { 0.841, 0.594 }, [11] = new[] { 1.189, 0.841 },
        };

        /// <summary>
        /// Always gives "Sheet1", whatever the sheet is called. SolidWorks gives the sheet's actual
        /// name.
        /// </summary>
        public string GetName() => "Sheet1";

        public double[] GetProperties2() => new[] { PaperSize, TemplateIn, Scale1, Scale2, FirstAngle ? 1 : 0, Width, Height, SameCustomProps ? 1 : 0 };

        public bool SetProperties2(int paperSize, int templateIn, double scale1, double scale2, bool firstAngle, double width, double height, bool sameCustomProps)
        {
            if (scale1 <= 0 || scale2 <= 0 || width <= 0 || height <= 0)
                return false;
            PaperSize = paperSize; TemplateIn = templateIn; Scale1 = scale1; Scale2 = scale2;
            FirstAngle = firstAngle; Width = width; Height = height; SameCustomProps = sameCustomProps;
            drawing.Record("sheet: paper " + paperSize + ", " + ModelDoc2.F(width) + " x " + ModelDoc2.F(height) + ", scale " + ModelDoc2.F(scale1) + ":" + ModelDoc2.F(scale2));
            return true;
        }
    }

    public class DrawingComponent
    {
        internal DrawingComponent(string name) { Name = name; }
        public string Name { get; }
    }

    public interface IView
    {
        string Name { get; }
        MathTransform ModelToViewTransform { get; }
        Sketch GetSketch();
        double[] GetXform();
        double[] GetOutline();
        DrawingComponent RootDrawingComponent { get; }
        ModelDoc2 ReferencedDocument { get; }
    }

    public class View : IView
    {
        private readonly DrawingDoc drawing;
        private readonly Sketch sketch;
        private readonly double[] rotation;
        private double[] position;
        private double scale;

        internal View(DrawingDoc drawing, string name, ModelDoc2 model, string orientation, double[] position, double scale)
        {
            this.drawing = drawing;
            Name = name;
            ReferencedDocument = model;
            this.position = position;
            this.scale = scale;
            switch (orientation)
            {
                case "*Top": rotation = new double[] { 1, 0, 0, 0, 0, -1, 0, 1, 0 }; break;
                case "*Right": rotation = new double[] { 0, 0, -1, 0, 1, 0, 1, 0, 0 }; break;
                default: rotation = MathTransform.Identity.R; break;
            }
            sketch = new Sketch(drawing, name, "ProfileFeature") { View = model == null ? null : this };
            RootDrawingComponent = new DrawingComponent(model == null ? name : System.IO.Path.GetFileNameWithoutExtension(model.GetTitle()));
        }

        public string Name { get; private set; }
        public DrawingComponent RootDrawingComponent { get; }
        public ModelDoc2 ReferencedDocument { get; }
        internal bool IsSheet => ReferencedDocument == null;
        internal double Scale => scale;

        public View GetNextView() => drawing.Views.SkipWhile(v => v != this).Skip(1).FirstOrDefault();

        public bool SetName2(string name)
        {
            if (drawing.Views.Any(v => v != this && v.Name == name))
                return false;
            drawing.Record("view " + Name + " renamed " + name);
            Name = name;
            sketch.Name = name;
            return true;
        }

        public Sketch GetSketch() => sketch;

        public object Position
        {
            get => new[] { position[0], position[1] };
            set
            {
                var p = (double[])value;
                position = new[] { p[0], p[1] };
                drawing.Record("view " + Name + " at " + Pos(position) + ", scale " + ModelDoc2.F(scale));
            }
        }

        public int UseSheetScale
        {
            get => scale == drawing.Sheet.Scale ? 1 : 0;
            set
            {
                if (value == 1 && scale != drawing.Sheet.Scale)
                {
                    scale = drawing.Sheet.Scale;
                    drawing.Record("view " + Name + " scale " + ModelDoc2.F(scale));
                }
            }
        }

        internal static string Pos(double[] p) => "(" + ModelDoc2.F(p[0]) + ", " + ModelDoc2.F(p[1]) + ")";

        /// <summary>Model points of what the view shows: the bodies' surfaces (for an assembly, its components').</summary>
        private IEnumerable<double[]> ModelPoints()
        {
            if (ReferencedDocument is PartDoc part)
                return part.Bodies.SelectMany(b => b.SurfacePoints());
            if (ReferencedDocument is AssemblyDoc asm)
                return asm.Components.Where(c => c.Model is PartDoc)
                    .SelectMany(c => ((PartDoc)c.Model).Bodies.SelectMany(b => b.SurfacePoints()).Select(p => c.Transform2.Apply(p)));
            return Enumerable.Empty<double[]>();
        }

        /// <summary>The view's box in view coordinates (model units): x min, y min, x max, y max.</summary>
        private double[] Box()
        {
            var rot = new MathTransform(rotation, new double[3], 1);
            var pts = ModelPoints().Select(rot.Rotate).ToList();
            if (pts.Count == 0)
                return new double[4];
            return new[] { pts.Min(p => p[0]), pts.Min(p => p[1]), pts.Max(p => p[0]), pts.Max(p => p[1]) };
        }

        /// <summary>Where the model origin lands on the sheet.</summary>
        private double[] Origin()
        {
            var b = Box();
            return new[] { position[0] - scale * (b[0] + b[2]) / 2, position[1] - scale * (b[1] + b[3]) / 2, 0 };
        }

        public MathTransform ModelToViewTransform => new MathTransform(rotation, Origin(), scale);

        internal MathTransform SheetToSketch()
        {
            var o = Origin();
            return new MathTransform(MathTransform.Identity.R, V.Mul(o, -1 / scale), 1 / scale);
        }

        public double[] GetXform()
        {
            var o = Origin();
            return new[] { o[0], o[1], scale }.Concat(rotation).ToArray();
        }

        public double[] GetOutline()
        {
            var b = Box();
            double w = scale * (b[2] - b[0]), h = scale * (b[3] - b[1]);
            return IsSheet ? new[] { 0, 0, drawing.Sheet.Width, drawing.Sheet.Height }
                           : new[] { position[0] - w / 2, position[1] - h / 2, position[0] + w / 2, position[1] + h / 2 };
        }

        public override string ToString() => Name;
    }

    public class BalloonOptions
    {
        public int Style { get; set; }
        public int Size { get; set; }
        public int UpperTextContent { get; set; }
        public bool ShowQuantity { get; set; }
    }

    public class StackedBalloonOptions : BalloonOptions
    {
        public int StackDirection { get; set; }
        public int BalloonsPerLine { get; set; }
        public string UpperText { get; set; }
        public int QuantityPlacement { get; set; }
        public string QuantityDenotationText { get; set; }
        public bool QuantityOverride { get; set; }
    }

    public interface INote
    {
        Annotation GetAnnotation();
        double Angle { get; set; }
        double[] GetExtent();
    }

    public class Note : INote
    {
        private readonly DrawingDoc drawing;
        private readonly Annotation annotation;
        private double angle;
        internal readonly string Kind;
        internal readonly object AttachedTo;
        internal readonly View InView;
        internal List<Note> Stack;
        internal int StackDirection;
        internal double[] At;
        internal double TextHeight = 0.0035;
        internal string Text = "";

        internal Note(DrawingDoc drawing, string kind, double[] at, object attachedTo, View view)
        {
            this.drawing = drawing;
            Kind = kind;
            At = at;
            AttachedTo = attachedTo;
            InView = view;
            annotation = new Annotation(this);
            Name = kind + (drawing.Notes.Count(n => n.Kind == kind) + 1);
            drawing.Notes.Add(this);
        }

        internal string Name { get; set; }
        internal DrawingDoc Drawing => drawing;

        public Annotation GetAnnotation() => annotation;
        public string GetText() => Text;

        public bool SetText(string text)
        {
            Text = text ?? "";
            drawing.Record(Name + " text '" + Text + "'");
            return true;
        }

        public bool IsStackedBalloon() => Stack != null;
        public BalloonStack GetBalloonStack() => Stack == null ? null : new BalloonStack(this);

        /// <summary>Turns a single balloon into a stack and adds an empty balloon to it.</summary>
        public bool MakeStackedBalloon(StackedBalloonOptions options)
        {
            if (Kind != "Balloon" || Stack != null)
                return false;
            Stack = new List<Note> { this };
            drawing.Record(Name + " made a stack");
            new BalloonStack(this).AddTo(0, "", 0, "");
            return true;
        }

        public double Angle
        {
            get => angle;
            set { angle = value; drawing.Record(Name + " angle " + ModelDoc2.F(value * 180 / Math.PI) + " deg"); }
        }

        /// <summary>
        /// The extent is estimated rather than measured from rendered text, unlike SolidWorks. The
        /// width is the number of characters (at least one) times 0.6 times TextHeight, turned by
        /// the angle, and the height is TextHeight. For example, 10 characters at 0.0035 give a
        /// width of 0.021.
        /// </summary>
        public double[] GetExtent()
        {
            double w = Math.Max(1, Text.Length) * TextHeight * 0.6;
            return new[] { At[0], At[1], 0, At[0] + w * Math.Cos(angle), At[1] + w * Math.Sin(angle) + TextHeight, 0 };
        }

        public override string ToString() => Name;
    }

    public class BalloonStack
    {
        private readonly Note owner;
        internal BalloonStack(Note owner) { this.owner = owner; }

        public int Direction
        {
            get => owner.StackDirection;
            set { owner.StackDirection = value; owner.Drawing.Record(owner.Name + " stack direction " + value); }
        }

        public object Stack => owner.Stack.Cast<object>().ToArray();

        public object AddTo(int balloonType, string upperText, int position, string lowerText)
        {
            var note = new Note(owner.Drawing, "Balloon", owner.At, owner.AttachedTo, owner.InView) { Name = owner.Name + "." + (owner.Stack.Count + 1) };
            note.Text = upperText ?? "";
            owner.Stack.Add(note);
            owner.Drawing.Record(owner.Name + " stacked balloon '" + note.Text + "'");
            return note;
        }
    }

    public class Annotation
    {
        private readonly Note note;
        internal Annotation(Note note) { this.note = note; }

        public object GetSpecificAnnotation() => note;
        public double[] GetPosition() => (double[])note.At.Clone();

        public bool SetPosition(double x, double y, double z)
        {
            note.At = new[] { x, y, z };
            note.Drawing.Record(note.Name + " moved to " + View.Pos(note.At));
            return true;
        }

        public bool SetPosition2(double x, double y, double z) => SetPosition(x, y, z);

        /// <summary>
        /// Only leaderType is recorded, and no leader changes. The other arguments are ignored,
        /// whereas SolidWorks applies all of them to the annotation's leader.
        /// </summary>
        public bool SetLeader3(int leaderType, int attachPos, bool smartArrowHeadStyle, bool bentLeader, bool underlined, bool allAround)
        {
            note.Drawing.Record(note.Name + " leader " + leaderType);
            return true;
        }
    }

    public class DrawingDoc : ModelDoc2
    {
        internal readonly Sheet Sheet;
        internal readonly List<View> Views = new List<View>();
        internal readonly List<Note> Notes = new List<Note>();
        private View active;
        private int tableCount;

        internal DrawingDoc(SldWorks app, string title) : base(app, title)
        {
            Sheet = new Sheet(this);
            Views.Add(active = new View(this, "Sheet1", null, "", new double[2], 1));
        }

        internal override swconst.swDocumentTypes_e DocType => swconst.swDocumentTypes_e.swDocDRAWING;
        internal Sketch ActiveViewSketch => active.GetSketch();

        public View GetFirstView() => Views[0];

        /// <summary>Sets up the sheet: a known paper number gives its size, any other takes width and height.</summary>
        public bool SetupSheet5(string name, int paperSize, int templateIn, double scale1, double scale2, bool firstAngle, string templateName, double width, double height, string propertyViewName, bool removeModifiedNotes)
        {
            if (name != Sheet.GetName())
                return false;
            if (Sheet.Papers.TryGetValue(paperSize, out var paper)) { width = paper[0]; height = paper[1]; }
            if (!Sheet.SetProperties2(paperSize, templateIn, scale1, scale2, firstAngle, width, height, Sheet.SameCustomProps))
                return false;
            Sheet.Format = templateName ?? "";
            Record("sheet format " + Sheet.Format + ", custom properties from view '" + propertyViewName + "'");
            return true;
        }

        /// <summary>
        /// useAnchorPoint, anchorType and tableTemplate are ignored, so the cells start empty.
        /// SolidWorks builds the table from the template at the chosen anchor.
        /// </summary>
        public TableAnnotation InsertTableAnnotation2(bool useAnchorPoint, double x, double y, int anchorType, string tableTemplate, int rows, int columns)
        {
            if (rows < 1 || columns < 1)
                return null;
            var table = new TableAnnotation(this, "Table" + (++tableCount), rows, columns);
            Record(table.Name + ": " + rows + " x " + columns + " at " + View.Pos(new[] { x, y }));
            return table;
        }
        public Sheet GetCurrentSheet() => Sheet;

        public bool ActivateView(string viewName)
        {
            var view = viewName == "" ? Views[0] : Views.FirstOrDefault(v => v.Name == viewName);
            if (view == null)
                return false;
            active = view;
            return true;
        }

        /// <summary>A view of the document saved (or open) at that path, centred at (x, y), at the sheet's scale.</summary>
        public View CreateDrawViewFromModelView3(string modelName, string viewName, double x, double y, double z)
        {
            // The model must already be among the documents saved in this session, and only
            // *Front, *Top and *Right are accepted. SolidWorks also opens the model from its file
            // and accepts its other named views, such as *Isometric.
            App.Saved.TryGetValue(SldWorks.SafeFullPath(modelName ?? ""), out var model);
            if (model == null || !(viewName == "*Front" || viewName == "*Top" || viewName == "*Right"))
                return null;
            var view = new View(this, "Drawing View" + Views.Count, model, viewName, new[] { x, y }, Sheet.Scale);
            Views.Add(view);
            Record("view " + view.Name + " of " + model.GetTitle() + " " + viewName + " at " + View.Pos(new[] { x, y }) + ", scale " + F(view.Scale) + ", outline " + string.Join(", ", view.GetOutline().Select(F)));
            return view;
        }

        /// <summary>A note at (x, y) on the sheet, tied to the view selected before, if one is.</summary>
        public Note CreateText2(string text, double x, double y, double z, double height, double angle)
        {
            var view = Selected<View>().FirstOrDefault();
            var note = new Note(this, "Note", new[] { x, y, z }, null, view) { Text = text, TextHeight = height };
            Record(note.Name + " '" + text + "' at " + View.Pos(note.At) + (view != null ? " in view " + view.Name : "") + ", height " + F(height));
            return note;
        }

        internal Note AddNote(string text, double[] sheetPoint, SketchPoint attachedTo)
        {
            var view = attachedTo.Sketch.View;
            var note = new Note(this, "Note", sheetPoint, attachedTo, view) { Text = text };
            Record(note.Name + " '" + text + "' at " + View.Pos(sheetPoint) + (view != null ? " in view " + view.Name : ""));
            return note;
        }

        /// <summary>A balloon on the selected sketch point or segment, just above and right of it.</summary>
        internal Note AddBalloon(int style, StackedBalloonOptions stacked)
        {
            var sel = Selection.FirstOrDefault(s => s.Item is SketchPoint || s.Item is SketchSegment);
            if (sel == null)
                return null;
            double[] at = sel.Item is SketchPoint p ? SheetPointOf(p, sel.View)
                        : ((SketchSegment)sel.Item).Sketch.ModelToSketchTransform.Inverse().Apply(Mid((SketchSegment)sel.Item));
            var note = new Note(this, "Balloon", new[] { at[0] + 0.01, at[1] + 0.01, 0 }, sel.Item, sel.View ?? (sel.Item as SketchSegment)?.Sketch.View);
            if (stacked != null)
                note.Stack = new List<Note> { note };
            var owner = sel.Item is SketchPoint sp && sp.Sketch.View == null ? " of " + sp.Sketch.Doc.GetTitle() : "";
            Record(note.Name + (stacked != null ? " stacked balloon" : " balloon") + " on " + sel.Item + owner + (note.InView != null ? " in view " + note.InView.Name : "") + ", attached at " + View.Pos(at));
            return note;
        }

        private static double[] Mid(SketchSegment s) => s is SketchLine l ? V.Mul(V.Add(l.Start.At, l.End.At), 0.5) : ((SketchArc)s).Center.At;

        /// <summary>The sheet position of a model sketch point seen in a view.</summary>
        internal static double[] SheetPointOf(SketchPoint p, View view)
        {
            var model = p.SheetPoint();
            if (view == null || view.IsSheet || p.Sketch.View != null)
                return model;
            if (view.ReferencedDocument is AssemblyDoc asm)
            {
                var comp = asm.Components.FirstOrDefault(c => c.Model == p.Sketch.Doc);
                if (comp != null)
                    model = comp.Transform2.Apply(model);
            }
            return view.ModelToViewTransform.Apply(model);
        }

        /// <summary>
        /// Selects by the names the drawing code builds: "PointN@sketch@root@view[/component]" for
        /// EXTSKETCHPOINT, "sketch@root@view[/component]" for SKETCH and the view's name for
        /// DRAWINGVIEW.
        /// </summary>
        internal bool SelectByName(string name, string type, bool append, int mark)
        {
            if (type == "DRAWINGVIEW")
            {
                var named = Views.FirstOrDefault(v => v.Name == name && !v.IsSheet);
                if (named != null)
                    Select(named, append, mark, named);
                return named != null;
            }
            var parts = (name ?? "").Split('@');
            int skip = type == "EXTSKETCHPOINT" ? 1 : type == "SKETCH" ? 0 : -1;
            if (skip < 0 || parts.Length < 3 + skip)
                return false;
            var rest = string.Join("@", parts.Skip(2 + skip));
            var viewName = rest.Split('/')[0];
            var compId = rest.Contains("/") ? rest.Substring(rest.IndexOf('/') + 1) : null;
            var view = Views.FirstOrDefault(v => v.Name == viewName && !v.IsSheet);
            if (view == null || view.RootDrawingComponent.Name != parts[1 + skip])
                return false;
            var model = view.ReferencedDocument;
            if (compId != null)
                model = (model as AssemblyDoc)?.Components.FirstOrDefault(c => c.GetSelectByIDString() == compId)?.Model;
            var sketch = model?.Features.OfType<Sketch>().FirstOrDefault(f => f.Name == parts[skip]);
            if (sketch == null)
                return false;
            object item = sketch;
            if (skip == 1)
            {
                item = sketch.Points.FirstOrDefault(p => "Point" + p.Id == parts[0]);
                if (item == null)
                    return false;
            }
            Select(item, append, mark, view);
            return true;
        }
    }
}

namespace SolidWorks.Interop.sldworks
{
    public class TableAnnotation
    {
        private readonly DrawingDoc drawing;
        private readonly string[,] cells;
        private string title;
        internal TableAnnotation(DrawingDoc drawing, string name, int rows, int columns)
        {
            this.drawing = drawing;
            Name = name;
            cells = new string[rows, columns];
        }

        internal string Name { get; }

        public string Title
        {
            get => title;
            set { title = value; drawing.Record(Name + " title '" + value + "'"); }
        }

        public void set_Text(int row, int column, string text)
        {
            cells[row, column] = text;
            drawing.Record(Name + " cell [" + row + "," + column + "] '" + text + "'");
        }

        /// <summary>
        /// Column widths here, and row heights below, are only recorded and never stored, so the
        /// table's size does not change. SolidWorks resizes the column or row.
        /// </summary>
        public bool SetColumnWidth(int column, double width, int options)
        {
            if (column < 0 || column >= cells.GetLength(1))
                return false;
            drawing.Record(Name + " column " + column + " width " + ModelDoc2.F(width));
            return true;
        }

        public bool SetRowHeight(int row, double height, int options)
        {
            if (row < 0 || row >= cells.GetLength(0))
                return false;
            drawing.Record(Name + " row " + row + " height " + ModelDoc2.F(height));
            return true;
        }
    }
}
