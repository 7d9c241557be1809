/*
 * Generates a drawing for a tube model by running a fixed chain of steps: save the active model,
 * rename bodies for parts, open a new drawing, set sheet and scale, add views, process sketch
 * points, build true views, add tables, then zoom and rebuild. A checked step that returns false
 * ends the run quietly. Exceptions are logged, and the drawing's graphics updating is restored at
 * the end.
 */
using System;
using DalleTra.BusinessLogic;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace DalleTra
{
    internal partial class CreateDrawing
    {
        internal static void CreateTubeDrawing(SldWorks swApp, dynamic tubeData, string filePath, int docType, bool outputAssembly)
        {
            // Declared outside try so finally can reach it; it stays null if the run stops before
            // a drawing exists.
            ModelView activeView = null;

            try
            {
                ModelDoc2 model = SaveActiveModel(swApp, filePath, tubeData.AssemblyName, docType);
                if (model == null)
                {
                    return;
                }

                // Only parts get their bodies renamed; assemblies go straight to drawing creation.
                if (model.GetType() == (int)swDocumentTypes_e.swDocPART)
                {
                    if (!(RenameTubeBodies(swApp, model, tubeData)))
                    {
                        return;
                    }
                }

                ModelDoc2 dwg = CreateNewDrawingDocument(swApp);
                if (dwg == null)
                {
                    return;
                }

                // Captured as soon as the drawing exists, so any later early return still restores
                // graphics in finally.
                activeView = dwg.ActiveView;

                if (!(ChangeDrawingSheetAndScale(swApp, dwg, tubeData)))
                {
                    return;
                }

                if (!(CreateDrawingViews(swApp, model, dwg, tubeData)))
                {
                    return;
                }

                if (!(ProcessSketchPoints(swApp, model, dwg, tubeData, outputAssembly)))
                {
                    return;
                }

                // True-view creation reports no status, so the run continues to tables whatever it
                // does.
                TrueViewBuilder trueViewBuilder = new TrueViewBuilder(swApp, dwg, model, tubeData);
                trueViewBuilder.CreateTrueViews();

                if (!(CreateTables(swApp, model, dwg, tubeData)))
                {
                    return;
                }

                // Reached only when every checked step succeeded.
                dwg.ViewZoomtofit2();
                dwg.EditRebuild3();
            }
            catch (Exception err)
            {
                // The exception is logged, not rethrown, so the caller sees no failure.
                Serilog.Log.Logger.Error($"Unhandled exception. {err.Message}");
                Serilog.Log.Logger.Debug($"{err.Message} {err.StackTrace}");
            }
            finally
            {
                if (activeView != null)
                {
                    activeView.EnableGraphicsUpdate = true; // Re-enable graphics updating
                }
            }
        }
    }
}
