/*
 * Lays out true views on the current sheet of a tube drawing, one group per tube in the XML data.
 * Each view comes from a part named TrueView_<tube>-<view>.sldprt stored beside the tube model.
 * CreateTrueViews walks each tube's true views and inserts each part's front view. It places the
 * first view to the right of all existing views or of the sheet edge, whichever is farther, then
 * stacks later views upward in columns capped by the tube's maximum column height. A new
 * TrueViewAnnotator annotates each placed view, and GetRightmostMainViewsPoint supplies each
 * tube's starting x.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using DalleTra.Models;
using DalleTra.Helpers;

namespace DalleTra.BusinessLogic
{
    public class TrueViewBuilder
    {
        /// <summary>
        /// TubeDrawing must be a drawing document because it is cast to DrawingDoc here and in both
        /// methods; the sketch manager, the selection manager and the sheet transform helper are
        /// taken from it once.
        /// </summary>
        public TrueViewBuilder(SldWorks swApp, ModelDoc2 tubeDrawing, ModelDoc2 tubeModel, TubeAssembly xmlTopLevelData, bool outputAssembly = false)
        {
            SwApp = swApp;
            TubeDrawing = tubeDrawing;
            TubeModel = tubeModel;
            XmlTopLevelData = xmlTopLevelData;
            SwMath = swApp.GetMathUtility();
            OutputAssembly = outputAssembly;
            SwSketchMgr = TubeDrawing.SketchManager;
            selectionMgr = TubeDrawing.SelectionManager;
            dt = new DrawingTransforms(SwMath, (DrawingDoc)TubeDrawing);
        }

        public SldWorks SwApp { get; }
        public ModelDoc2 TubeDrawing { get; }
        public ModelDoc2 TubeModel { get; }
        public TubeAssembly XmlTopLevelData { get; }
        public MathUtility SwMath { get; }
        public SketchManager SwSketchMgr { get; }
        /// <summary>
        /// Holds the annotator of the most recently annotated view; it is replaced for each true
        /// view.
        /// </summary>
        public TrueViewAnnotator Tva { get; private set; }
        public bool OutputAssembly { get; }

        private List<ViewLabellingData> viewsLabellingData;
        private DrawingTransforms dt;
        private SelectionMgr selectionMgr;

        public bool CreateTrueViews()
        {
            try
            {
                Serilog.Log.Logger.Information("Creating true views...");
                var drawingDoc = (DrawingDoc)TubeDrawing;

                Sheet sheet = (Sheet)drawingDoc.GetCurrentSheet();
                double[] sheetProperties = (double[])sheet.GetProperties2();
                // Index 5 of the sheet properties is the sheet width in meters, rounded to 8
                // decimals before it is compared with view outlines.
                double sheetWidth = Math.Round(sheetProperties[5], 8);
                double? maxColumnRightmostViewPoint = GetRightmostMainViewsPoint();
                // Both paddings are converted with the first tube's unit system for every tube,
                // then multiplied by the sheet scale.
                double horizontalPadding = Utils.ConvertToMeters(XmlTopLevelData.HorizontalViewPadding, XmlTopLevelData.Tubes.First().UnitSystem) * dt.GetSheetScale();
                double verticalPadding = Utils.ConvertToMeters(XmlTopLevelData.VerticalViewPadding, XmlTopLevelData.Tubes.First().UnitSystem) * dt.GetSheetScale();

                double x = 0;
                double y = 0;

                int tubeIndex = 1;
                foreach(TubeData tube in XmlTopLevelData.Tubes)
                {
                    if(tube.TrueViewsData?.TrueViews == null)
                    {
                        Serilog.Log.Logger.Information("No TrueViews to draw this time, skipping...");
                        continue;
                    }
                    // Converted with this tube's own unit system; the next y is compared against
                    // it to decide when to start a new column.
                    double maxColumnHeight = Utils.ConvertToMeters(tube.TrueViewsData.MaximumColumnHeight, tube.UnitSystem);
                    
                    int trueViewIndex = 0;
                    bool firstViewPlaced = false;
                    double[] groupOutline = new double[2];

                    foreach (TrueView trueView in tube.TrueViewsData.TrueViews)
                    {
                        // The index grows before the file check, so a missing part still uses up
                        // its number and IDs keep matching list positions. For example, the second
                        // view of the first tube is always "1-2".
                        trueViewIndex++;

                        string fullID = string.Format("{0}-{1}", tubeIndex, trueViewIndex);

                        // Construct the path to the TrueView file
                        string modelPath = Path.GetDirectoryName(TubeModel.GetPathName()) + $"\\TrueView_{fullID}.sldprt";

                        // Check if the file exists
                        if (!File.Exists(modelPath))
                        {
                            Serilog.Log.Logger.Information($"Trueview {fullID} model does not exist at {modelPath}. Skipping TrueView {fullID} creation");
                            continue;
                        }

                        Serilog.Log.Logger.Information($"Creating true view {fullID}...");

                        // The view is inserted at the current x, y. The first view of a tube is
                        // moved once its size is known.
                        View view = drawingDoc.CreateDrawViewFromModelView3(modelPath, Constants.FrontViewName, x, y, 0);
                        

                        if (view == null)
                        {
                            Serilog.Log.Logger.Warning("Failed to insert true view.");
                            continue;
                        }

                        // The outline is read after switching to the sheet scale, so width and
                        // height match the view's final size.
                        view.UseSheetScale = 1;

                        groupOutline = view.GetOutline();
                        double viewWidth = groupOutline[2] - groupOutline[0];
                        double viewHeight = groupOutline[3] - groupOutline[1];

                        // Place the first true view of each tube to the right of the rightmost view
                        if (!firstViewPlaced)
                        {
                            firstViewPlaced = true;
                            // Example: a rightmost view edge at 0.30 m on a 0.42 m wide sheet
                            // raises the start to 0.42. With 0.01 padding and a 0.10 m wide view,
                            // the center x is 0.48, which puts the view's left edge 0.01 past the
                            // sheet edge.
                            if (maxColumnRightmostViewPoint < sheetWidth)
                                maxColumnRightmostViewPoint = sheetWidth;
                            x = (double)maxColumnRightmostViewPoint + horizontalPadding + viewWidth / 2;

                            // Set the viewports y coordinate to the bottom half of the view.
                            y = viewHeight / 2;
                            view.Position = new double[] { x, y };
                        }

                        int errs = 0, warnings = 0;
                        // The part is opened silently only to check that it contains a
                        // 3DProfileFeature; the open's error and warning codes are not inspected.
                        var model = SwApp.OpenDoc6(modelPath, (int)swDocumentTypes_e.swDocPART, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref errs, ref warnings);
                        Feature feat = model.FirstFeature();

                        while (feat != null)
                        {
                            if (feat.GetTypeName2() == "3DProfileFeature")
                            {
                                //SW creates a 3DProfileFeature inside the part holding the axis sketch definition. Select it to get the 3DSketch that
                                //corresponds to the tube axis.
                                break;
                            }
                            feat = feat.GetNextFeature();
                        }

                        // When no such feature exists, the inserted view stays on the sheet
                        // without annotations, and x, y are left unchanged for the next view.
                        if (feat == null)
                        {
                            Serilog.Log.Logger.Warning("Failed to find sketch feature.");
                            continue;
                        }

                        // The view is made active before annotating; in SolidWorks, new sketch
                        // entities go into the active view.
                        drawingDoc.ActivateView(view.Name);
                        Tva = new TrueViewAnnotator(SwApp, TubeDrawing, TubeModel, tube, false);

                        if (!Tva.CreateAnnotations(view, trueView))
                            Serilog.Log.Logger.Error("Failed to create TrueView annotations!");

                        // Set next y value above the graphical true view, or start a new column
                        groupOutline = view.GetOutline();
                        // Despite its name, this value is the y for the next view: current y plus
                        // this view's height plus padding. Example: y 0.05, height 0.10 and
                        // padding 0.01 give 0.16. Below a 0.50 column height, the next view stacks
                        // there; otherwise y resets and x moves right by this view's width plus
                        // padding.
                        double bottomOfTrueView = y + groupOutline[3] - groupOutline[1] + verticalPadding;
                        if (bottomOfTrueView < maxColumnHeight)
                            y = bottomOfTrueView;
                        else
                        {
                            //Go back to the middle of view height
                            y = viewHeight / 2;

                            //Increment x.
                            x += groupOutline[2] - groupOutline[0] + horizontalPadding;
                        }
                    }

                    // The next tube's first view starts right of every view placed so far.
                    maxColumnRightmostViewPoint = GetRightmostMainViewsPoint();
                    tubeIndex++;
                }

                // True is returned even when every view was skipped; only an exception yields
                // false.
                return true;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error("Unhandled exception. " + ex.Message);
                Serilog.Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Returns the largest right edge among all views after the sheet's first view, which
        /// includes any true views already placed; it returns 0 when there are none.
        /// </summary>
        public double GetRightmostMainViewsPoint()
        {
            // Retrieve rightmost main view and its outline, which will be used to set the position of the first true view
            View currentView = ((DrawingDoc)TubeDrawing).GetFirstView();  // <--- Empty sheet view
                                                                          // *Note: not a reliable way of knowing the position of the rightmost main view
            currentView = currentView.GetNextView();                      // <--- First main model view

            double rightmostX = 0;

            while (currentView != null)
            {
                // The outline holds xmin, ymin, xmax, ymax in sheet coordinates, so index 2 is the
                // right edge.
                double[] viewOutline = currentView.GetOutline();

                if (viewOutline[2] > rightmostX)
                {
                    rightmostX = viewOutline[2];
                }
                currentView = currentView.GetNextView();
            }

            return rightmostX;
        }
    }
}
