/*
 * Places distance notes on a SolidWorks drawing, one per straight segment of each tube's 3D path
 * sketch, in the drawing views that tube's settings name. LabelViews first builds one
 * ViewLabellingData per drawing view, holding the part body's extreme point along a fixed axis for
 * that view. Then, for each tube, it refills every view's MidPoints with that tube's line segments
 * and turns each one into a note. For each segment the code computes a model point and distance
 * from that extreme point. It maps the point into view sketch space for the note's leader and
 * derives a perpendicular offset point, mapped into scaled sheet space, where the note text is
 * placed. The per-view list is shared state, so FindViewExtremePoints must run before
 * SetLabellingDataFromTubeData and ApplyBlockupLabelsToDrawing.
 */
using DalleTra.Helpers;
using DalleTra.Models;
using CADSharpTools;
using Serilog;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;

namespace DalleTra.BusinessLogic
{
    internal class BlockupLabelling : IDisposable
    {
        /// <summary>
        /// One entry per drawing view, rebuilt by FindViewExtremePoints on each LabelViews call;
        /// the MidPoints of every entry are replaced for each tube.
        /// </summary>
        private List<ViewLabellingData> viewsLabellingData;
        /// <summary>
        /// Maps points between model space, view sketch space and sheet space for the drawing it
        /// was built with.
        /// </summary>
        private DrawingTransforms dt;
        private SelectionMgr selectionMgr;

        /// <summary>
        /// tubeDrawing is cast to DrawingDoc here and tubeModel to PartDoc later, so they must be a
        /// drawing and a part document. outputAssembly makes the path sketch lookup take the first
        /// 3D sketch instead of matching by tube name.
        /// </summary>
        public BlockupLabelling(SldWorks swApp, ModelDoc2 tubeDrawing, ModelDoc2 tubeModel, TubeAssembly xmlTopLevelData, bool outputAssembly = false)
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

        #region Public

        public SldWorks SwApp { get; }
        public ModelDoc2 TubeDrawing { get; }
        public ModelDoc2 TubeModel { get; }
        public TubeAssembly XmlTopLevelData { get; }
        public MathUtility SwMath { get; }
        public SketchManager SwSketchMgr { get; }
        public bool OutputAssembly { get; }
        
        #region Blockup Labels

        /// <summary>
        /// Entry point. An exception thrown for any tube is only logged here, so the tubes after it
        /// get no labels.
        /// </summary>
        public void LabelViews()
        {
            try
            {
                FindViewExtremePoints();

                foreach (TubeData tube in XmlTopLevelData.Tubes)
                {
                    if (tube.BlockupLabels == null)
                    {
                        Log.Logger.Information("No Blockup Labels defined for " + tube.TubeName + ", skipping block up label placement");
                        continue;
                    }

                    SetLabellingDataFromTubeData(tube);

                    ApplyBlockupLabelsToDrawing(tube);
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
            }
        }

        // Follows a similar path to:
        // https://forum.solidworks.com/thread/106755
        // Using two pairs of vectors (one related to model space, the other to the sketch space),
        // then calculating and applying transformation matrix.
        private void DrawReferencePoints(IMathPoint[] points)
        {
            // Each point is created inside its own open and close pair of InsertSketch calls.
            foreach (IMathPoint point in points)
            {
                SwSketchMgr.InsertSketch(true);

                double[] ptArr = point.ArrayData;

                TubeDrawing.CreatePoint2(ptArr[0], ptArr[1], ptArr[2]);
                SwSketchMgr.InsertSketch(true);
            }
        }

        /// <summary>
        /// True only when the cross product is exactly zero, that is when the segment runs parallel
        /// to the view's floor-bound axis (or has zero length). Example: floor-bound vector
        /// (0,0,-1) and segment (0,0,5) give a zero cross product, so the segment is skipped.
        /// </summary>
        private bool IsSegmentNormalToView(ViewLabellingData vlData, BlockupLabellingData buData)
        {
            MathVector v = vlData.FloorBoundVector;
            MathVector w = buData.GetSegmentVector(SwMath);

            return v.Cross(w).GetLength() == 0;
        }

        // Need to return a sketch point to use in a transformation matrix.
        private IMathPoint GetBlockupPointInSketchSpace(ViewLabellingData vlData, BlockupLabellingData bmData, TubeData tube, out double blockupDistance)
        {
            // The SolidWorks vector is copied into a float Vector3 for the BlockupLabellingData
            // math, so precision drops to single.
            Vector3 floorBoundVector = new((float)vlData.FloorBoundVector.ArrayData[0], (float)vlData.FloorBoundVector.ArrayData[1], (float)vlData.FloorBoundVector.ArrayData[2]);

            // Calculate blockup distance.
            // Requires the inner diameter of the tube to be passed for a proper calculation.
            float innerRadius = (float)Utils.ConvertToMeters(tube.Entities[0].Diameter, tube.UnitSystem) / 2;
            Vector3 modelBlockupPoint = bmData.GetBlockupPoint(floorBoundVector, vlData.ModelExtremePoint, innerRadius, out blockupDistance);

            var modelBlockupPointObj = (MathPoint)SwMath.CreatePoint(new double[] { modelBlockupPoint.X, modelBlockupPoint.Y, modelBlockupPoint.Z });

            Log.Logger.Information($"Calculated Blockup Point: {modelBlockupPoint.X},{modelBlockupPoint.Y},{modelBlockupPoint.Z}");

            // The returned point is in the view's sketch space, which is where InsertNote creates
            // the leader point.
            return dt.ModelPointToViewSketchSpace(modelBlockupPointObj, vlData.View);
        }

        // Need to return a point to add as balloon location.
        private IMathPoint GetNotePointInSketchSpace(IMathPoint leaderPt, ViewLabellingData vlData, BlockupLabellingData bmData, TubeData tube, out double noteAngle)
        {
            // Offset to be multiplied by extension line length.
            double offsetMultiplier = 1.5;

            // Example: an extension line length of 10 mm gives an offset of 15 mm, stored as 0.015
            // m.
            double offsetX = Utils.ConvertToMeters(tube.BlockupLabels.ExtensionLineLength * offsetMultiplier, tube.UnitSystem);

            var modelMidPt = dt.ModelPointToViewSketchSpace(bmData.MidPointArr, vlData.View);
            var modelEndPt = dt.ModelPointToViewSketchSpace(bmData.SegmentEndPointArr, vlData.View);

            // Angle of the segment direction from its midpoint to its end, measured in view sketch
            // space, in the range -pi to pi.
            noteAngle = Math.Atan2(modelEndPt.ArrayData[1] - modelMidPt.ArrayData[1], modelEndPt.ArrayData[0] - modelMidPt.ArrayData[0]);

            // The offset vector (sin a, -cos a) is the segment direction turned 90 degrees
            // clockwise. Example: a = 0 moves the note straight down by offsetX; a = 90 degrees
            // moves it right by offsetX.
            double modelNoteX = leaderPt.ArrayData[0] + offsetX * Math.Sin(noteAngle);
            double modelNoteY = leaderPt.ArrayData[1] - offsetX * Math.Cos(noteAngle);

            return SwMath.CreatePoint(new double[] { modelNoteX, modelNoteY, 0 });
        }

        private bool ApplyBlockupLabelsToDrawing(TubeData tube)
        {
            try
            {
                // View names are split but not trimmed, so each entry must match a ViewType_e name
                // exactly apart from letter case.
                List<string> tubeViews = tube.BlockupLabels.Views.Split(Constants.ValueSeparator).ToList();

                foreach (ViewLabellingData vlData in viewsLabellingData)
                {
                    if (tubeViews.Count(x => string.Equals(x.ToLower(), vlData.ViewType.ToString().ToLower(), StringComparison.InvariantCultureIgnoreCase)) == 0)
                        continue;

                    List<string> labels = new();

                    foreach (BlockupLabellingData bmData in vlData.MidPoints)
                    {
                        IMathPoint blockupSketchPoint = GetBlockupPointInSketchSpace(vlData, bmData, tube, out double blockupDistance);

                        // The offset is added without unit conversion, while
                        // FormatBlockupLabelText treats the sum as metres.
                        double depthOffset = GetDepthOffset(vlData.View, tube.BlockupLabels);
                        blockupDistance += depthOffset;
                        
                        IMathPoint noteSketchPoint = GetNotePointInSketchSpace(blockupSketchPoint, vlData, bmData, tube, out double noteAngle);
                        // The note point goes from view sketch space to sheet space and is then
                        // multiplied by the sheet scale before being used as the note position.
                        noteSketchPoint = dt.ViewSketchPointToSheetSpace(noteSketchPoint, vlData.View);

                        noteSketchPoint = noteSketchPoint.Scale(dt.GetSheetScale());

                        string labelText = FormatBlockupLabelText(blockupDistance, tube.UnitSystem);

                        if (labelText == "")
                        {
                            Log.Logger.Warning($"Balloon label is blank. Skipping...");
                            continue;
                        }

                        // The test runs after the point and text are computed, but it still
                        // prevents any note for segments parallel to the floor-bound axis.
                        if (IsSegmentNormalToView(vlData, bmData))
                        {
                            continue;
                        }
                        Annotation note = InsertNote(labelText, blockupSketchPoint, vlData.View);
                        LocateNote(note, noteSketchPoint, noteAngle);

                        labels.Add(labelText);
                        // Clearing selection keeps the sketch point selected for this note from
                        // attaching to the next InsertNote.
                        TubeDrawing.ClearSelection2(true);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                // Rethrown so LabelViews logs it and stops processing the remaining tubes.
                throw;
            }
        }

        // Created this to work without having to rely on the INote::Hole method to be put into the correct spot.        
        private Annotation InsertNote(string text, IMathPoint leaderLoc, IView view)
        {
            try
            {
                // Needed to make the problem of the wrong sheet being used obvious.
                ((DrawingDoc)TubeDrawing).ActivateView(view.Name);

                // AddToDB is reset to false on both the success and the exception path, so later
                // sketch edits in the document are not affected.
                SwSketchMgr.AddToDB = true;
                SwSketchMgr.InsertSketch(true);

                double[] currPtArr = leaderLoc.ArrayData;

                // The point is created in the active view's sketch, so leaderLoc must already be
                // in that view's sketch space.
                SketchPoint p = TubeDrawing.CreatePoint2(currPtArr[0], currPtArr[1], currPtArr[2]);
                SwSketchMgr.InsertSketch(true);
                // The point must be selected before InsertNote so the note's leader attaches to
                // it.
                p.Select4(false, null);

                Annotation note = ((INote)TubeDrawing.InsertNote(text)).GetAnnotation();
                SwSketchMgr.AddToDB = false;
                return note;
            }
            catch (Exception ex)
            {
                SwSketchMgr.AddToDB = false;
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                throw;
            }
        }

        // Used when the applied blockup label is shaped like an L.
        // Note that this is 'dumb' and will not handle the edge case where the segment
        // is normal to the view (that is, no blockup label should be applied at all in this case.
        private void LocateNote(Annotation annotation, IMathPoint leaderPt, IMathPoint locPt, double angle)
        {
            ((DrawingDoc)TubeDrawing).ActivateView("");

            INote note = (INote)annotation.GetSpecificAnnotation();

            // This overload first places the note at the leader point, turns it perpendicular to
            // the angle, and then moves it from locPt along the angle by the X span of its extent.
            annotation.SetPosition2(leaderPt.ArrayData[0], leaderPt.ArrayData[1], 0);

            note.Angle = Utils.ConvertDegreeToRadian(CTMath.ConverRadianToDegree(angle) + 90);
                
            double[] extPt = note.GetExtent();
            MathVector v1 = SwMath.CreateVector(new double[] { extPt[0], extPt[1], 0 });
            MathVector v2 = SwMath.CreateVector(new double[] { extPt[3], extPt[4], 0 });
            double cosTheta = ((MathVector)v2.Subtract(v1)).Dot(SwMath.CreateVector(new double[] { 1, 0, 0 }));

            MathVector v3 = SwMath.CreateVector(new double[] { locPt.ArrayData[0] + cosTheta * Math.Cos(angle), locPt.ArrayData[1] + cosTheta * Math.Sin(angle), 0 });
            annotation.SetPosition2(v3.ArrayData[0], v3.ArrayData[1], 0);
        }

        private void LocateNote(Annotation annotation, IMathPoint locPt, double angle)
        {
            // The argument values are passed to SetLeader3 as given, before the note is moved.
            annotation.SetLeader3(3, 1, false, false, false, false);

            annotation.SetPosition2(locPt.ArrayData[0], locPt.ArrayData[1], 0);

            double angleDegrees = CTMath.ConverRadianToDegree(angle);

            // Turns text that would read upside down by half a turn. Example: 135 degrees becomes
            // 315 degrees, and -135 degrees becomes 45 degrees, so the text runs left to right.
            if (angleDegrees < -90 || angleDegrees > 90)
            {
                angle += Math.PI;
            }

            ((INote)annotation.GetSpecificAnnotation()).Angle = angle;
        }

        private void SetLabellingDataFromTubeData(TubeData tube)
        {
            foreach (ViewLabellingData view in viewsLabellingData)
            {
                // Only this tube's segments are labelled, not those of the tubes before it.
                view.MidPoints.Clear();
                // The path sketch is looked up again for every view. A null result from the lookup
                // throws here, and LabelViews then ends its loop. Only line segments are kept;
                // arcs and other segment types are skipped.
                foreach (SketchSegment segment in ((Sketch)FindTubePathSketchFromPartModel(tube.TubeName).GetSpecificFeature2()).GetSketchSegments())
                {
                    if (((ISketchSegment)segment).GetType() != (int)swSketchSegments_e.swSketchLINE)
                    {
                        continue;
                    }

                    BlockupLabellingData mapping = new(segment);
                    view.MidPoints.Add(mapping);
                }
            }
        }

        /// <summary>
        /// A null BlockupLabels gives 0. Any view name other than the three constants throws, while
        /// GetFloorBoundVector treats such names as Front.
        /// </summary>
        private double GetDepthOffset(View view, BlockupLabels buLabel)
        {
            if (buLabel == null)
            {
                Log.Logger.Debug($"BlockupLabel is null at view {view.Name}. Setting depth offset as 0...");
                return 0;
            }
            
            switch (view.Name)
            {
                case Constants.SideDrawingViewName:
                    return buLabel.DepthOffsets.Side;
                case Constants.TopDrawingViewName:
                    return buLabel.DepthOffsets.Top;
                case Constants.FrontDrawingViewName:
                    return buLabel.DepthOffsets.Front;
                default:
                    throw new Exception("Attempted to process a view with non default view name");
            }
        }

        private void FindViewExtremePoints()
        {
            try
            {
                DrawingDoc drawDoc = (DrawingDoc)TubeDrawing;
                viewsLabellingData = new List<ViewLabellingData>();

                // The first item returned by GetFirstView is the sheet itself, so iteration starts
                // at the next item.
                View v = drawDoc.GetFirstView();
                v = v.GetNextView();
                MathVector floorBoundVector = null;

                while (v != null)
                {
                    ViewType_e viewType = ViewType_e.Front;
                    string floorBoundDirection = "";
                    floorBoundVector = GetFloorBoundVector(v, out floorBoundDirection, out viewType);

                    // This is causing undisposed RCW messages.
                    dynamic modelBodies = ((PartDoc)TubeModel).GetBodies2((int)swBodyType_e.swSolidBody, true);
                    // Only the first solid body of the part is measured; a part without solid
                    // bodies fails here and the exception is rethrown.
                    Body2 body = (Body2)modelBodies[0];

                    // GetExtremePoint returns the body point farthest along the given direction.
                    // With -X, -Y or -Z that is the point with the smallest coordinate on that
                    // axis.
                    body.GetExtremePoint(floorBoundVector.ArrayData[0], floorBoundVector.ArrayData[1], floorBoundVector.ArrayData[2],
                            out double x1, out double y1, out double z1);

                    Log.Logger.Information("Calculated body extreme point on direction " + floorBoundDirection + ", for view " + v.Name + "\n" + Utils.PointArrayToString(new double[] { x1, y1, z1 }));

                    var viewLabellingData = new ViewLabellingData(
                        v,
                        new double[] { x1, y1, z1 },
                        floorBoundVector,
                        viewType
                    );

                    viewsLabellingData.Add(viewLabellingData);

                    v = v.GetNextView();
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                throw;
            }
        }

        private Feature FindTubePathSketchFromPartModel(string tubeName)
        {
            try
            {
                Feature feat = TubeModel.FirstFeature();

                while (feat != null)
                {
                    // 3DProfileFeature is the type name of a 3D sketch; features are scanned in
                    // tree order and the first match is returned.
                    if (feat.GetTypeName() == "3DProfileFeature")
                    {
                        // If output type is assembly, no need to match the tube name to the sketch path
                        if (OutputAssembly)
                        {
                            return feat;
                        }

                        string featTubeName = GetTubeNameFromSketchFeature(feat);

                        if (string.Equals(tubeName, featTubeName, StringComparison.OrdinalIgnoreCase))
                        {
                            return feat;
                        }
                    }
                    feat = feat.GetNextFeature();
                }
                // Returns null when no 3D sketch matches, and also when any exception occurs.
                Log.Logger.Warning($"ERROR: Failed to get tube path sketch from '{Path.GetFileName(TubeModel.GetPathName())}'.");
                return null;
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return null;
            }
        }

        private string GetTubeNameFromSketchFeature(Feature feature)
        {
            string tubeName = null;

            try
            {
                // The owner is the feature built from the sketch; the name of the body carrying
                // its first face is taken as the tube name.
                Feature ownerFeat = feature.GetOwnerFeature();
                object[] faces = (object[])ownerFeat.GetFaces();

                // A null face array or any exception returns null, which never equals a tube name,
                // so the sketch is not matched.
                if (faces == null)
                {
                    Log.Logger.Warning($"ERROR: Failed to find faces of feature '{ownerFeat.Name}'.");
                    return null;
                }

                Face2 face = (Face2)faces[0];

                tubeName = face.GetBody().Name;

                if (tubeName == null)
                {
                    Log.Logger.Warning($"ERROR: Failed to get tube name from '{Path.GetFileName( TubeModel.GetPathName())}'.");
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

        /// <summary>
        /// blockupDistance arrives in metres. Inches and millimetres are rounded to two decimals;
        /// any other unit system prints the metre value unrounded. Example: 0.12345 with
        /// millimetres prints "Dis: 123.45".
        /// </summary>
        private string FormatBlockupLabelText(double blockupDistance, UnitsSystem_e units)
        {
            switch (units)
            {
                case UnitsSystem_e.Inches:
                    blockupDistance = CTUnits.ConvertMetersToInches(blockupDistance, 2);
                    break;
                case UnitsSystem_e.Millimeters:
                    blockupDistance = Math.Round(blockupDistance * 1000, 2);
                    break;
            }

            // The number is formatted with the current culture, so the decimal separator follows
            // the machine settings.
            return $"Dis: {blockupDistance}";
        }
                
        /// <summary>
        /// Maps the side view to -X, the top view to -Y, and every other name to -Z as the front
        /// view; the direction text is only used for logging.
        /// </summary>
        private MathVector GetFloorBoundVector(View view, out string floorBoundDirection, out ViewType_e viewType)
        {
            MathVector floorBoundVector = null;

            // Default to front view for now. This smells.
            floorBoundDirection = "";
            viewType = ViewType_e.Front;

            switch (view.Name)
            {
                case Constants.SideDrawingViewName:
                    viewType = ViewType_e.Side;
                    floorBoundVector = SwMath.CreateVector(new double[] { -1, 0, 0 });
                    floorBoundDirection = "-X";
                    break;
                case Constants.TopDrawingViewName:
                    viewType = ViewType_e.Top;
                    floorBoundVector = SwMath.CreateVector(new double[] { 0, -1, 0 });
                    floorBoundDirection = "-Y";
                    break;
                default:
                    floorBoundVector = SwMath.CreateVector(new double[] { 0, 0, -1 });
                    floorBoundDirection = "-Z";
                    break;
            }

            return floorBoundVector;
        }
        #endregion

        /// <summary>
        /// Gives the same axis mapping as the overload above, but as a System.Numerics vector.
        /// </summary>
        private Vector3 GetFloorBoundVector(View view)
        {
            switch (view.Name)
            {
                case Constants.SideDrawingViewName:
                    return Vector3.Negate(Vector3.UnitX);
                case Constants.TopDrawingViewName:
                    return Vector3.Negate(Vector3.UnitY);
                default:
                    return Vector3.Negate(Vector3.UnitZ);
            }
        }

        #endregion

        /// <summary>
        /// Only the DrawingTransforms reference is dropped; the SolidWorks objects held in
        /// properties and fields are left as they are.
        /// </summary>
        public void Dispose()
        {
            dt = null;
        }
    }
}
