// Plain stand-in for the SolidWorks host (not SolidWorks itself): documents, their features,
// selections, record and saving.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SolidWorks.Interop.swconst;

namespace SolidWorks.Interop.sldworks
{
    /// <summary>Names numbered from 1 for each prefix: Part1, Part2, Sketch1 ...</summary>
    internal class Numbering
    {
        private readonly Dictionary<string, int> counters = new Dictionary<string, int>();

        internal string Next(string prefix)
        {
            counters.TryGetValue(prefix, out int n);
            counters[prefix] = ++n;
            return prefix + n;
        }
    }

    internal class Selected
    {
        internal object Item;
        internal int Mark;
        internal View View;
    }

    public class ModelView
    {
        public bool EnableGraphicsUpdate { get; set; } = true;
    }

    public class ModelDoc2
    {
        internal readonly SldWorks App;
        internal readonly List<Feature> Features = new List<Feature>();
        internal readonly List<Selected> Selection = new List<Selected>();
        internal readonly List<string> Log = new List<string>();
        private readonly Numbering names = new Numbering();
        private string title;
        private string path = "";

        internal ModelDoc2(SldWorks app, string title)
        {
            App = app;
            this.title = title;
            Extension = new ModelDocExtension(this);
            SketchManager = new SketchManager(this);
            FeatureManager = new FeatureManager(this);
            SelectionManager = new SelectionMgr();
        }

        internal virtual swDocumentTypes_e DocType => swDocumentTypes_e.swDocNONE;

        /// <summary>The document type number, as SolidWorks gives it.</summary>
        public new int GetType() => (int)DocType;
        public string GetTitle() => title;
        public string GetPathName() => path;
        public ModelDocExtension Extension { get; }
        public SketchManager SketchManager { get; }
        public FeatureManager FeatureManager { get; }
        public SelectionMgr SelectionManager { get; }
        public ModelView ActiveView { get; } = new ModelView();
        public ModelView IActiveView => ActiveView;

        internal void Record(string line)
        {
            Log.Add(line);
            Console.Error.WriteLine(title + ": " + line);
        }

        internal static string F(double value) => value.ToString("0.######", CultureInfo.InvariantCulture);

        internal string NextName(string prefix) => names.Next(prefix);

        internal T AddFeature<T>(T feature) where T : Feature
        {
            Features.Add(feature);
            return feature;
        }

        internal void Select(object item, bool append, int mark = 0, View view = null)
        {
            if (!append)
                Selection.Clear();
            Selection.Add(new Selected { Item = item, Mark = mark, View = view });
        }

        internal IEnumerable<T> Selected<T>() => Selection.Select(s => s.Item).OfType<T>();

        public void ClearSelection2(bool all) => Selection.Clear();

        public Feature FirstFeature() => Features.FirstOrDefault();

        /// <summary>
        /// This only records a line and returns true, whereas SolidWorks actually rebuilds the
        /// model and can return false. ForceRebuild3 below behaves the same way.
        /// </summary>
        public bool EditRebuild3() { Record("rebuilt"); return true; }

        public bool ForceRebuild3(bool topOnly) { Record("rebuilt"); return true; }

        public void ShowNamedView2(string name, int viewId) => Record("view orientation " + (name == "" ? ((swStandardViews_e)viewId).ToString() : name));

        /// <summary>
        /// The body is empty in this stub, whereas SolidWorks zooms the active view to fit the
        /// model.
        /// </summary>
        public void ViewZoomtofit2() { }

        /// <summary>Shells the body of the selected faces, removing them.</summary>
        public void InsertFeatureShell(double thickness, bool outward)
        {
            // The outward argument is ignored and only the body's inner size changes, whereas
            // SolidWorks builds shell geometry, outward when asked.
            var faces = Selected<Face2>().ToList();
            if (faces.Count == 0 || thickness <= 0 || thickness >= faces[0].Body.Outer)
                return;
            var body = faces[0].Body;
            body.Inner = body.Outer - thickness;
            var shell = AddFeature(new Feature(this, NextName("Shell"), "Shell") { Body = body });
            Record(shell.Name + ": thickness " + F(thickness) + ", faces removed " + faces.Count + " (" + string.Join(", ", faces.Select(f => f.Name)) + ")");
        }

        public bool SaveAs(string fileName) => SaveTo(fileName);

        public bool Save3(int options, ref int errors, ref int warnings)
        {
            warnings = 0;
            if (path == "") { errors = (int)swFileSaveError_e.swFileNameEmpty; return false; }
            errors = 0;
            return SaveTo(path);
        }

        internal bool SaveTo(string fileName)
        {
            try
            {
                var full = Path.GetFullPath(fileName);
                // The written file is this stub's text record, not a SolidWorks document.
                File.WriteAllLines(full, Log.Concat(new[] { "saved as " + full }));
                path = full;
                title = Path.GetFileName(full);
                Record("saved as " + full);
                App.Saved[full] = this;
                return true;
            }
            catch (Exception e)
            {
                Record("save failed: " + e.Message);
                return false;
            }
        }

        /// <summary>A sketch point in the active sketch (the active view's sketch in a drawing).</summary>
        public SketchPoint CreatePoint2(double x, double y, double z) => SketchManager.CreatePoint(x, y, z);

        /// <summary>A note at the selected sketch point.</summary>
        public object InsertNote(string text)
        {
            // This works only in a drawing that has a selected sketch point and gives null
            // otherwise, while SolidWorks also places notes in parts and assemblies.
            var at = Selected<SketchPoint>().FirstOrDefault();
            return at == null ? null : (this as DrawingDoc)?.AddNote(text, at.SheetPoint(), at);
        }

        public void UnblankSketch()
        {
            foreach (var s in Selection.Where(s => s.Item is Sketch))
                Record("shown sketch " + ((Sketch)s.Item).Name + (s.View != null ? " in view " + s.View.Name : ""));
        }

        /// <summary>Adds a relation between the selected sketch items.</summary>
        public void SketchAddConstraints(string relation)
        {
            if (Selection.Count == 0)
                return;
            Record("relation " + relation + " on " + string.Join(", ", Selection.Select(s => s.Item.ToString())));
        }
    }

    public class PartDoc : ModelDoc2
    {
        internal PartDoc(SldWorks app, string title) : base(app, title) { }
        internal override swDocumentTypes_e DocType => swDocumentTypes_e.swDocPART;
        internal readonly List<Body2> Bodies = new List<Body2>();

        /// <summary>
        /// Both arguments are ignored: every body is returned, whatever type or visibility is asked
        /// for.
        /// </summary>
        public object GetBodies2(int bodyType, bool visibleOnly) => Bodies.Cast<object>().ToArray();
    }

    public class AssemblyDoc : ModelDoc2
    {
        internal AssemblyDoc(SldWorks app, string title) : base(app, title) { }
        internal override swDocumentTypes_e DocType => swDocumentTypes_e.swDocASSEMBLY;
        internal readonly List<Component2> Components = new List<Component2>();

        /// <summary>Inserts the part saved at that path in this run, at (x, y, z).</summary>
        public Component2 AddComponent5(string compName, int configOption, string newConfigName, bool useConfigForPartReferences, string existingConfig, double x, double y, double z)
        {
            // Only parts saved earlier in this run are found, and the configuration arguments are
            // ignored, whereas SolidWorks loads the file from disk.
            if (!App.Saved.TryGetValue(SldWorks.SafeFullPath(compName), out var part))
                return null;
            var name = Path.GetFileNameWithoutExtension(compName);
            var comp = new Component2(this, part, name + "-" + (Components.Count(c => c.Model == part) + 1));
            comp.Transform2 = new MathTransform(MathTransform.Identity.R, new[] { x, y, z }, 1);
            Components.Add(comp);
            Record("component " + comp.Name + " from " + compName + " at " + V.S(new[] { x, y, z }) + (Components.Count == 1 ? ", fixed" : ""));
            comp.Fixed = Components.Count == 1;
            return comp;
        }

        public void UnfixComponent()
        {
            foreach (var c in Selected<Component2>())
            {
                c.Fixed = false;
                Record("component " + c.Name + " floating");
            }
        }

        public object GetComponents(bool topLevelOnly) => Components.Cast<object>().ToArray();
    }

    public class Component2
    {
        private readonly AssemblyDoc owner;
        private MathTransform transform;
        internal readonly ModelDoc2 Model;
        internal bool Fixed;
        internal Component2(AssemblyDoc owner, ModelDoc2 model, string name) { this.owner = owner; Model = model; Name = name; }

        public string Name { get; }

        public MathTransform Transform2
        {
            get => transform;
            set
            {
                bool first = transform == null;
                transform = value;
                if (!first)
                    owner.Record("component " + Name + " transform: origin at " + V.S(value.T) + ", scale " + ModelDoc2.F(value.S));
            }
        }

        /// <summary>
        /// This always returns true, while SolidWorks returns false when the selection fails.
        /// </summary>
        public bool Select2(bool append, int mark) { owner.Select(this, append, mark); return true; }
        public string GetPathName() => Model.GetPathName();
        public object GetModelDoc2() => Model;
        public string GetSelectByIDString() => Name + "@" + Path.GetFileNameWithoutExtension(owner.GetTitle());
        public override string ToString() => Name;
    }

    public class SelectionMgr
    {
        public SelectData CreateSelectData() => new SelectData();
    }

    public class SelectData
    {
        public View View { get; set; }
    }

    public class MassProperty
    {
        internal MassProperty(double[] centerOfMass) { CenterOfMass = centerOfMass; }
        public double[] CenterOfMass { get; }
    }

    public class ModelDocExtension
    {
        private readonly ModelDoc2 doc;
        internal ModelDocExtension(ModelDoc2 doc) { this.doc = doc; }

        public bool SetUserPreferenceInteger(int preference, int option, int value)
        {
            // 263 is the document's unit system, which takes only the unit systems there are.
            if (preference == 263 && !Enum.IsDefined(typeof(swUnitSystem_e), value))
                return false;
            doc.Record("user preference " + preference + " = " + value + (preference == 263 ? " (" + (swUnitSystem_e)value + ")" : ""));
            return true;
        }

        public Feature GetLastFeatureAdded() => doc.Features.LastOrDefault();

        public bool SaveAs3(string name, int version, int options, object exportData, object advancedSaveAsOptions, ref int errors, ref int warnings)
        {
            // The version, options and export data are ignored. The only names refused before
            // writing are an empty one and one whose file name contains @.
            warnings = 0;
            if (string.IsNullOrEmpty(name)) { errors = (int)swFileSaveError_e.swFileNameEmpty; return false; }
            if (Path.GetFileName(name).Contains("@")) { errors = (int)swFileSaveError_e.swFileNameContainsAtSign; return false; }
            errors = doc.SaveTo(name) ? 0 : (int)swFileSaveError_e.swGenericSaveError;
            return errors == 0;
        }

        /// <summary>Mass properties of the solid bodies (equal density): volume-weighted centre.</summary>
        public MassProperty CreateMassProperty()
        {
            // All bodies are given equal density here, while SolidWorks uses each body's material.
            var bodies = doc is PartDoc p ? p.Bodies : new List<Body2>();
            double volume = bodies.Sum(b => b.Volume());
            var center = new double[3];
            foreach (var b in bodies)
                center = V.Add(center, V.Mul(b.Centroid(), b.Volume() / volume));
            doc.Record("mass properties: volume " + ModelDoc2.F(volume) + ", centre of mass " + V.S(center));
            return new MassProperty(center);
        }

        /// <summary>
        /// This selects only in a drawing, ignoring the coordinates, callout and option, and
        /// returns false for parts and assemblies, unlike SolidWorks.
        /// </summary>
        public bool SelectByID2(string name, string type, double x, double y, double z, bool append, int mark, object callout, int selectOption)
            => doc is DrawingDoc d && d.SelectByName(name, type, append, mark);

        public BalloonOptions CreateBalloonOptions() => new BalloonOptions();
        public StackedBalloonOptions CreateStackedBalloonOptions() => new StackedBalloonOptions();

        public Note InsertBOMBalloon2(BalloonOptions options) => (doc as DrawingDoc)?.AddBalloon(options.Style, null);
        public Note InsertStackedBalloon2(StackedBalloonOptions options) => (doc as DrawingDoc)?.AddBalloon(options.Style, options);
    }
}
