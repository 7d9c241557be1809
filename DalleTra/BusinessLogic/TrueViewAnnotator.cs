/*
 * Places annotations on one TrueView drawing view of a tube. It unhides the view's 3D sketch path,
 * draws a fixed extension line through each reference point and balloons it, and balloons each
 * tube entity at its matching 3D sketch point. It then adds horizontal and vertical datum lines
 * and stacked text labels above the view. CreateAnnotations runs these steps in a fixed order, and
 * each step stores results in fields that later steps read, such as the attach point lists and the
 * list of inserted balloons. A balloon whose leader point lies within pointOverlapTolerance of an
 * earlier balloon joins that balloon's stack, whether either one is a reference or a tube balloon.
 */
using DalleTra.Helpers;
using Serilog;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleTra.BusinessLogic
{
    /// <summary>
    /// Holds per-view state, so an instance annotates one view at a time; each CreateAnnotations
    /// call replaces the view, the TrueView and all working lists.
    /// </summary>
    public class TrueViewAnnotator
    {
        private List<SketchData> sketchData;
        private ViewDataFactory vdf;
        private DrawingTransforms dt;
        private MathUtility swMath;

        /// <summary>
        /// Working record for one tube entity: its position in meters in model space, the matching
        /// point in the view's 3D sketch, that position mapped into view sketch space as the leader
        /// point, and the balloon placed for it.
        /// </summary>
        private class TubeEntityBalloonPoint
        {
            public IMathPoint LeaderPt;
            public string BalloonLabel;
            public double[] PointAtModelArr;
            public SketchPoint PointAtModel;
            public Note AttachedBalloon;
        }

        /// <summary>
        /// Working record for one reference point: the view-space leader point, the two ends of the
        /// extension line drawn through it, the sketch segment the balloon attaches to, and the
        /// balloon itself.
        /// </summary>
        private class RefAttachPoint
        {
            MathUtility swMath;
            IMathPoint leaderPt;
            IMathPoint endPt;
            IMathPoint startPt;
            public RefAttachPoint(MathUtility math)
            {
                swMath = math;
            }
            public SketchSegment DatumLineSegment { get; set; }
            public ReferencePointEntity refPoint { get; set; }
            /// <summary>
            /// LeaderPt, StartPt and EndPt each accept only their first assignment; the setter
            /// copies the coordinates into a new math point and ignores later sets. A null value on
            /// that first set throws at value.ArrayData.
            /// </summary>
            public IMathPoint LeaderPt
            {
                get
                {
                    return leaderPt;
                }
                set
                {
                    if (leaderPt == null)
                        leaderPt = swMath.CreatePoint(value.ArrayData);
                }
            }
            public IMathPoint StartPt
            {
                get
                {
                    return startPt;
                }
                set
                {
                    if (startPt == null)
                        startPt = swMath.CreatePoint(value.ArrayData);
                }
            }

            public IMathPoint EndPt
            {
                get
                {
                    return endPt;
                }
                set
                {
                    if (endPt == null)
                        endPt = swMath.CreatePoint(value.ArrayData);
                }
            }
            public Note AttachedBalloon { get; set; }
        }

        SelectionMgr selectionMgr;
        DrawingDoc drawDoc;

        ModelDoc2 drawModel;
        ModelDoc2 tubeModel;
        public SldWorks SwApp { get; }

        IView swView;

        TrueView trueView;

        TubeData tubeData;

        /// <summary>
        /// Filled by CreateRefPointEntityBalloonPoints, given line segments by
        /// CreateExtensionLines, then read by InsertRefPointEntityBalloons.
        /// </summary>
        List<RefAttachPoint> refPointEntityBalloonPoints;
        List<TubeEntityBalloonPoint> tubeEntityBalloonPoints;

        SketchManager swSketchMgr;

        bool outputAssembly;



        BalloonOptions balloonOpts;
        StackedBalloonOptions stackedBalloonOpts;
        /// <summary>
        /// Leader point and balloon of each standalone balloon placed in the current view; both
        /// insert methods search it for a balloon to stack onto. Stacked additions are not recorded
        /// here, so the first balloon at a spot stays the anchor.
        /// </summary>
        List<(IMathPoint, Note)> insertedBalloons;

        /// <summary>
        /// Exclusive limit on the X-Y distance, in view sketch units, below which two leader points
        /// count as the same spot.
        /// </summary>
        const double pointOverlapTolerance = 0.001;

        /// <summary>
        /// Caches the drawing's sketch manager, selection manager and math utility. The drawing
        /// document is cast to DrawingDoc, so it must be a drawing. The UnitSystem of tuData drives
        /// every length conversion later.
        /// </summary>
        public TrueViewAnnotator(SldWorks swApp, ModelDoc2 tubeDrawing, ModelDoc2 tubeModel, TubeData tuData, bool outputAssembly = false)
        {
            SwApp = swApp;
            drawModel = tubeDrawing;
            swMath = swApp.GetMathUtility();
            this.outputAssembly = outputAssembly;
            swSketchMgr = drawModel.SketchManager;
            selectionMgr = drawModel.SelectionManager;
            dt = new DrawingTransforms(swMath, (DrawingDoc)drawModel);
            vdf = new ViewDataFactory();
            drawDoc = (DrawingDoc)drawModel;
            tubeData = tuData;
        }
        // Annotate the given TrueView drawing view
        internal bool CreateAnnotations(IView view, TrueView TrueView)
        {
            // Order matters: SetBalloonOptions creates the option objects and resets the shared
            // balloon list, reference points need start and end points before extension lines are
            // drawn, and reference balloons select those lines. Only exceptions reaching this
            // level return false; several steps log their own errors and carry on, so true does
            // not mean every annotation was placed.
            try
            {
                swView = view;
                trueView = TrueView;
                SetBalloonOptions();
                ShowCenterline();
                CreateRefPointEntityBalloonPoints();
                CreateExtensionLines();
                InsertRefPointEntityBalloons();
                CreateTubeEntityBalloonPoints();
                InsertTubeEntityBalloons();

                CreateDatumLines();
                CreateTrueViewViewLabels();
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
        /// Builds the options for a single circular balloon with custom text and the tightest fit,
        /// and for stacks of up to 10 per line growing upward with no quantity. It also resets
        /// insertedBalloons, so stacking never spans two views.
        /// </summary>
        private void SetBalloonOptions()
        {
            balloonOpts = drawModel.Extension.CreateBalloonOptions();
            balloonOpts.Style = (int)swBalloonStyle_e.swBS_Circular;
            balloonOpts.Size = (int)swBalloonFit_e.swBF_Tightest;
            balloonOpts.UpperTextContent = (int)swBalloonTextContent_e.swBalloonTextCustom;
            balloonOpts.ShowQuantity = false;

            stackedBalloonOpts = drawModel.Extension.CreateStackedBalloonOptions();
            stackedBalloonOpts.BalloonsPerLine = 10;
            stackedBalloonOpts.StackDirection = (int)swBalloonStackDirection_e.swBalloonStackDirection_Up;
            stackedBalloonOpts.Style = (int)swBalloonStyle_e.swBS_Circular;
            stackedBalloonOpts.Size = (int)swBalloonFit_e.swBF_Tightest;
            stackedBalloonOpts.UpperTextContent = (int)swBalloonTextContent_e.swBalloonTextCustom;
            stackedBalloonOpts.UpperText = "";
            stackedBalloonOpts.ShowQuantity = false;
            stackedBalloonOpts.QuantityPlacement = (int)swBalloonQuantityPlacement_e.swBalloonQuantityPlacement_Right;
            stackedBalloonOpts.QuantityDenotationText = "X";
            stackedBalloonOpts.QuantityOverride = false;

            insertedBalloons = new List<(IMathPoint, Note)>();
        }

        /// <summary>
        /// Maps each tube entity to a balloon point. The position is converted to meters, matched
        /// to a point in the view's 3DSketch feature, and projected into view sketch space for
        /// stacking checks and logging.
        /// </summary>
        private void CreateTubeEntityBalloonPoints()
        {
            tubeEntityBalloonPoints = new List<TubeEntityBalloonPoint>();
            // With no view or no entities the list stays empty rather than null, so
            // InsertTubeEntityBalloons can still loop over it.
            if (trueView?.TubeEntities == null || trueView == null)
                return;

            foreach (TubeEntity tubeEntity in trueView.TubeEntities)
            {
                TubeEntityBalloonPoint pt = new TubeEntityBalloonPoint();
                pt.PointAtModelArr = new double[]
                {Utils.ConvertToMeters(tubeEntity.Position.X, tubeData.UnitSystem),
                Utils.ConvertToMeters(tubeEntity.Position.Y, tubeData.UnitSystem),
                Utils.ConvertToMeters(tubeEntity.Position.Z, tubeData.UnitSystem)};

                pt.BalloonLabel = tubeEntity.BalloonLabel;

                // Looked up for every entity; if the lookup yields null, the call on it throws,
                // which reaches CreateAnnotations and stops the remaining steps.
                Feature feat3DSketch = vdf.FindFeatureInView(swView, "3DSketch");
                pt.PointAtModel = vdf.GetSketchPointByCoordinates((Sketch)feat3DSketch.GetSpecificFeature2(), pt.PointAtModelArr[0], pt.PointAtModelArr[1], pt.PointAtModelArr[2]);

                // A missing match is only logged; the entry is still added and its balloon is
                // attempted later.
                if (pt.PointAtModel == null)
                    Log.Logger.Error("PointAtModel is null");
                pt.LeaderPt = dt.ModelPointToViewSketchSpace(pt.PointAtModelArr, swView);
                tubeEntityBalloonPoints.Add(pt);
            }
        }

        /// <summary>
        /// Computes, for each reference point, the leader point in view sketch space and the two
        /// ends of its extension line. Only X and Y of the position are read, and Z is set to 0.
        /// </summary>
        private void CreateRefPointEntityBalloonPoints()
        {
            DrawingTransforms dt = new DrawingTransforms(swMath, drawDoc);
            refPointEntityBalloonPoints = new List<RefAttachPoint>();
            if (trueView?.ReferencePointEntities == null || trueView == null)
                return;

            foreach (ReferencePointEntity refPoint in trueView.ReferencePointEntities)
            {
                // Entries without a position are skipped, so this list can be shorter than
                // ReferencePointEntities.
                if (refPoint.Position == null)
                {
                    Log.Logger.Warning("No reference entity data for TrueView, skipping...");
                    continue;
                }
                RefAttachPoint refAttPt = new RefAttachPoint(swMath);

                refAttPt.refPoint = refPoint;

                double[] RefPtData = new double[]
                    { Utils.ConvertToMeters(refPoint.Position.X, tubeData.UnitSystem),
                Utils.ConvertToMeters(refPoint.Position.Y, tubeData.UnitSystem), 0};
                refAttPt.LeaderPt = dt.ModelPointToViewSketchSpace(RefPtData, swView);



                // Degrees to radians: 90 becomes π/2.
                double datumLineAngle = refPoint.ExtensionLineAngle * Math.PI * 2 / 360;
                double datumLineLength = Utils.ConvertToMeters(refPoint.ExtensionLineLength, tubeData.UnitSystem);

                // Start lies one length along the angle from the leader point and end one length
                // the opposite way, so the line is twice ExtensionLineLength and centred on the
                // point. Example: leader (0.1, 0.05), angle 90, length 0.01 gives start (0.1,
                // 0.06) and end (0.1, 0.04).
                double startx = refAttPt.LeaderPt.ArrayData[0] + datumLineLength * Math.Cos(datumLineAngle);
                double starty = refAttPt.LeaderPt.ArrayData[1] + datumLineLength * Math.Sin(datumLineAngle);

                double endx = refAttPt.LeaderPt.ArrayData[0] + datumLineLength * Math.Cos(datumLineAngle - Math.PI);
                double endy = refAttPt.LeaderPt.ArrayData[1] + datumLineLength * Math.Sin(datumLineAngle - Math.PI);


                refAttPt.StartPt = swMath.CreatePoint(new double[] { startx, starty, 0 });
                refAttPt.EndPt = swMath.CreatePoint(new double[] { endx, endy, 0 });

                refPointEntityBalloonPoints.Add(refAttPt);
            }

        }





        /// <summary>
        /// Draws each reference point's extension line from StartPt to EndPt in the view's sketch
        /// and stores the segment for balloon attachment. A failed line leaves DatumLineSegment
        /// null, which makes InsertRefPointEntityBalloons skip that point.
        /// </summary>
        private void CreateExtensionLines()
        {
            drawModel.ClearSelection2(true);
            // Activating the view makes the sketch manager draw into this view's sketch.
            drawDoc.ActivateView(swView.Name);
            foreach (RefAttachPoint p in refPointEntityBalloonPoints)
            {
                {
                    try
                    {

                        swView.GetSketch();
                        // AddToDB places entities at the exact coordinates without snapping or
                        // inferred relations; it is switched off on both success and failure so
                        // later sketch work is not left in that mode.
                        swSketchMgr.AddToDB = true;
                        p.DatumLineSegment = (SketchSegment)swSketchMgr.CreateLine(p.StartPt.ArrayData[0],
                            p.StartPt.ArrayData[1], p.StartPt.ArrayData[2],
                            p.EndPt.ArrayData[0], p.EndPt.ArrayData[1], p.EndPt.ArrayData[2]);
                        // Fixes the current selection, the line just created, so the balloon's
                        // anchor cannot move.
                        drawModel.SketchAddConstraints("sgFIXED");
                        if (p.DatumLineSegment == null)
                        {
                            Log.Logger.Warning("Failed to insert datum line.");
                        }
                        swSketchMgr.AddToDB = false;
                    }
                    catch (Exception e)
                    {
                        Log.Logger.Error("Unhandled exception. " + e.Message);
                        swSketchMgr.AddToDB = false;
                    }
                }
            }
        }




        private void CreateTrueViewViewLabels()
        {
            var nLabels = trueView.Labels.Length;

            // The outline is xmin, ymin, xmax, ymax in sheet coordinates.
            double[] viewOutline = swView.GetOutline();
            double xLabelPosition = viewOutline[0];
            // The starting height leaves room for every label plus one spacing: with 2 labels and
            // text height 0.005, the first goes 0.01575 above the top edge and the second 0.0105
            // above it. Blank labels are skipped without moving down, so printed labels have no
            // gaps between them.
            double yLabelPosition = viewOutline[3] + (nLabels + 1) * 1.05 * Constants.TrueViewLabelTextHeight;
            for (int i = 0; i < trueView.Labels.Length; i++)
            {
                string label = trueView.Labels[i];
                if (label == null || label == "")
                {
                    Log.Logger.Warning("True view label is blank. Skipping...");
                    continue;
                }
                drawModel.ClearSelection2(true);
                drawModel.Extension.SelectByID2(swView.Name, "DRAWINGVIEW", 0, 0, 0, false, -1, null, 0);
                drawDoc.CreateText2(label, xLabelPosition, yLabelPosition, 0, Constants.TrueViewLabelTextHeight, 0);
                yLabelPosition = yLabelPosition - 1.05 * Constants.TrueViewLabelTextHeight;
            }


        }


        /// <summary>
        /// Places one balloon per tube entity by selecting its 3D sketch point and inserting a
        /// balloon on that selection. When an earlier balloon sits within tolerance of the leader
        /// point, the label goes into that balloon's stack instead.
        /// </summary>
        private void InsertTubeEntityBalloons()
        {
            List<string> balloonsInserted = new List<string>();
            foreach (TubeEntityBalloonPoint p in tubeEntityBalloonPoints)
            {
                // Only an empty label is skipped; a null label passes this check.
                if (p.BalloonLabel == "")
                {
                    Log.Logger.Warning("Balloon label is blank. Skipping...");
                    continue;
                }

                try
                {
                    drawDoc.ActivateView(swView.Name);
                    drawModel.ClearSelection2(true);
                    swSketchMgr.AddToDB = true;

                    // The balloon attaches to whatever is selected, so a failed selection is
                    // turned into an exception that skips only this entity.
                    string pointName = vdf.GetSketchPointFullName(p.PointAtModel, swView);
                    bool status = drawModel.Extension.SelectByID2(pointName, "EXTSKETCHPOINT", 0, 0, 0, false, -1, null, 0);
                    if (status == false)
                    {
                        throw new Exception("Could not select trueview balloon point!, skipping balloon " + p.BalloonLabel + " creation");
                    }


                    // Coordinates are logged in millimetres: 0.12345 prints as 123.45mm.
                    Log.Logger.Information($"Placing balloon at X:{Math.Round(p.LeaderPt.ArrayData[0] * 1000, 2)}mm, Y:{Math.Round(p.LeaderPt.ArrayData[1] * 1000, 2)}mm");




                    // If TrueView balloon with the same point already exists, add to that stack. 
                    var existing = insertedBalloons.Where(b => PointsCloseEnoughToStack(b.Item1, p.LeaderPt));
                    if (existing.Any())
                    {
                        Log.Logger.Information("Point already existing, stacking...");
                        var firstPoint = existing.First().Item2;
                        // A balloon that is already a stack takes the label as a new entry; a
                        // plain balloon is first made into a stack, and its newest member gets the
                        // label. The anchor balloon's own text is left unchanged.
                        if (firstPoint.IsStackedBalloon())
                        {
                            firstPoint.GetBalloonStack().AddTo((int)swBalloonTextContent_e.swBalloonTextCustom, p.BalloonLabel, (int)swBalloonTextContent_e.swBalloonTextCustom, "");

                        }
                        else
                        {
                            firstPoint.MakeStackedBalloon(stackedBalloonOpts);
                            var stack = firstPoint.GetBalloonStack();
                            ((Note)((object[])stack.Stack).Last()).SetText(p.BalloonLabel);
                        }
                    }
                    else
                    {
                        // Only standalone balloons are recorded for stacking, keyed by the leader
                        // point rather than the balloon's placed position.
                        p.AttachedBalloon = drawModel.Extension.InsertBOMBalloon2(balloonOpts);
                        p.AttachedBalloon.SetText(p.BalloonLabel);
                        insertedBalloons.Add((p.LeaderPt, p.AttachedBalloon));
                    }
                    balloonsInserted.Add(p.BalloonLabel);

                    swSketchMgr.AddToDB = false;
                }
                catch (Exception ex)
                {
                    // AddToDB is reset here too, since the exception skips the reset above.
                    swSketchMgr.AddToDB = false;
                    Log.Logger.Error("Could not insert Tube Entity Balloon: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Works like the tube balloon loop, but each balloon attaches to the reference point's
        /// extension line segment. Both loops share insertedBalloons, and reference balloons run
        /// first, so a tube balloon at the same spot joins a reference balloon's stack.
        /// </summary>
        private void InsertRefPointEntityBalloons()
        {
            List<string> balloonsInserted = new List<string>();
            foreach (RefAttachPoint p in refPointEntityBalloonPoints)
            {
                if (p.refPoint.BalloonLabel == "")
                {
                    Log.Logger.Warning("Balloon label is blank. Skipping...");
                    continue;
                }
                // Points whose line was not created have nothing to attach to.
                if (p.DatumLineSegment == null)
                {
                    Log.Logger.Warning("DatumLineSegment is null, can't attach balloon to it. Skipping...");
                    continue;
                }
                try
                {
                    drawModel.ClearSelection2(true);
                    swSketchMgr.AddToDB = true;


                    // Passing false with a fresh selection data object replaces any existing
                    // selection with just this segment.
                    var selectPt = selectionMgr.CreateSelectData();
                    var status = p.DatumLineSegment.Select4(false, selectPt);
                    if (status == false)
                    {
                        throw new Exception("Could not select datum line segment!, skipping balloon " + p.refPoint.BalloonLabel + " creation");
                    }



                    Log.Logger.Information($"Placing balloon at X:{Math.Round(p.LeaderPt.ArrayData[0] * 1000, 2)}mm, Y:{Math.Round(p.LeaderPt.ArrayData[1] * 1000, 2)}mm");




                    // If TrueView balloon with the same point already exists, add to that stack. 
                    var existing = insertedBalloons.Where(b => PointsCloseEnoughToStack(b.Item1, p.LeaderPt));
                    if (existing.Any())
                    {
                        Log.Logger.Information("Point already existing, stacking...");
                        var firstPoint = existing.First().Item2;
                        if (firstPoint.IsStackedBalloon())
                        {
                            firstPoint.GetBalloonStack().AddTo((int)swBalloonTextContent_e.swBalloonTextCustom, p.refPoint.BalloonLabel, (int)swBalloonTextContent_e.swBalloonTextCustom, "");

                        }
                        else
                        {
                            firstPoint.MakeStackedBalloon(stackedBalloonOpts);
                            var stack = firstPoint.GetBalloonStack();
                            ((Note)((object[])stack.Stack).Last()).SetText(p.refPoint.BalloonLabel);
                        }
                    }
                    else
                    {
                        p.AttachedBalloon = drawModel.Extension.InsertBOMBalloon2(balloonOpts);
                        p.AttachedBalloon.SetText(p.refPoint.BalloonLabel);
                        insertedBalloons.Add((p.LeaderPt, p.AttachedBalloon));
                    }
                    balloonsInserted.Add(p.refPoint.BalloonLabel);

                     swSketchMgr.AddToDB = false;
                }
                catch (Exception ex)
                {
                    swSketchMgr.AddToDB = false;
                    Log.Logger.Error("Could not insert Tube Entity Balloon: " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Draws a horizontal and a vertical line through the first datum tube entity, each
        /// spanning the full width or height of the view outline, and constrains them horizontal
        /// and vertical.
        /// </summary>
        void CreateDatumLines()
        {
            try
            {
                // Find the first tube entity which is a TrueView datum
                TubeEntity tubeDatumEntity = trueView.TubeEntities
                    .Where(x => x.IsDatum).FirstOrDefault();
                // A view without a datum entity gets no datum lines; this is logged as
                // information, not as an error.
                if (tubeDatumEntity == null)
                {
                    Log.Logger.Information("No datum lines defined found in SWTRANS file for TrueView '" + swView.Name + "', skipping datum lines for this view.");
                    return;
                }


                Point pt = Utils.ConvertToMeters(tubeDatumEntity.Position, tubeData.UnitSystem);
                Log.Logger.Information("Drawing datum lines at '" + swView.Name + "'");
                IMathPoint viewSketchPoint = dt.ModelPointToViewSketchSpace(new double[] { pt.X, pt.Y, pt.Z }, swView);
                // Draw a reference line (DATUM) for this feature
       
                drawModel.ClearSelection2(true);
                drawDoc.ActivateView(swView.Name);
                swView.GetSketch();
                swSketchMgr.AddToDB = true;


                // The outline is in sheet coordinates, so its corners are mapped into view space
                // to match the datum point. The horizontal line runs from the left corner's X to
                // the right corner's X at the datum point's Y, and the vertical line runs likewise
                // in Y.
                double[] outline = swView.GetOutline();
                var viewBottomLeft = dt.SheetPointToViewSpace(new double[] { outline[0], outline[1], 0 }, swView);
                var viewTopRight = dt.SheetPointToViewSpace(new double[] { outline[2], outline[3], 0 }, swView);
                // create datum lines across the view through the datum point, select each to constrain it
                ((SketchSegment)swSketchMgr.CreateLine(viewBottomLeft.ArrayData[0], viewSketchPoint.ArrayData[1], 0, viewTopRight.ArrayData[0], viewSketchPoint.ArrayData[1], 0)).Select(false);
                drawModel.SketchAddConstraints("sgHORIZONTAL2D");
                ((SketchSegment)swSketchMgr.CreateLine(viewSketchPoint.ArrayData[0], viewBottomLeft.ArrayData[1], 0, viewSketchPoint.ArrayData[0], viewTopRight.ArrayData[1], 0)).Select(false);
                drawModel.SketchAddConstraints("sgVERTICAL2D");

                swSketchMgr.AddToDB = false;

            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                swSketchMgr.AddToDB = false;
            }
        }

        /// <summary>
        /// Selects the view's 3DSketch feature by its full name and unblanks it so the tube path
        /// shows in the view. Errors are logged and annotation carries on.
        /// </summary>
        private void ShowCenterline()
        {
            try
            {
                Log.Logger.Information("Showing Trueview centerline path in view '" + swView.Name + "'...");
                var feat = vdf.FindFeatureInView(swView, "3DSketch");
                string featureName = vdf.GetFeatureFullName(feat, swView);
                drawModel.Extension.SelectByID2(featureName, "SKETCH", 0, 0, 0, false, 0, null, 0);

                drawModel.UnblankSketch();
                drawModel.ClearSelection2(true);
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Compares only X and Y, ignoring Z. Example: points 0.0006 apart in X and 0.0008 in Y are
        /// exactly 0.001 apart, which is not below the tolerance, so they are not stacked.
        /// </summary>
        bool PointsCloseEnoughToStack(IMathPoint point1, IMathPoint point2)
        {
            double dist = Math.Sqrt(Math.Pow((point1.ArrayData[0] - point2.ArrayData[0]), 2) +
                Math.Pow((point1.ArrayData[1] - point2.ArrayData[1]), 2)
                );
            return dist < pointOverlapTolerance;
        }
        /// <summary>
        /// Marks the extension line ends and the leader point of each reference point with sketch
        /// points in the given view. The sketch is editable only while they are drawn.
        /// </summary>
        private void debug_DrawAttachments(IView view)
        {
            drawModel.ClearSelection2(true);
            drawDoc.ActivateView(view.Name);
            foreach (var att in refPointEntityBalloonPoints)
            {
                {
                    Sketch s = view.GetSketch();
                    s.SetSketchEditable(true);
                    double[] startPt = att.StartPt.ArrayData;
                    double[] endPt = att.EndPt.ArrayData;
                    double[] leaderPt = att.LeaderPt.ArrayData;

                    drawModel.CreatePoint2(endPt[0], endPt[1], endPt[2]);
                    drawModel.CreatePoint2(startPt[0], startPt[1], startPt[2]);
                    drawModel.CreatePoint2(leaderPt[0], leaderPt[1], leaderPt[2]);


                    s.SetSketchEditable(false);
                }
            }
        }
    }
}
