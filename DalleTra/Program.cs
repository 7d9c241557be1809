/*
 * Builds tube models in SOLIDWORKS from a data file given as the first argument or chosen in a
 * browse dialog, and optionally a drawing. The loaded data is either a single tube, built into one
 * part, or an assembly of tubes, built either as bodies in one part or as separate saved parts
 * placed into a new assembly. For an assembly, every tube that carries true views then gets one
 * extra saved part per view, written beside the input file. Errors are shown in message boxes or
 * logged. The log is always finished in a finally block that copies the SOLIDWORKS log next to the
 * input file.
 */
using System;
using Serilog;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace DalleTra
{
    class Program
    {
        /// <summary>
        /// Main assigns this logger to the global Log.Logger, so every Log.Logger call in the class
        /// writes through it.
        /// </summary>
        private static readonly ILogger _logger = Logging.GetLogger("DalleTra", "");
        /// <summary>
        /// Set only when the second argument asks for an assembly. It picks the assembly branch
        /// below and is also passed on to the drawing step.
        /// </summary>
        static bool outputAssembly = false;

        /// <summary>
        /// SOLIDWORKS interop and the browse dialog and message boxes used below need a
        /// single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Log.Logger = _logger;
            StartProgram(args);
            // Waits for Enter after the run, so the console and its log stay visible until the
            // user closes them.
            Console.ReadLine();
        }

        private static void StartProgram(string[] args)
        {
            var filePath = string.Empty;
            try
            {
                Log.Logger.Information("dalletra.com - VTube-LASER SOLIDWORKS Builder");
                Log.Logger.Information("Version 1.3.11");

                // A first argument naming a file that does not exist is discarded, which falls
                // through to the browse dialog. The flag is read only when there are exactly two
                // arguments and the second matches exactly.
                if (args != null && args.Length != 0)
                {
                    filePath = args[0];
                    if (!File.Exists(filePath))
                        filePath = string.Empty;
                    if (args.Length == 2)
                    {
                        if (args[1] == "/CreateSWAssembly")
                        {
                            outputAssembly = true;
                        }
                    }
                }

                if (string.IsNullOrEmpty(filePath))
                {
                    Log.Logger.Information("No arguments were specified. Browsing to files...");
                    filePath = Utils.BrowseFile();
                }
                if (string.IsNullOrEmpty(filePath))
                {
                    Log.Logger.Information("No file was chosen. Please restart the program");
                    return;
                }

                var tubeModeler = new TubeModeler();
                // The result is dynamic because the loader can return either a TubeData or a
                // TubeAssembly, and the checks below branch on its runtime type.
                dynamic tubeData = Utils.LoadData(filePath);
                // A file that could not be read is reported before either branch below.
                if (tubeData == null)
                {
                    MessageBox.Show("My.Resources.IDS_ERR_LOAD_FILE", "My.Resources.IDS_PROJECT_TITLE", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                if (tubeData is TubeData)
                {
                    Log.Logger.Information("XML is a single tube...");
                    // Init is awaited synchronously through Result, so startup blocks here until
                    // the connection to SOLIDWORKS succeeds or fails.
                    if (!tubeModeler.Init().Result)
                    {
                        MessageBox.Show("My.Resources.IDS_ERR_CONNECT_TO_SW", "My.Resources.IDS_PROJECT_TITLE", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    Log.Logger.Information("SOLIDWORKS launched.");
                    Log.Logger.Information("Creating tube. Please wait...");
                    if (!tubeModeler.CreateTube(tubeData))
                    {
                        MessageBox.Show("My.Resources.IDS_ERR_TUBE_CREATE", "My.Resources.IDS_PROJECT_TITLE", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Log.Logger.Information("Unable to create tube. Please retry again or contact customer support - support@vendor.example");
                        return;
                    }
                }
                else if (tubeData is TubeAssembly)
                {
                    Log.Logger.Information("XML is of type assembly...");
                    if (!tubeModeler.Init().Result)
                    {
                        MessageBox.Show("My.Resources.IDS_ERR_CONNECT_TO_SW", "My.Resources.IDS_PROJECT_TITLE", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    var tubeAssembly = tubeData as TubeAssembly;
                    if (tubeAssembly.Tubes != null)
                    {
                        if (outputAssembly == false)
                        {
                            Log.Logger.Information("Creating a multi-bodied part...");
                            // Without the assembly flag, all tubes go into one new part document,
                            // and each CreateTube call adds its body to whatever document is
                            // active.
                            if(tubeModeler.CreateNewDocument(swUserPreferenceStringValue_e.swDefaultTemplatePart) == false)
                            {
                                Log.Logger.Warning("Failed to create new document");
                                return;
                            }
                            foreach (var tube in tubeAssembly.Tubes)
                            {
                                // The tube number in log messages is its zero-based position in
                                // the list plus one, so the third tube logs as "#3".
                                Log.Logger.Information("Creating tube #" + (tubeAssembly.Tubes.IndexOf(tube) + 1) + "...");
                                // A failure on any tube stops the whole run at once. Tubes after
                                // it are not built, and the true view and drawing steps are
                                // skipped.
                                if(!tubeModeler.CreateTube(tube, tubeModeler.SwApp.ActiveDoc as ModelDoc2))
                                {
                                    return;
                                }
                                Log.Logger.Information("Created tube #" + (tubeAssembly.Tubes.IndexOf(tube) + 1) + "...");
                                Log.Logger.Information("Rebuilding...");
                                (tubeModeler.SwApp.ActiveDoc as ModelDoc2).ForceRebuild3(false);
                            }
                        }
                        else
                        {
                            // Each tube's center of mass is kept here and later used as the
                            // insertion point of its part in the assembly.
                            var points = new List<Point>();
                            var partFiles = new List<string>();
                            foreach (var tube in tubeAssembly.Tubes)
                            {
                                Log.Logger.Information("Creating part document for tube #" + (tubeAssembly.Tubes.IndexOf(tube) + 1) + "...");
                                // In assembly mode every tube gets its own new part document,
                                // which becomes the active document for CreateTube.
                                if(tubeModeler.CreateNewDocument(swUserPreferenceStringValue_e.swDefaultTemplatePart) == false)
                                {
                                    Log.Logger.Warning("Failed to create new document");
                                    return;
                                }
                                if(!tubeModeler.CreateTube(tube, tubeModeler.SwApp.ActiveDoc as ModelDoc2))
                                {
                                    return;
                                }
                                Log.Logger.Information("Created tube #" + (tubeAssembly.Tubes.IndexOf(tube) + 1) + "...");
                                Log.Logger.Information("Rebuilding...");
                                var modelDoc = tubeModeler.SwApp.ActiveDoc as ModelDoc2;
                                modelDoc.ForceRebuild3(false);

                                Log.Logger.Information("Saving tube #" + (tubeAssembly.Tubes.IndexOf(tube) + 1) + "...");
                                // By default the part goes to the temp folder as the tube's
                                // number, e.g. "2.sldprt" for the second tube.
                                var outFile = Path.Combine(Path.GetTempPath(), (tubeAssembly.Tubes.IndexOf(tube) + 1) + ".sldprt");
                                if (tubeData.CreateDrawing)
                                {
                                    // When a drawing is wanted, the part is saved beside the input
                                    // file under the tube's name. A name is kept only if it is
                                    // non-empty and resolves inside that folder. For example, with
                                    // input C:\jobs\a.xml, "Elbow" gives C:\jobs\Elbow.sldprt,
                                    // while "..\Elbow" resolves to C:\Elbow.sldprt and is replaced
                                    // by the tube's number.
                                    if(string.IsNullOrEmpty(tube.TubeName) ||
                                        !IsInsideFolder(Path.GetDirectoryName(filePath), tube.TubeName + ".sldprt")) 
                                        tube.TubeName = (tubeAssembly.Tubes.IndexOf(tube) + 1).ToString();
                                    outFile = Path.Combine(Path.GetDirectoryName(filePath), tube.TubeName + ".sldprt");
                                }
                                
                                if (modelDoc.SaveAs(outFile))
                                {
                                    Log.Logger.Information("Saved tube #" + (tubeAssembly.Tubes.IndexOf(tube) + 1) + " to " + outFile);
                                    var massProperties = modelDoc.Extension.CreateMassProperty();
                                    points.Add(new Point(massProperties.CenterOfMass));
                                    // A point and a file are added only on a successful save, so
                                    // points and partFiles stay in step and the index of one
                                    // matches the other.
                                    partFiles.Add(outFile);
                                }
                                else
                                {
                                    // A tube whose part fails to save is left out of the assembly,
                                    // but the loop goes on with the next tube.
                                    Log.Logger.Warning("Failed to save tube #" + (tubeAssembly.Tubes.IndexOf(tube) + 1) + "Skipping...");
                                }
                            }
                            
                            Log.Logger.Information("Creating assembly...");

                            //We need to place the components where they came from
                            tubeModeler.CreateNewDocument(swUserPreferenceStringValue_e.swDefaultTemplateAssembly);
                            var modelDocument = tubeModeler.SwApp.ActiveDoc as ModelDoc2;
                            var assembly = modelDocument as AssemblyDoc;
                            foreach (var file in partFiles)
                            {
                                Log.Logger.Information("Inserting tube component #" + (partFiles.IndexOf(file) + 1));
                                // The insertion point comes from the same index in points, which
                                // holds the matching center of mass.
                                var p = points[partFiles.IndexOf(file)];
                                var insertedComponent = assembly.AddComponent5(file, 0, "", false, "",
                                    p.X, p.Y, p.Z);
                                // The first component is unfixed so that it can be positioned like
                                // the others. SOLIDWORKS fixes the first component of a new
                                // assembly by default.
                                if (partFiles.IndexOf(file) == 0)
                                {
                                    Log.Logger.Information("floating tube component #" + (partFiles.IndexOf(file) + 1));
                                    insertedComponent.Select2(false, -1);
                                    assembly.UnfixComponent();
                                }
                                insertedComponent.Select2(false, -1);
                                var mathTransform = tubeModeler.SwApp.GetMathUtility().CreateTransform(Array.Empty<double>()) as MathTransform;
                                Log.Logger.Information("position tube component #" + (partFiles.IndexOf(file) + 1));
                                insertedComponent.Transform2 = mathTransform;
                                // The part's own document is closed once it is in the assembly.
                                tubeModeler.SwApp.CloseDoc(file);
                            }
                            Log.Logger.Information("Rebuilding...");
                            modelDocument.ViewZoomtofit2();
                            var rebuiltOperation = modelDocument.ForceRebuild3(false);
                            Log.Logger.Information("rebuilt operation = " + rebuiltOperation.ToString());
                        }

                        // Counts only tubes that have true views, so view IDs number those tubes.
                        // If tube 1 has no views and tube 2 has two, the IDs are "1-1" and "1-2".
                        var tubeNumber = 1;
                        Log.Logger.Information("Create parts for true views...");
                        // This runs for assemblies in both modes, after the part or the assembly
                        // has been built.
                        foreach (var tube in tubeAssembly.Tubes)
                        {
                            if (tube.TrueViewsData != null && tube.TrueViewsData.TrueViews != null && tube.TrueViewsData.TrueViews.Length != 0)
                            {
                                var viewNumber = 1;
                                for (int i = 0; i < tube.TrueViewsData.TrueViews.Length; i++)
                                {
                                    var viewId = string.Format("{0}-{1}", tubeNumber, viewNumber);
                                    Log.Logger.Information("Creating true view part " + viewId + "...");
                                    var trueView = tube.TrueViewsData.TrueViews[i];
                                    var trueViewData = new TubeData(tube, trueView);
                                    var trueViewFile = Path.Combine(Path.GetDirectoryName(filePath), "TrueView_" + viewId + ".sldprt");
                                    // The result of CreateNewDocument is not checked here. The
                                    // tube is built into whatever document is active afterwards.
                                    tubeModeler.CreateNewDocument(swUserPreferenceStringValue_e.swDefaultTemplatePart);
                                    var trueViewDoc = (ModelDoc2)tubeModeler.SwApp.ActiveDoc;
                                    var created = tubeModeler.CreateTube(trueViewData, trueViewDoc);
                                    trueViewDoc.ForceRebuild3(false);
                                    var warnings = 0;
                                    var errors = 0;
                                    // The save is silent, so failures come back only as the error
                                    // and warning codes, which are turned into enum names for the
                                    // log.
                                    if (!trueViewDoc.Extension.SaveAs3(trueViewFile, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, (int)swSaveAsOptions_e.swSaveAsOptions_Silent, null, null, ref errors, ref warnings))
                                    {
                                        var errorName = Enum.GetName(typeof(swFileSaveError_e), errors);
                                        var warningName = Enum.GetName(typeof(swFileSaveWarning_e), warnings);
                                        Log.Logger.Error("Failed to save true view " + viewId + ".\n\tError: " + errorName + "\n\tWarning:" + warningName);
                                    }
                                    else
                                    {
                                        // The view gets its ID only when its part was saved, so
                                        // views that failed to save keep their previous ID.
                                        trueView.ID = viewId;
                                    }
                                    tubeModeler.SwApp.CloseDoc(trueViewFile);
                                    if (!created)
                                    {
                                        // A view whose tube could not be built has its saved file
                                        // removed, even when the save itself succeeded.
                                        File.Delete(trueViewFile);
                                    }
                                    viewNumber++;
                                }
                                tubeNumber++;
                            }
                        }
                    }
                }

                // This applies to both data types. The runtime type of whichever document is
                // active at this point is passed along with the assembly flag.
                if (tubeData.CreateDrawing)
                {
                    CreateDrawing.CreateTubeDrawing(tubeModeler.SwApp, tubeData, filePath, ((ModelDoc2)tubeModeler.SwApp.ActiveDoc).GetType(), outputAssembly);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed. The log is closed here, so the "Success"
                // that the finally block logs is not written after a failure.
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                Log.CloseAndFlush();
            }
            finally
            {
                // The finally block runs on every path, including the early returns above, so this
                // line is logged after failures too.
                Log.Logger.Information("Success");
                // The log is copied only when a file path was known. Browsing that ended with no
                // file leaves filePath empty.
                if (!string.IsNullOrEmpty(filePath))
                    Logging.CopySwTransLogToDir(Path.GetDirectoryName(filePath));
                Log.CloseAndFlush();
            }
        }

        /// <summary>
        /// Returns whether fileName, resolved against folder, stays inside that folder. An empty
        /// folder means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string folder, string fileName)
        {
            var baseDir = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            // The trailing separator keeps a sibling folder from matching: C:\jobsOld\x does not
            // start with C:\jobs\.
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
            // The prefix test ignores case, so paths that differ only in letter case still count
            // as inside the folder.
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }
    }
}
