/*
 * Locates a tube's 3D path sketch in a part, matches the tube entities' positions to points on
 * that sketch, and lays out drawing views on the current sheet. FindTubePathSketchFromPartModel
 * walks the feature tree and uses GetTubeNameFromSketchFeature to pick the sketch whose owning
 * feature's first body has the wanted name. GetSketchData packs the points that GetSketchPointList
 * matches through FindSketchPointFromModel, together with their balloon labels and datum flags.
 * CreateDrawingViews builds a front view plus optional top and side views and hands them to
 * RepositionDrawingViews, which places them from the front view's outline. Every method logs and
 * returns null, false or -1 on an exception instead of throwing.
 */
using CADSharpTools;
using Serilog;
using SolidWorks.Interop.sldworks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DalleTra.Helpers;

namespace DalleTra
{
    internal partial class CreateDrawing
    {
        #region Find Faces
        /// <summary>
        /// Walks the part's features in tree order, from FirstFeature through GetNextFeature, and
        /// returns the first feature of type "3DProfileFeature" that qualifies. With outputAssembly
        /// set, the first such feature is taken without any name check. Otherwise the name from
        /// GetTubeNameFromSketchFeature must equal tubeName, ignoring case. When the loop ends
        /// without a match, it logs a warning and returns null.
        /// </summary>
        private static Feature FindTubePathSketchFromPartModel(SldWorks swApp, ModelDoc2 partModel,
            string tubeName, bool outputAssembly)
        {
            try
            {
                Feature feature = partModel.FirstFeature();
                while (feature != null)
                {
                    // If outputting an assembly, the tube names are not important
                    if (feature.GetTypeName() == "3DProfileFeature")
                    {
                        if (outputAssembly)
                            return feature;
                        // Getting tube name from sketch feature
                        string tempTubeName = GetTubeNameFromSketchFeature(swApp, partModel, feature);
                        // Using temporary tube name
                        if (string.Equals(tubeName, tempTubeName, StringComparison.OrdinalIgnoreCase))
                        {
                            return feature;
                        }
                    }
                    feature = feature.GetNextFeature();
                }
                Log.Logger.Warning($"ERROR: Failed to get tube path sketch from '{Path.GetFileName(partModel.GetPathName())}'.");
                return null;
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return null;
            }
        }
        /// <summary>
        /// Derives a tube name from a sketch by taking the feature that GetOwnerFeature returns,
        /// reading its faces and returning the name of the body the first face belongs to. A null
        /// face array or a null body name returns null with a warning. An empty face array makes
        /// the index throw, and the catch turns that into null.
        /// </summary>
        private static string? GetTubeNameFromSketchFeature(SldWorks swApp, ModelDoc2 partModel,
            Feature feature)
        {
            string? tubeName = null;
            try
            {
                // Getting feature faces
                Feature profFeat = (Feature)feature.GetOwnerFeature();
                object[] faceArr = profFeat.GetFaces();
                if (faceArr == null)
                {
                    Log.Logger.Warning($"ERROR: Failed to find faces of feature '{profFeat.Name}'.");
                    return null;
                }
                Face2 face = (Face2)faceArr[0];
                // Getting tube name from 1st face
                tubeName = face.GetBody().Name;
                if (tubeName == null)
                {
                    Log.Logger.Warning($"ERROR: Failed to get tube name from '{Path.GetFileName(partModel.GetPathName())}'.");
                    return null;
                }
                return tubeName;
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return null;
            }
        }
        #endregion
        #region Find Points
        /// <summary>
        /// Combines the component, sketch feature and tube name with the points, labels and datum
        /// flags matched by GetSketchPointList into one SketchData. A null point list, meaning no
        /// entity matched or an exception occurred, makes the whole result null. The three lists
        /// stay index-aligned, so SketchPoints[i] belongs to BalloonLabels[i] and Datums[i].
        /// </summary>
        private static SketchData? GetSketchData(SldWorks swApp, Component2 comp, ModelDoc2 partModel, 
            Feature feature, TubeEntity[] dataEntities, string tubeName, UnitsSystem_e unitSystem, 
            bool outputAssembly)
        {
            try
            {
                // These placeholders are replaced by the out arguments of the next call.
                List<string> balloonLabelsTemp = new List<string>();
                List<bool> datumsTemp = new List<bool>();
                // Getting sketch points
                List<SketchPoint>? sketchPoints = GetSketchPointList(swApp, partModel, feature,
                    dataEntities, unitSystem, out balloonLabelsTemp, out datumsTemp);
                if (sketchPoints == null)
                    return null;
                // Creating sketch object
                SketchData sketchData = new SketchData
                {
                    SketchComponent = comp,
                    SketchFeature = feature,
                    SketchPoints = sketchPoints,
                    BalloonLabels = balloonLabelsTemp,
                    Datums = datumsTemp,
                    TubeName = tubeName
                };
                if (sketchData == null)
                {
                    Log.Logger.Warning($"ERROR: Failed to get sketch data from '{Path.GetFileName(partModel.GetPathName())}'.");
                    return null;
                }
                return sketchData;
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return null;
            }
        }
        /// <summary>
        /// Matches each tube entity to a sketch point by position and builds three parallel lists
        /// in entity order. An entity is skipped when no point matches, or when its balloon label
        /// is already present ignoring case, so the first entity with a label wins. For example,
        /// labels A, a and B that all match give two points, for A and B. Null is returned when
        /// nothing matches.
        /// </summary>
        private static List<SketchPoint>? GetSketchPointList(SldWorks swApp, ModelDoc2 partModel, Feature feature,
            TubeEntity[] dataEntities,  UnitsSystem_e unitSystem, out List<string> balloonLabels, out List<bool> datums)
        {
            // The out lists are assigned before the try so they are set on every return path. On
            // the exception path they may hold a partial result.
            balloonLabels = new List<string>();
            datums = new List<bool>();
            List<SketchPoint> sketchPoints = new List<SketchPoint>();
            try
            {
                // The point array is read once here, and the same array is searched for every
                // entity.
                Sketch sketch = (Sketch)feature.GetSpecificFeature2();
                object[] pointArr = sketch.GetSketchPoints2();
                for (int i = 0; i < dataEntities.Length; i++)
                {
                    TubeEntity entity = dataEntities[i];
                    string balloonLabel = entity.BalloonLabel;
                    bool isDatum = entity.IsDatum;
                    Point currPoint = new Point(entity.Position.X, entity.Position.Y, entity.Position.Z);
                    // Entity positions are in the tube's unit system, while sketch point
                    // coordinates from the SolidWorks API are in meters, so the position is
                    // converted before comparing.
                    currPoint = Utils.ConvertToMeters(currPoint, unitSystem);
                    SketchPoint? sketchPoint = FindSketchPointFromModel(swApp, partModel, currPoint, pointArr);
                    // Checking for existing balloon label
                    if (sketchPoint != null && !balloonLabels.Any(label => string.Equals(label, balloonLabel, StringComparison.OrdinalIgnoreCase)))
                    {
                        sketchPoints.Add(sketchPoint);
                        balloonLabels.Add(balloonLabel);
                        datums.Add(isDatum);
                    }
                }
                if (sketchPoints.Count == 0)
                {
                    Log.Logger.Warning($"ERROR: Failed to get sketch points from '{Path.GetFileName(partModel.GetPathName())}'.");
                    return null;
                }
                return sketchPoints;
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return null;
            }
        }
        /// <summary>
        /// Returns the first sketch or modeled point for which CTMath.CompareArrays, called with
        /// the arguments 0.1 and 4, reports a match with dataPoint, or null when none matches. The
        /// order of pointArr decides which point wins if several match. An element that is not a
        /// SketchPoint makes the foreach cast throw, and the catch then returns null.
        /// </summary>
        private static SketchPoint? FindSketchPointFromModel(SldWorks swApp, ModelDoc2 partModel,
            Point dataPoint, object[] pointArr)
        {
            try
            {
                double[] dataPointArr = new double[3] { dataPoint.X, dataPoint.Y, dataPoint.Z };
                foreach (SketchPoint point in pointArr)
                {
                    // Make sure to exclude virtual points
                    if (point.Type == (int)swSketchPointType_e.swSketchPointType_Sketch ||
                        point.Type == (int)swSketchPointType_e.swSketchPointType_Modeled)
                    {
                        double[] currPointArr = new double[3] { point.X, point.Y, point.Z };
                        if (CTMath.CompareArrays(dataPointArr, currPointArr, 0.1, 4))
                        {
                            return point;
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return null;
            }
        }
        #endregion
        #region Create Drawing Views
        /// <summary>
        /// Creates the front view at the sheet centre, then the top and side projected views named
        /// in tubeData.ProjectedViews. It then restores the sheet properties and passes the views
        /// to RepositionDrawingViews. Returns false if a view is not created, if repositioning
        /// fails, or on an exception.
        /// </summary>
        private static bool CreateDrawingViews(SldWorks swApp, ModelDoc2 activeModel, 
            ModelDoc2 drawModel, dynamic tubeData)
        {
            try
            {
                DrawingDoc swDraw = (DrawingDoc)drawModel;
                Sheet currSheet = (Sheet)swDraw.GetCurrentSheet();
                // Indexes 5 and 6 of this array are used as sheet width and height. The whole
                // array is kept so the properties can be written back after the views exist.
                double[] currSheetProps = (double[])currSheet.GetProperties2();
                // Getting sheet dimensions
                double sheetWidth = Math.Round(currSheetProps[5], 8);
                double sheetLength = Math.Round(currSheetProps[6], 8);
                // Creating front view
                Log.Logger.Information("Creating front view...");
                // Centring is only a starting point; RepositionDrawingViews moves this view later.
                View frontView = swDraw.CreateDrawViewFromModelView3(activeModel.GetPathName(), Constants.FrontViewName,
                sheetWidth / 2, sheetLength / 2, 0);
                if (frontView == null)
                {
                    Log.Logger.Warning("ERROR: Failed to create front view.");
                    return false;
                }
                frontView.SetName2(Constants.FrontDrawingViewName);
                // Creating projected views
                List<View> horiViews = new List<View>();
                List<View> vertViews = new List<View>();
                horiViews.Add(frontView);
                vertViews.Add(frontView);
                // Creating top and right view
                if (!string.IsNullOrEmpty((string)tubeData.ProjectedViews))
                {
                    string[] projViews = tubeData.ProjectedViews.Split(Constants.ValueSeparator);
                    if (projViews == null)
                    {
                        Log.Logger.Warning("ERROR: Projected view name(s) not specified.");
                        return false;
                    }
                    Log.Logger.Information("Creating projected views...");
                    // Names are compared with the enum member names ignoring case, so "top" and
                    // "TOP" both select the top view. A name listed twice still creates one view,
                    // because Any only asks whether it occurs.
                    if (projViews.Any(viewName => string.Equals(viewName, 
                        ViewType_e.Top.ToString(), StringComparison.OrdinalIgnoreCase)))
                    {
                        ViewType_e viewType = ViewType_e.Top;
                        View topView = CreateProjectedView(swApp, activeModel, drawModel,
                              frontView, Constants.TopViewName, viewType, sheetWidth, sheetLength);
                        if (topView == null)
                        {
                            Log.Logger.Warning($"ERROR: Failed to create projected view '{viewType.ToString()}' view.");
                            return false;
                        }
                        topView.SetName2(Constants.TopDrawingViewName);
                        vertViews.Add(topView);
                    }
                    if (projViews.Any(viewName => string.Equals(viewName, 
                        ViewType_e.Side.ToString(), StringComparison.OrdinalIgnoreCase)))
                    {
                        ViewType_e viewType = ViewType_e.Side;
                        View rightView = CreateProjectedView(swApp, activeModel, drawModel,
                                frontView, Constants.SideViewName, viewType, sheetWidth, sheetLength);
                        if (rightView == null)
                        {
                            Log.Logger.Warning($"ERROR: Failed to create projected view '{viewType.ToString()}' view.");
                            return false;
                        }
                        rightView.SetName2(Constants.SideDrawingViewName);
                        horiViews.Add(rightView);
                    }
                }
                // Resetting sheet dimensions
                int sheetBooleans = Convert.ToInt32(currSheetProps[0]);
                int propFlags = Convert.ToInt32(currSheetProps[1]);
                bool type = Convert.ToBoolean(currSheetProps[4]);
                bool customScale = Convert.ToBoolean(currSheetProps[7]);
                currSheet.SetProperties2(sheetBooleans, propFlags, currSheetProps[2], currSheetProps[3],
                    type, currSheetProps[5], currSheetProps[6], customScale);
                // Gap between vertical views and horizontal views
                UnitsSystem_e unitSystem = ((TubeAssembly)tubeData).Tubes.First().UnitSystem;
                double horiViewGap = Utils.ConvertToMeters(((TubeAssembly)tubeData).HorizontalViewPadding, unitSystem);
                double vertViewGap = Utils.ConvertToMeters(((TubeAssembly)tubeData).VerticalViewPadding, unitSystem);
                // Repositioning view
                if (!RepositionDrawingViews(swApp, activeModel, drawModel, horiViews, vertViews,
                    horiViewGap, vertViewGap))
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return false;
            }
        }
        #endregion
        #region Position Drawing Views
        /// <summary>
        /// Places the front view a margin away from the sheet origin, then puts the side view to
        /// its right and the top view above it. Each projected view sits one gap away and is
        /// centred on the front view's row or column. The gaps arrive in meters and are multiplied
        /// by the sheet scale from DrawingTransforms.
        /// </summary>
        private static bool RepositionDrawingViews(SldWorks swApp, ModelDoc2 activeModel, ModelDoc2 drawModel,
            List<View> horiViews, List<View> vertViews, double horizontalViewGap, double verticalViewGap)
        {
            // The same array is refilled for each view placed below.
            double[] viewPosition = new double[2];
            try
            {
                DrawingTransforms transformations = new DrawingTransforms(null, (DrawingDoc)drawModel);
                double scaleFact = transformations.GetSheetScale();
                // For example, a gap of 0.02 with a scale factor of 0.5 becomes 0.01.
                double horiViewGap = horizontalViewGap * scaleFact;
                double vertViewGap = verticalViewGap * scaleFact;
                // If either scaled gap is zero or negative, both gaps fall back to DefaultViewGap,
                // not only the bad one.
                if (horiViewGap <= 0 || vertViewGap <= 0)
                {
                    Log.Logger.Warning("ERROR: Scale too large or provided ViewGap is 0 or null");
                    horiViewGap = Constants.DefaultViewGap; //to make some view values default
                    vertViewGap = Constants.DefaultViewGap; //to make some view values default
                }

                // Outlines are read as xmin, ymin, xmax, ymax, so length is index 2 minus index 0
                // and height is index 3 minus index 1.
                double[] outline = horiViews[0].GetOutline();
                double outlineLength = outline[2] - outline[0];
                double outlineHeight = outline[3] - outline[1];

                // The front view's centre sits half its length plus DefaultViewGap from x = 0,
                // which puts its left edge DefaultViewGap from x = 0.
                viewPosition[0] = outlineLength / 2 + Constants.DefaultViewGap;
                // When a top view exists, the front view's bottom margin is fixed at 0.09 and does
                // not use the vertical gap.
                if (vertViews.Count > 1)
                {
                    viewPosition[1] = outlineHeight / 2 + Constants.DefaultViewGap;
                }
                else
                {
                    // Without a top view, the vertical gap sets the front view's bottom margin
                    // instead.
                    viewPosition[1] = outlineHeight / 2 + vertViewGap;
                }
                horiViews[0].Position = viewPosition;
                // The projected views line up with the front view's centre.
                double frontX = viewPosition[0];
                double frontY = viewPosition[1];

                // Index 1 exists only when CreateDrawingViews added a side view.
                if (horiViews.Count > 1)
                {
                    outline = horiViews[1].GetOutline();
                    double curoutlineLength = outline[2] - outline[0];
                    double curoutlineHeight = outline[3] - outline[1];
                    // The right view's left edge sits one gap right of the front view's right
                    // edge. E.g. with a front view 0.3 long centred at 0.24, a right view 0.1 long
                    // and a gap of 0.02, x = 0.24 + 0.15 + 0.02 + 0.05 = 0.46.
                    viewPosition[0] = frontX + (outlineLength / 2) + horiViewGap + (curoutlineLength / 2);
                    viewPosition[1] = frontY;
                    horiViews[1].Position = viewPosition;
                }

                if (vertViews.Count > 1)
                {
                    outline = vertViews[1].GetOutline();
                    double curoutlineLength = outline[2] - outline[0];
                    double curoutlineHeight = outline[3] - outline[1];
                    viewPosition[0] = frontX;
                    // The top view's bottom edge sits one gap above the front view's top edge. E.g.
                    // with a front view 0.2 high centred at 0.19, a top view 0.1 high and a gap of
                    // 0.03, y = 0.19 + 0.1 + 0.03 + 0.05 = 0.37.
                    viewPosition[1] = frontY + (outlineHeight / 2) + vertViewGap + (curoutlineHeight / 2);
                    vertViews[1].Position = viewPosition;
                }

                // Zooms the drawing window to fit after the views have been moved.
                drawModel.ViewZoomtofit2();
                return true;
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return false;
            }

        }

        /// <summary>
        /// Splits the sheet height left over, after the summed view heights, DefaultViewGap and a
        /// further 0.02, evenly among the views. For example, a sheet height of 0.3 and views 0.1
        /// and 0.05 high give (0.3 - (0.15 + DefaultViewGap + 0.02)) / 2. Returns -1 on an
        /// exception. A negative value also comes out when the views and margins exceed the sheet
        /// height.
        /// </summary>
        [Obsolete]
        private static double GetVerticalViewGap(SldWorks swApp, ModelDoc2 drawModel, List<View> vertViews, double sheetHeight)
        {
            double outlineHeight = 0;
            try
            {
                foreach (View vView in vertViews)
                {
                    double[] outline = vView.GetOutline();
                    // Each height is rounded to 8 decimals before summing, and so is the result.
                    double viewHeight = Math.Round(outline[3] - outline[1], 8);
                    outlineHeight += viewHeight;
                }
                outlineHeight = outlineHeight + Constants.DefaultViewGap + 0.02;
                return Math.Round((sheetHeight - outlineHeight) / (vertViews.Count), 8);
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return -1;
            }
        }

        /// <summary>
        /// Splits the sheet length left after the summed view lengths into one more share than
        /// there are views: one before, one between each pair and one after them. For example, a
        /// length of 0.42 with views 0.2 and 0.1 long gives (0.42 - 0.3) / 3 = 0.04. Returns -1 on
        /// an exception.
        /// </summary>
        [Obsolete]
        private static double GetHorizontalViewGap(SldWorks swApp, ModelDoc2 drawModel, List<View> horiViews, double sheetLength)
        {
            double outlineLength = 0;
            try
            {
                foreach (View hView in horiViews)
                {
                    double[] outline = hView.GetOutline();
                    double viewLength = Math.Round(outline[2] - outline[0], 8);
                    outlineLength += viewLength;
                }
                return Math.Round((sheetLength - outlineLength) / (horiViews.Count + 1), 8);
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return -1;
            }
        }
        #endregion
    }
}
