/*
 * Prepares a drawing from the open SolidWorks model: it saves the active document under a new
 * name, creates a blank drawing from the user's default drawing template, and renames a part's
 * solid bodies from tube data. Each step logs through Serilog and catches its own exceptions,
 * returning null or false on failure, so callers must check each result before taking the next
 * step.
 */
using CADSharpTools;
using Serilog;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Linq;
using System.IO;
namespace DalleTra
{
    partial class CreateDrawing
    {
        static ModelDoc2 SaveActiveModel(SldWorks swApp, string filePath, string modelName, int docType)
        {
            try
            {
                if (string.IsNullOrEmpty(modelName))
                {
                    Log.Logger.Warning("ERROR: Assembly name not specified.");
                    return null;
                }

                Log.Logger.Information("Saving active model...");

                // The folder comes from filePath and the extension from docType: assembly gives
                // ".sldasm" and every other type gives ".sldprt", so for modelName "Frame" next to
                // "C:\jobs\in.json" a part saves as "C:\jobs\Frame.sldprt".
                string modelPath = string.Empty;

                if (docType == (int)swDocumentTypes_e.swDocASSEMBLY)
                {
                    modelPath = Path.Combine(Path.GetDirectoryName(filePath), modelName + ".sldasm");
                }
                else
                {
                    modelPath = Path.Combine(Path.GetDirectoryName(filePath), modelName + ".sldprt");
                }

                int error = -1;

                // The error code filled in by the save is not read afterwards; only the boolean
                // result decides success.
                if (!CTModel.SaveModel((ModelDoc2)swApp.ActiveDoc, modelPath, null, false, ref error))
                {
                    Log.Logger.Warning("ERROR: Failed to save active model.");
                    return null;
                }

                Log.Logger.Information("Active model saved as: " + modelPath);

                // The return value is whatever document is active after the save, read again from
                // swApp, not the object passed to the save.
                return swApp.ActiveDoc;
            }
            catch (Exception e)
            {
                Log.Logger.Error("Unhandled exception. " + e.Message);
                Log.Logger.Debug(e.Message + " " + e.StackTrace);
                return null;
            }
        }

        static ModelDoc2 CreateNewDrawingDocument(SldWorks swApp)
        {
            try
            {
                Log.Logger.Information("Creating drawing...");

                // The template path comes from the user's SolidWorks preferences; an unset value
                // and a path to a missing file are both rejected before any document is created.
                var defaultDocTemplate = swApp.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplateDrawing);

                if (string.IsNullOrEmpty(defaultDocTemplate))
                {
                    Log.Logger.Warning("ERROR: The default drawing template is not available.");
                    return null;
                }

                if (!File.Exists(defaultDocTemplate))
                {
                    Log.Logger.Warning("ERROR: Drawing template '" + defaultDocTemplate + "' does not exist.");
                    return null;
                }

                var drawingDoc = CTSolidWorks.CreateModel(swApp, (int)swDocumentTypes_e.swDocDRAWING, defaultDocTemplate);

                if (drawingDoc == null)
                {
                    Log.Logger.Warning("ERROR: Failed to create new drawing.");
                    return null;
                }

                return drawingDoc;
            }
            catch (Exception e)
            {
                Log.Logger.Error("Unhandled exception. " + e.Message);
                Log.Logger.Debug(e.Message + " " + e.StackTrace);
                return null;
            }
        }

        static bool RenameTubeBodies(SldWorks swApp, ModelDoc2 activeModel, dynamic tubeData)
        {
            try
            {
                Log.Logger.Information("Renaming tube bodies...");

                // A non-part document fails this cast, and the exception is caught below, so the
                // method returns false.
                PartDoc swPart = (PartDoc)activeModel;

                // Get the list of solid bodies from the part
                var bodies = ((object[])swPart.GetBodies2((int)swBodyType_e.swSolidBody, true)).Cast<Body2>().ToList();

                // Check if the number of bodies matches the number of tube properties
                if (bodies.Count != tubeData.Tubes.Count)
                {
                    Log.Logger.Warning("ERROR: Number of tube bodies and tube data does not match.");
                    return false;
                }

                // Sort the bodies by their names in alphabetical order
                bodies = bodies.OrderBy(body => body.Name).ToList();

                // Rename the bodies based on the tube properties
                for (int i = 0; i < bodies.Count; i++)
                {
                    Body2 currentBody = bodies[i];

                    // An empty tube name is replaced with its one-based position ("1", "2", …),
                    // and this value is written back into tubeData, so callers see it too.
                    if (string.IsNullOrEmpty(tubeData.Tubes[i].TubeName))
                    {
                        tubeData.Tubes[i].TubeName = (i + 1).ToString();
                    }

                    currentBody.Name = tubeData.Tubes[i].TubeName;
                }

                // The rebuild runs once, only after every body has been renamed.
                activeModel.EditRebuild3();

                return true;
            }
            catch (Exception e)
            {
                Log.Logger.Error("Unhandled exception. " + e.Message);
                Log.Logger.Debug(e.Message + " " + e.StackTrace);
                return false;
            }
        }

    }
}
