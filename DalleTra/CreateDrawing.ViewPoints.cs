/*
 * Finds the distinct sheet positions of tube-path sketch points in one drawing view and places
 * annotations on them through the SolidWorks API. PrepareViewPointData shows each path sketch and
 * maps every point into view space with GetSketchPointDataWithRespectToView. Points that land on
 * the same flattened position are merged, and their labels and datum flags are gathered into one
 * ViewPointData. CreateBalloon and CreateDatumLine take a point name of the same select-by-ID
 * form, select that point, and attach a balloon or a constrained sketch line to it. Failures are
 * logged and reported as null or false instead of being thrown.
 */
using CADSharpTools;
using Serilog;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;

namespace DalleTra
{
    partial class CreateDrawing
    {
        /// <summary>
        /// Draws a sketch line in the view from startPoint to endPoint, which are given in the
        /// space that the view sketch's ModelToSketchTransform maps from. When sketchPointName is
        /// set, the line is also made coincident with that point. It returns null on any failure,
        /// and a line that was already created stays in the sketch even if the later selection
        /// steps fail.
        /// </summary>
        private static SketchSegment CreateDatumLine(SldWorks swApp, ModelDoc2 drawModel, View view, double[] startPoint, double[] endPoint, string sketchPointName)
        {
            // Declared outside the try so the finally block can reset AddToDB on every exit path,
            // including an exception.
            SketchManager sketchManager = null;
            try
            {
                DrawingDoc drawingDoc = (DrawingDoc)drawModel;
                sketchManager = drawModel.SketchManager;
                // AddToDB true writes sketch entities straight into the database, so snapping and
                // inference cannot move the given coordinates; it must be switched back
                // afterwards, which the finally block does.
                sketchManager.AddToDB = true;
                SelectData selectData = drawModel.SelectionManager.CreateSelectData();
                selectData.View = view;
                MathUtility mathUtility = swApp.GetMathUtility();
                // Both end points go through the same model-to-sketch transform, so they must
                // share one source coordinate system.
                MathTransform sketchTransform = view.GetSketch().ModelToSketchTransform;
                MathPoint mathPoint = mathUtility.CreatePoint(startPoint);
                mathPoint = mathPoint.MultiplyTransform(sketchTransform);
                startPoint = mathPoint.ArrayData;
                // Z is forced to 0 after the transform so that both ends lie in the view sketch's
                // plane.
                startPoint[2] = 0;
                mathPoint = mathUtility.CreatePoint(endPoint);
                mathPoint = mathPoint.MultiplyTransform(sketchTransform);
                endPoint = mathPoint.ArrayData;
                endPoint[2] = 0;
                // CreateLine draws into the active sketch, so the view has to be active first;
                // otherwise the line would go to the sheet or to another view.
                if (!drawingDoc.ActivateView(view.Name))
                {
                    Log.Logger.Warning("ERROR: Failed to activate view '" + view.Name + "' to create datum line.");
                    return null;
                }
                SketchSegment line = sketchManager.CreateLine(startPoint[0], startPoint[1], startPoint[2],
                                                    endPoint[0], endPoint[1], endPoint[2]);
                if (line == null)
                {
                    Log.Logger.Warning("ERROR: Failed to create datum line in view '" + view.Name + "'.");
                    return null;
                }
                // Starts from an empty selection so the coincident constraint sees exactly the
                // point and the line, in that order.
                drawModel.ClearSelection2(true);
                if (sketchPointName != null)
                {
                    // Append is false here, so the point replaces any selection and becomes the
                    // first entity; the line is then appended to it.
                    if (!drawModel.Extension.SelectByID2(
                                                sketchPointName,
                                                "EXTSKETCHPOINT",
                                                0,
                                                0,
                                                0,
                                                false,
                                                -1,
                                                null,
                                                0))
                    {
                        Log.Logger.Warning("ERROR: Failed to select datum sketch point in view '" + view.Name + "'.");
                        return null;
                    }
                    if (!line.Select4(true, selectData))
                    {
                        Log.Logger.Warning("ERROR: Failed to select datum line in view '" + view.Name + "'.");
                        return null;
                    }
                    // Applies to the two selected entities, tying the new line to the named sketch
                    // point.
                    drawModel.SketchAddConstraints("sgCOINCIDENT");
                }
                // Leaves nothing selected for the next selection-based call.
                drawModel.ClearSelection2(true);
                return line;
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return null;
            }
            finally
            {
                // The null check covers an exception raised before the sketch manager was fetched,
                // for example if the cast to DrawingDoc fails.
                if (sketchManager != null)
                {
                    sketchManager.AddToDB = false;
                }
            }
        }


        /// <summary>
        /// The sketch point must already exist in the view. balloonLabels must hold at least one
        /// label, because element 0 is read even in the error messages.
        /// </summary>
        private static Note CreateBalloon(ModelDoc2 drawModel,
                                          View view,
                                          SketchPoint sketchPoint,
                                          List<string> balloonLabels,
                                          string sketchPointName)
        {
            try
            {
                SelectData selectData = drawModel.SelectionManager.CreateSelectData();
                selectData.View = view;
                // These options are used only for the single-label case; the stacked case builds
                // its own options below with the same style and size.
                BalloonOptions balloonOptions = drawModel.Extension.CreateBalloonOptions();
                //Style: Circular - 1
                balloonOptions.Style = (int)swBalloonStyle_e.swBS_Circular;
                //Size: "Dynamically determine size" - 0
                balloonOptions.Size = (int)swBalloonFit_e.swBF_Tight;
                //InnerTextType: Custom - 0
                balloonOptions.UpperTextContent = (int)swBalloonTextContent_e.swBalloonTextCustom;
                //ShowQuantity - false
                balloonOptions.ShowQuantity = false;

                //Create the balloon
                if (!drawModel.Extension.SelectByID2(
                                            sketchPointName,
                                            "EXTSKETCHPOINT",
                                            0,
                                            0,
                                            0,
                                            false,
                                            -1,
                                            null,
                                            0))
                {
                    Log.Logger.Warning("ERROR: Failed to select sketch point '" + balloonLabels[0] + "' in view '" + view.Name + "' to create balloon.");
                    return null;
                }
                // The balloon kind follows the label count. With ["3"] a plain BOM balloon with
                // text "3" is inserted; with ["3","7"] a stacked balloon gets main text "3", and
                // "7" is added to the stack afterwards.
                Note balloonNote = null;
                if (balloonLabels.Count > 1)
                {
                    StackedBalloonOptions stackedBalloonOptions = drawModel.Extension.CreateStackedBalloonOptions();
                    stackedBalloonOptions.StackDirection = (int)swStackBaloonDirection_e.swBALLOON_DIRECTION_RIGHTDOWN;
                    stackedBalloonOptions.Style = (int)swBalloonStyle_e.swBS_Circular;
                    //Size: "Dynamically determine size" - 0
                    stackedBalloonOptions.Size = (int)swBalloonFit_e.swBF_Tight;
                    //InnerTextType: Custom - 0
                    stackedBalloonOptions.UpperTextContent = (int)swBalloonTextContent_e.swBalloonTextCustom;
                    //ShowQuantity - false
                    stackedBalloonOptions.ShowQuantity = false;
                    // Both insert calls place the balloon on the currently selected sketch point,
                    // so the selection above must still be intact here.
                    balloonNote = drawModel.Extension.InsertStackedBalloon2(stackedBalloonOptions);
                }
                else
                {
                    balloonNote = drawModel.Extension.InsertBOMBalloon2(balloonOptions);
                }
                if (balloonNote == null)
                {
                    Log.Logger.Warning("ERROR: Failed to create balloon for sketch point '" + balloonLabels[0] + "' in view '" + view.Name + "' to create balloon.");
                    return null;
                }
                // The first label always becomes the main text, whichever balloon kind was
                // created.
                if (!balloonNote.SetText(balloonLabels[0]))
                {
                    Log.Logger.Warning("ERROR: Failed to set balloon text for sketch point '" + balloonLabels[0] + "' in view '" + view.Name + "' to create balloon.");
                    return null;
                }
                // The stack check tests the created note rather than the label count, so extra
                // labels are only added if a stack really exists. They are appended trailing, in
                // list order starting from index 1.
                if (balloonNote.IsStackedBalloon())
                {
                    BalloonStack balloonStack = balloonNote.GetBalloonStack();
                    balloonStack.Direction = (int)swStackBaloonDirection_e.swBALLOON_DIRECTION_RIGHTDOWN;
                    for (int i = 1; i < balloonLabels.Count; i++)
                    {
                        balloonStack.AddTo((int)swBalloonType_e.swBalloonType_Normal, balloonLabels[i], (int)swStackedBalloonPosition_e.swTRAILING, string.Empty);
                    }
                }
                // The selection is cleared only on success; an early return leaves the point
                // selected.
                drawModel.ClearSelection2(true);
                return balloonNote;
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// For each sketch it makes the path visible, then builds a select-by-ID name for every
        /// point and maps that point into view coordinates. Points whose flattened positions match
        /// an earlier point are merged into a single entry. BalloonLabels and Datums of each
        /// SketchData must be indexed in step with SketchPoints. The method returns null if a
        /// sketch cannot be shown, no points are found, or anything throws.
        /// </summary>
        public static List<ViewPointData> PrepareViewPointData(   SldWorks swApp,
                                                                  ModelDoc2 drawModel,
                                                                  View view,
                                                                  List<SketchData> sketchDatas)
        {
            // This list runs parallel to viewPointDatas: both are appended together, so the index
            // FindIndex returns here also addresses the matching ViewPointData.
            List<double[]> sketchPointsDataWrtView = new List<double[]>();
            List<ViewPointData> viewPointDatas = new List<ViewPointData>();
            try
            {
                for (int sketchIndex = 0; sketchIndex < sketchDatas.Count; sketchIndex++)
                {
                    Feature sketchFeat = sketchDatas[sketchIndex].SketchFeature;
                    Component2 sketchComp = sketchDatas[sketchIndex].SketchComponent; //null for parts
                    // tubeNumber is the 1-based sketch position and is used only in the log
                    // message.
                    if(!UnblankTubePathSketch(
                                                swApp,
                                                drawModel,
                                                view,
                                                sketchFeat,
                                                sketchComp,
                                                sketchIndex + 1))
                    {
                        // A single sketch that cannot be shown abandons the whole view, discarding
                        // points already collected.
                        return null;
                    }
                    List<SketchPoint> sketchPoints = sketchDatas[sketchIndex].SketchPoints; //the sketch's points
                    //Go through the sketch points and keep for further work only those whose coordinates
                    //don't match a point found before, that is, build the list of the points unique to
                    //this view.
                    for (int pointIndex = 0; pointIndex < sketchPoints.Count; pointIndex++)
                    {
                        // Element 1 of the point's ID array gives the number in the name. For
                        // example, ID [x,12], sketch "Sketch3", root component "Frame-1" and view
                        // "Drawing View1" produce "Point12@Sketch3@Frame-1@Drawing View1".
                        string sketchPointName = "Point" + ((int[])(sketchPoints[pointIndex].GetID()))[1].ToString() + "@"
                                                            + sketchFeat.Name + "@"
                                                            + view.RootDrawingComponent.Name + "@"
                                                            + view.Name;
                        if (sketchComp != null)
                        {
                            // For assemblies, the owning component's select string is appended
                            // after a slash so SelectByID2 can reach the point inside that
                            // component.
                            sketchPointName += "/" + sketchComp.GetSelectByIDString();
                        }
                        // A null result from an exception in the helper makes the next line throw,
                        // and the outer catch then returns null for the whole view.
                        double[] pointData = GetSketchPointDataWithRespectToView(swApp, drawModel, view, sketchPoints[pointIndex]);
                        // Z is dropped so that points at different depths but the same sheet
                        // position are treated as one location.
                        pointData[2] = 0;
                        // The first earlier point that CTMath.CompareArrays reports as matching is
                        // used; later matches are never checked.
                        int existingPointIndex = sketchPointsDataWrtView.FindIndex(existingPoint => CTMath.CompareArrays(existingPoint, pointData, 0.1, 8));
                        if (existingPointIndex < 0)
                        {
                            sketchPointsDataWrtView.Add(pointData);
                            // Each unique location starts its own label list, which later
                            // duplicates extend.
                            List<string> labels = new List<string>();
                            labels.Add(sketchDatas[sketchIndex].BalloonLabels[pointIndex]);
                            ViewPointData viewPointData = new ViewPointData()
                            {
                                SketchPoint = sketchPoints[pointIndex],
                                BalloonLabels = labels,
                                SketchPointName = sketchPointName,
                                IsDatum = sketchDatas[sketchIndex].Datums[pointIndex]
                            };
                            viewPointDatas.Add(viewPointData);
                        }
                        else
                        {
                            // Merged labels keep encounter order, which is sketch order and then
                            // point order; this becomes the stack order in CreateBalloon.
                            ViewPointData viewPointData = viewPointDatas[existingPointIndex];
                            viewPointData.BalloonLabels.Add(sketchDatas[sketchIndex].BalloonLabels[pointIndex]);
                            // The datum flag is sticky: it becomes true if any merged point is a
                            // datum and never returns to false.
                            if (!viewPointData.IsDatum)
                            {
                                viewPointData.IsDatum = sketchDatas[sketchIndex].Datums[pointIndex];
                            }
                        }
                    }
                }
                // This is empty when sketchDatas is empty or when every sketch has no points.
                if(viewPointDatas.Count == 0)
                {
                    Log.Logger.Warning("ERROR: Failed to get unique sketch points in view '"
                                                + view.Name + "' to create balloons and datum lines.");
                    return null;
                }
                return viewPointDatas;
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Selects the sketch feature inside the view by a name built like the point names, without
        /// the point prefix, and unblanks it so the tube path is visible. It returns false if the
        /// selection fails or anything throws.
        /// </summary>
        private static bool UnblankTubePathSketch(
                                                        SldWorks swApp,
                                                        ModelDoc2 drawModel,
                                                        View view,
                                                        Feature sketchFeat,
                                                        Component2 sketchComp,
                                                        int tubeNumber)
        {
            try
            {
                Log.Logger.Information("Showing tube #" + tubeNumber.ToString() + " path in view '"
                                                        + view.Name + "'...");
                string sketchFeatName = sketchFeat.Name + "@"
                                                    + view.RootDrawingComponent.Name + "@"
                                                    + view.Name;
                if (sketchComp != null)
                {
                    sketchFeatName += "/" + sketchComp.GetSelectByIDString();
                }
                if (!drawModel.Extension.SelectByID2(
                                            sketchFeatName,
                                            "SKETCH",
                                            0,
                                            0,
                                            0,
                                            false,
                                            -1,
                                            null,
                                            0))
                {
                    Log.Logger.Warning("ERROR: Failed to select tube path sketch in view '"
                                   + view.Name + "' to create balloons and datum lines.");
                    return false;
                }
                // UnblankSketch acts on the current selection, so it only runs after the select
                // above has succeeded.
                drawModel.UnblankSketch();
                // Clears the selection so later selection-based calls start from nothing selected.
                drawModel.ClearSelection2(true);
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
        /// The point's X, Y and Z are in its own sketch's space. The inverse of
        /// ModelToSketchTransform takes them back to model space, and ModelToViewTransform then
        /// maps them into view space. The two steps must run in that order. On an exception the
        /// method returns null.
        /// </summary>
        private static double[] GetSketchPointDataWithRespectToView(
                                                        SldWorks swApp,
                                                        ModelDoc2 drawModel,
                                                        View view,
                                                        SketchPoint viewSketchPoint)
        {
            double[] pointData = new double[3];
            try
            {
                pointData[0] = viewSketchPoint.X;
                pointData[1] = viewSketchPoint.Y;
                pointData[2] = viewSketchPoint.Z;
                MathUtility assmMathUtility = swApp.GetMathUtility();
                MathTransform viewTransform = view.ModelToViewTransform;
                MathTransform sketchTransform = viewSketchPoint.GetSketch().ModelToSketchTransform;
                MathPoint sketchPoint = assmMathUtility.CreatePoint(pointData);
                sketchPoint = sketchPoint.MultiplyTransform(sketchTransform.Inverse());
                sketchPoint = sketchPoint.MultiplyTransform(viewTransform);
                // The returned array comes from the transformed point; the array filled above
                // serves only as input.
                pointData = sketchPoint.ArrayData;
                return pointData;
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return null;
            }
        }
    }
}
