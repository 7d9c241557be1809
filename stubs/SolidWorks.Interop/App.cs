// Plain stand-in for the SolidWorks host (not SolidWorks itself). It keeps its documents in
// memory, and every change to a document is one line of that document's record, printed on
// standard error behind the document's title and written into the file when it is saved.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SolidWorks.Interop.swconst;

namespace SolidWorks.Interop.sldworks
{
    public class SldWorks
    {
        private readonly List<ModelDoc2> open = new List<ModelDoc2>();
        private readonly HashSet<string> addins = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Documents saved in this run, by full path.</summary>
        internal readonly Dictionary<string, ModelDoc2> Saved = new Dictionary<string, ModelDoc2>(StringComparer.OrdinalIgnoreCase);
        private readonly Numbering titles = new Numbering();
        internal static readonly string[] KnownAddins = { "ScanTo3D" };

        public bool Visible { get; set; }

        public ModelDoc2 ActiveDoc { get; private set; }

        public object[] GetDocuments() => open.Count == 0 ? null : open.Cast<object>().ToArray();

        public MathUtility GetMathUtility() => new MathUtility();

        public string GetUserPreferenceStringValue(int preference)
        {
            string name;
            switch ((swUserPreferenceStringValue_e)preference)
            {
                case swUserPreferenceStringValue_e.swDefaultTemplatePart: name = "Part.prtdot"; break;
                case swUserPreferenceStringValue_e.swDefaultTemplateAssembly: name = "Assembly.asmdot"; break;
                case swUserPreferenceStringValue_e.swDefaultTemplateDrawing: name = "Drawing.drwdot"; break;
                default: return "";
            }
            return Path.Combine(Path.GetDirectoryName(typeof(SldWorks).Assembly.Location), "templates", name);
        }

        /// <summary>A new part, assembly or drawing, by the template's extension.</summary>
        public ModelDoc2 NewDocument(string templateName, int paperSize, double width, double height)
        {
            if (!File.Exists(templateName))
                return null;
            ModelDoc2 doc;
            switch (Path.GetExtension(templateName).ToLowerInvariant())
            {
                case ".prtdot": doc = new PartDoc(this, titles.Next("Part")); break;
                case ".asmdot": doc = new AssemblyDoc(this, titles.Next("Assem")); break;
                case ".drwdot": doc = new DrawingDoc(this, titles.Next("Draw")); break;
                default: return null;
            }
            doc.Record("new document from " + Path.GetFileName(templateName));
            Activate(doc);
            return doc;
        }

        internal void Activate(ModelDoc2 doc)
        {
            if (!open.Contains(doc))
                open.Add(doc);
            ActiveDoc = doc;
        }

        /// <summary>Closes the document with that title or path; the last one still open becomes active.</summary>
        public void CloseDoc(string name)
        {
            var doc = open.FirstOrDefault(d => string.Equals(d.GetTitle(), name, StringComparison.OrdinalIgnoreCase)
                                            || (d.GetPathName() != "" && string.Equals(d.GetPathName(), SafeFullPath(name), StringComparison.OrdinalIgnoreCase)));
            if (doc == null)
                return;
            open.Remove(doc);
            doc.Record("closed");
            ActiveDoc = open.LastOrDefault();
        }

        internal static string SafeFullPath(string path)
        {
            try { return Path.GetFullPath(path); } catch (Exception) { return path; }
        }

        /// <summary>Opens a document saved in this run; any other path fails.</summary>
        public ModelDoc2 OpenDoc6(string fileName, int type, int options, string configuration, ref int errors, ref int warnings)
        {
            warnings = 0;
            if (!Saved.TryGetValue(SafeFullPath(fileName), out var doc) || (int)doc.DocType != type)
            {
                errors = 2; // file not found
                return null;
            }
            errors = 0;
            Activate(doc);
            doc.Record("opened " + fileName);
            return doc;
        }

        /// <summary>Loads an add-in by name; 0 on success, 2 when it was already loaded, -1 when unknown.</summary>
        public int LoadAddIn(string name)
        {
            if (!KnownAddins.Contains(name, StringComparer.OrdinalIgnoreCase))
                return -1;
            if (!addins.Add(name))
                return 2;
            Console.Error.WriteLine("SOLIDWORKS: add-in " + name + " loaded");
            return 0;
        }

        public int UnloadAddIn(string name)
        {
            if (!addins.Remove(name))
                return -1;
            Console.Error.WriteLine("SOLIDWORKS: add-in " + name + " unloaded");
            return 0;
        }

        /// <summary>
        /// Imports a file. A .txt point cloud (three numbers a line) becomes a new part while
        /// ScanTo3D is active; errors is non-zero otherwise or when the file holds no point.
        /// </summary>
        public ModelDoc2 LoadFile4(string fileName, string argString, object importData, ref int errors)
        {
            errors = 1; // generic load error
            if (!string.Equals(Path.GetExtension(fileName), ".txt", StringComparison.OrdinalIgnoreCase) || !addins.Contains("ScanTo3D") || !File.Exists(fileName))
                return null;
            var points = new List<double[]>();
            foreach (var line in File.ReadAllLines(fileName))
            {
                var parts = line.Split(new[] { ' ', '\t', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                var values = new double[3];
                if (parts.Length == 3 && parts.Select((p, i) => double.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out values[i])).All(ok => ok))
                    points.Add(values);
            }
            if (points.Count == 0)
                return null;
            var doc = new PartDoc(this, Path.GetFileNameWithoutExtension(fileName));
            doc.Record("ScanTo3D point cloud from " + Path.GetFileName(fileName) + ": " + points.Count + " points");
            Activate(doc);
            errors = 0;
            return doc;
        }
    }
}
