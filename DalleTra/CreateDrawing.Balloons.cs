/*
 * Draws datum lines and balloons onto each view of a drawing from sketch point data, then
 * rearranges the balloons evenly along four lines set just outside each view's outline.
 * ProcessSketchPoints gathers the sketch data, labels part views and calls
 * CreateBalloonsAndDatumLines. That method visits each view, draws datum lines and balloons, and
 * hands the balloons and their sketch points, kept index-aligned, to RepositionBalloons.
 * Repositioning builds the four boundary lines and assigns each balloon to the line nearest its
 * sketch point. It then sorts each group by distance from the line's start and spaces the balloons
 * at equal intervals. Each method catches its own exceptions and logs them through Serilog; all
 * except the void CreateDatumLines report failure by returning false, null or -1.
 */
using CADSharpTools;
using Serilog;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleTra
{
    internal partial class CreateDrawing
    {
        /// <summary>
        /// Creates a numeric format string with the given number of decimal places.
        /// </summary>
        /// <param name="decimalPlaces"></param>
        /// <returns></returns>
        private static string CreateStringFormat(int decimalPlaces)
        {
            try
            {
                string zerosFormat = "0";
                string zeros = zerosFormat;

                // The seed already holds one zero, so the loop adds decimalPlaces − 1 more. For 3
                // it runs with length 1 and 2, giving "000" and the result "{0:0.000}". Any value
                // of 1 or below skips the loop and yields "{0:0.0}".
                for (int length = 1; length < decimalPlaces; length++)
                {
                    zeros += zerosFormat;
                }
                // The result is a composite format string with one placeholder; the zeros after
                // the point force that many digits, so 2.5 formatted with "{0:0.000}" prints
                // 2.500.
                return "{0:0." + zeros + "}";
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Iterate through sketch points to get the balloon display text.
        /// </summary>
        /// <param name="drawModel"></param>
        /// <param name="activeModel"></param>
        /// <returns></returns>
        private static bool ProcessSketchPoints(SldWorks swApp, ModelDoc2 activeModel, ModelDoc2 drawModel, dynamic tubeData, bool outputAssembly)
        {
            try
            {
                // Sketch data is read from the model document, not the drawing. A null result
                // leaves the drawing without labels, balloons or datum lines.
                List<SketchData> sketchDatas = GetSketchDataFromModel(swApp, activeModel, tubeData, outputAssembly);
                if (sketchDatas == null)
                {
                    return false;
                }

                //Label the views in the drawing
                // Blockup labels measure the bodies of a part model, so an assembly's views get none.
                if (!outputAssembly)
                {
                    BusinessLogic.BlockupLabelling blockupLabelling = new BusinessLogic.BlockupLabelling(swApp, drawModel, activeModel, tubeData);
                    blockupLabelling.LabelViews();
                }
                
                //Create balloons and datum lines
                if (!CreateBalloonsAndDatumLines(swApp, activeModel, drawModel, sketchDatas))
                {
                    // Labels already placed by the blockup step stay in the drawing even when this
                    // step reports failure.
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

        public static bool CreateBalloonsAndDatumLines(SldWorks swApp, ModelDoc2 activeModel, ModelDoc2 drawModel, List<SketchData> sketchDatas)
        {
            try
            {
                //Create Balloons and Datum Lines
                DrawingDoc drawingDoc = (DrawingDoc)drawModel;
                // In the SolidWorks API the first view returned is the sheet itself, so the walk
                // starts at the next one and covers the model views placed on that sheet.
                View view = drawingDoc.GetFirstView();
                view = view.GetNextView();
                
                while (view != null)
                {
                    //Get all blockup label information
                    List<Note> balloonNotes = new List<Note>();
                    // Holds the datum line coordinates already drawn in this view. The list is new
                    // for each view, so duplicates are only suppressed within one view.
                    List<double> datumLinePosition = new List<double>();
                    // sketchPoints and balloonNotes grow together and stay index-aligned: entry i
                    // of each belongs to the same balloon, which the later grouping step relies
                    // on.
                    List<SketchPoint> sketchPoints = new List<SketchPoint>();

                    // A null result means the view has no matching sketch data; that view gets
                    // nothing and the loop moves on.
                    var viewPointData = PrepareViewPointData(swApp, drawModel, view, sketchDatas);
                    if (viewPointData != null)
                    {
                        // The outline is read once and shared by the datum lines, which span it,
                        // and by the boundary lines that the balloons are moved to.
                        double[] viewOutline = view.GetOutline();

                        Log.Logger.Information("Creating balloons and datum lines in view '" + view.Name + "'...");

                        for (int ind = 0; ind < viewPointData.Count; ind++)
                        {
                            // A point can be both a datum and ballooned; its datum lines are drawn
                            // before its balloon.
                            if (viewPointData[ind].IsDatum)
                            {
                                CreateDatumLines(swApp, drawModel, view, viewPointData[ind].SketchPoint, viewPointData[ind].SketchPointName, viewOutline, ref datumLinePosition);
                            }

                            // Only the first label is tested. A null or empty first entry means no
                            // balloon, whatever the later entries hold.
                            if (!string.IsNullOrEmpty(viewPointData[ind].BalloonLabels[0]))
                            {
                                Note balloonNote = CreateBalloon(drawModel, view, viewPointData[ind].SketchPoint, viewPointData[ind].BalloonLabels, viewPointData[ind].SketchPointName);
                                // A balloon that could not be created is dropped together with its
                                // sketch point, which keeps the two lists aligned.
                                if (balloonNote != null)
                                {
                                    sketchPoints.Add(viewPointData[ind].SketchPoint);
                                    balloonNotes.Add(balloonNote);
                                }
                            }
                        }
                        //Reposition the balloons
                        RepositionBalloons(swApp, drawModel, view, viewOutline, sketchPoints, balloonNotes);
                    }

                    //Find next drawing view
                    view = view.GetNextView();
                }

                // Returns true even when a view yields no data or its repositioning fails; only an
                // exception gives false.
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
        /// Repositions all balloons in the balloon list.
        /// </summary>
        /// <returns></returns>
        private static bool RepositionBalloons(SldWorks swApp, ModelDoc2 drawModel, View view, double[] viewOutline, List<SketchPoint> sketchPoints, List<Note> balloonNotes)
        {
            try
            {
                Log.Logger.Information("Repositioning balloons in view '" + view.Name + "'...");

                //Create dummy magnetic line
                List<DummyMagneticLine> dummyLines = GetDummyLines(swApp, drawModel, view, viewOutline);
                // Null comes back only from an exception, because the four lines are always built.
                // The balloons then stay where CreateBalloon put them.
                if (dummyLines == null)
                {
                    return false;
                }

                //Create balloon positioning lists
                List<Tuple<DummyMagneticLine, List<Note>>> dummyMagneticLineNoteList = GetBalloonListWithRespectToMagneticLine(swApp, drawModel, view, dummyLines, sketchPoints, balloonNotes);
                // Null here also covers a view with no balloons, because an empty grouping is
                // reported as failure.
                if (dummyMagneticLineNoteList == null)
                {
                    return false;
                }                
                              
                //With each special sorted list of balloons, reposition each balloon to have even spacing
                for (int dummyLineIndex = 0; dummyLineIndex < dummyMagneticLineNoteList.Count; dummyLineIndex++)
                {
                    // Each entry pairs one boundary line with every balloon assigned to it.
                    DummyMagneticLine dummyMagneticLine = dummyMagneticLineNoteList[dummyLineIndex].Item1;
                    List<Note> notes = dummyMagneticLineNoteList[dummyLineIndex].Item2;

                    //Sort the note list with respect to distance from the point of the magnetic line
                    List<Tuple<Note, double>> sortedNotes = SortNotesFromDummyMagneticLineStartingPoint(swApp, drawModel, view, dummyMagneticLine, notes);
                    // Null means none of the group's notes could be ordered, for example when all
                    // of them sit exactly on the line's start coordinate. That group keeps its
                    // current positions.
                    if (sortedNotes != null)
                    {
                        //Get block stack layout position
                        double balloonStackPositionFactor = dummyMagneticLine.Length / (sortedNotes.Count + 1);
                        for (int noteIndex = 0; noteIndex < sortedNotes.Count; noteIndex++)
                        {
                            // noteIndex + 1 skips the start point itself. The note nearest the
                            // start coordinate takes the first slot, so the notes keep their order
                            // along the line.
                            double balloonPosition = (noteIndex + 1) * balloonStackPositionFactor;
                            Note balloonNote = sortedNotes[noteIndex].Item1;

                            //Change the stack direction
                            ChangeBalloonStack(swApp, drawModel, view, dummyMagneticLine, balloonNote);

                            //Set the balloon
                            RepositionBalloonNote(swApp, drawModel, view, dummyMagneticLine, balloonNote, balloonPosition);
                        }
                    }
                }
                // Failures inside ChangeBalloonStack or RepositionBalloonNote are logged there;
                // they neither stop the remaining balloons nor change this result.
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
        /// Repositions the balloon position to be along the dummy magnetic line.
        /// </summary>
        /// <param name="swApp"></param>
        /// <param name="drawModel"></param>
        /// <param name="view"></param>
        /// <param name="dummyMagneticLine"></param>
        /// <param name="balloonNote"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        private static bool RepositionBalloonNote(SldWorks swApp, ModelDoc2 drawModel, View view, DummyMagneticLine dummyMagneticLine, Note balloonNote, double position)
        {
            double[] balloonPosition = new double[3];
            try
            {
                // Balloons are placed on the sheet plane, so Z is always zero.
                balloonPosition[2] = 0;

                // Left and right lines are vertical, so the offset runs along Y from the line's
                // lower start point. Down and up lines are horizontal, so it runs along X from
                // their left end. Example: a left line starting at (0.09, 0.09) with position 0.03
                // puts the balloon at (0.09, 0.12).
                if (dummyMagneticLine.StackDirection.Equals(swStackedBalloonDirection_e.swStackedBalloonDir_Left) ||
                    dummyMagneticLine.StackDirection.Equals(swStackedBalloonDirection_e.swStackedBalloonDir_Right))
                {
                    balloonPosition[0] = dummyMagneticLine.StartPoint[0];
                    balloonPosition[1] = dummyMagneticLine.StartPoint[1] + position;
                }
                else
                {
                    balloonPosition[0] = dummyMagneticLine.StartPoint[0] + position;
                    balloonPosition[1] = dummyMagneticLine.StartPoint[1];
                }
             
                // A false return from SetPosition counts as failure and is logged with the balloon
                // text and view name.
                if (!balloonNote.GetAnnotation().SetPosition(balloonPosition[0], balloonPosition[1], balloonPosition[2]))
                {
                    Log.Logger.Warning("ERROR: Failed to set position of balloon '" + balloonNote.GetText() + "' in view '" + view.Name + "'.");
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

        /// <summary>
        /// Switch the balloon stack layout to point toward the balloon magnetic line.
        /// </summary>
        /// <param name="swApp"></param>
        /// <param name="drawModel"></param>
        /// <param name="view"></param>
        /// <param name="dummyMagneticLine"></param>
        /// <param name="balloonNote"></param>
        /// <returns></returns>
        private static bool ChangeBalloonStack(SldWorks swApp, ModelDoc2 drawModel, View view, DummyMagneticLine dummyMagneticLine, Note balloonNote)
        {
            // Declared outside the try so the finally block can release it on every path out of
            // the method.
            BalloonStack balloonStack = null;

            try
            {
                // Only stacked balloons have a stack direction. A single balloon is left unchanged
                // and still counts as success.
                if (balloonNote.IsStackedBalloon())
                {
                    balloonStack = (BalloonStack)balloonNote.GetBalloonStack();
                    if (balloonStack != null)
                    {
                        // The stack is turned to match the line it sits on. For example, a balloon
                        // on the left line, which lies left of the view, stacks leftward, away
                        // from the view.
                        balloonStack.Direction = (int)dummyMagneticLine.StackDirection;
                    }
                }
                
                return true;
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return false;
            }
            finally
            {
                //Clean memory
                if (balloonStack != null && System.Runtime.InteropServices.Marshal.IsComObject(balloonStack))
                {
                    // Releases the COM reference and forces collection so the runtime wrapper does
                    // not keep the SolidWorks object alive between balloons. Without COM (as under
                    // Mono) there is no reference to release.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(balloonStack);
                    GC.Collect();
                }
                // These calls run on every call, even when nothing was released. The second
                // collect picks up objects whose finalizers ran during the first wait.
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        private static List<Tuple<Note, double>> SortNotesFromDummyMagneticLineStartingPoint(SldWorks swApp, ModelDoc2 drawModel, View view, DummyMagneticLine dummyMagneticLine, List<Note> notes)
        {
            List<Tuple<Note, double>> sortedNotes = new List<Tuple<Note, double>>();

            try
            {
                for (int ind=0; ind< notes.Count; ind++)
                {
                    Annotation annotation = (Annotation)notes[ind].GetAnnotation();
                    double[] notePosition = (double[])annotation.GetPosition();
                    double[] magneticLinePosition = dummyMagneticLine.StartPoint;

                    double notePositionDir = 0;
                    double magneticLinePositionDir = 0;
                    // The coordinate compared is the one the line runs along: Y for the vertical
                    // left and right lines, X for the horizontal down and up lines.
                    if (dummyMagneticLine.StackDirection.Equals(swStackedBalloonDirection_e.swStackedBalloonDir_Left) ||
                        dummyMagneticLine.StackDirection.Equals(swStackedBalloonDirection_e.swStackedBalloonDir_Right))
                    {
                        notePositionDir = notePosition[1];
                        magneticLinePositionDir = magneticLinePosition[1];
                    }
                    else
                    {
                        notePositionDir = notePosition[0];
                        magneticLinePositionDir = magneticLinePosition[0];
                    }

                    // Rounding to 8 places absorbs floating-point noise before the zero test.
                    // Example: a start Y of 0.09 and notes at Y 0.15 and 0.12 give distances 0.06
                    // and 0.03, so the second note is placed first.
                    double distance = Math.Abs(Math.Round((magneticLinePositionDir - notePositionDir), 8));
                    // A note exactly level with the start coordinate is left out of the result and
                    // is therefore never moved.
                    if (distance > 0)
                    {
                        sortedNotes.Add(new Tuple<Note, double>(notes[ind], distance));
                    }                                      
                }

                // An empty result, including one from an empty input list, is reported as failure,
                // and the caller skips this group.
                if (sortedNotes.Count == 0)
                {
                    Log.Logger.Warning("ERROR: Failed to sort balloons in view '" + view.Name + "'.");
                    return null;
                }

                //Sort note positions in ascending order
                sortedNotes = sortedNotes.OrderBy(note => note.Item2).ToList();
                
                return sortedNotes;
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return null;
            }
        }

        private static List<Tuple<DummyMagneticLine, List<Note>>> GetBalloonListWithRespectToMagneticLine(SldWorks swApp, ModelDoc2 drawModel, View view, List<DummyMagneticLine> dummyLines, List<SketchPoint> sketchPoints, List<Note> balloonNotes)
        {
            List<Tuple<DummyMagneticLine, List<Note>>> dummyMagneticLineNoteList = new List<Tuple<DummyMagneticLine, List<Note>>>();
            
            try
            {
                //Create balloon positioning lists
                for (int sketchIndex = 0; sketchIndex < sketchPoints.Count; sketchIndex++)
                {
                    int lineIndex = FindDummyLineIndex(swApp, drawModel, view, sketchPoints[sketchIndex], dummyLines);
                    //Default to left line
                    if (lineIndex < 0)
                    {
                        // FindDummyLineIndex returns -1 only after an exception; falling back to
                        // index 0 sends that balloon to the left line.
                        lineIndex = 0;
                    }                    

                    // Groups are keyed by stack direction, and each of the four lines has its own
                    // direction, so this gives one group per line.
                    int positionIndex = dummyMagneticLineNoteList.FindIndex(dummyLine => dummyLine.Item1.StackDirection == dummyLines[lineIndex].StackDirection);
                    if (positionIndex < 0)
                    {
                        List<Note> notes = new List<Note>();                        
                        // balloonNotes[sketchIndex] is the balloon made for
                        // sketchPoints[sketchIndex]. The two lists must match in length and order,
                        // or balloons go to the wrong line or the index runs out of range.
                        notes.Add(balloonNotes[sketchIndex]);

                        dummyMagneticLineNoteList.Add(new Tuple<DummyMagneticLine, List<Note>>(dummyLines[lineIndex], notes));
                    }
                    else
                    {                        
                        // Removing and re-adding moves the group to the end of the list, so groups
                        // end up ordered by their latest addition. For points assigned left,
                        // right, left, the result is right [n1] then left [n0, n2]. The note list
                        // inside the Tuple is extended in place.
                        var dummyMagneticList = dummyMagneticLineNoteList[positionIndex];
                        dummyMagneticLineNoteList.Remove(dummyMagneticList);

                        dummyMagneticList.Item2.Add(balloonNotes[sketchIndex]);
                        dummyMagneticLineNoteList.Add(dummyMagneticList);                         
                    }                    
                }

                // An empty sketch point list leaves no groups; this is logged and returned as
                // null.
                if (dummyMagneticLineNoteList.Count == 0)
                {
                    Log.Logger.Warning("ERROR: Failed to get balloon position data in view '" + view.Name + "'.");
                    return null;
                }

                return dummyMagneticLineNoteList;
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Finds the closest dummy magnetic line to the skethpoint of a blockup balloon.
        /// </summary>
        /// <param name="swApp"></param>
        /// <param name="drawModel"></param>
        /// <param name="view"></param>
        /// <param name="viewSketchPoint"></param>
        /// <returns></returns>
        private static int FindDummyLineIndex(SldWorks swApp, ModelDoc2 drawModel, View view, SketchPoint viewSketchPoint, List<DummyMagneticLine> dummyLines)
        {            
            // Starts at index 0 so that a point which is zero distance from every line, or which
            // has no data, ends on the left line.
            int lineIndex = 0;
            // -1 marks that no candidate distance has been stored yet.
            double distanceToLine = -1;

            try
            {
                //Get sketch point position data
                double[] point = GetSketchPointDataWithRespectToView(swApp, drawModel, view, viewSketchPoint);
                // A point that cannot be mapped into the view goes to the left line instead of
                // failing the grouping.
                if (point == null)
                {
                    //Default to the left line
                    return 0;
                }

                for (int ind = 0; ind< dummyLines.Count; ind++)
                {
                    double[] line_p1 = dummyLines[ind].StartPoint;
                    double[] line_p2 = dummyLines[ind].EndPoint;

                    double deltaX = line_p2[0] - line_p1[0];
                    double deltaY = line_p2[1] - line_p1[1];
                    double lineLength = dummyLines[ind].Length;

                    // Gives the perpendicular distance from the point to the infinite line through
                    // both ends: |Δy·x − Δx·y + x2·y1 − y2·x1| divided by the length. Example: for
                    // the left line from (0.09, 0.09) to (0.09, 0.21) and a point at (0.15, 0.12),
                    // the result is |0.018 + 0.0081 − 0.0189| / 0.12 = 0.06. Because the line is
                    // treated as infinite, a point past a line's end is measured to its extension.
                    double distance = Math.Round((Math.Abs(deltaY * point[0] - deltaX * point[1] + line_p2[0] * line_p1[1] - line_p2[1] * line_p1[0]) / lineLength), 8);

                    // A zero distance, meaning the point lies exactly on a line, is ignored, so
                    // that line cannot be picked for it.
                    if (distance > 0)
                    {
                        // Strict less-than keeps the earlier line on a tie, and lines are checked
                        // in the order left, right, down, up.
                        if (distanceToLine == -1 || distance < distanceToLine)
                        {
                            distanceToLine = distance;
                            lineIndex = ind;
                        }
                    }                                                           
                }

                return lineIndex;
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                // The -1 makes GetBalloonListWithRespectToMagneticLine fall back to the left line.
                return -1;
            }
        }

        /// <summary>
        /// Gets 4 dummy magnetic lines that surround the drawing view.
        /// </summary>
        /// <param name="swApp"></param>
        /// <param name="drawModel"></param>
        /// <param name="view"></param>
        /// <param name="viewOutline"></param>
        /// <returns></returns>
        private static List<DummyMagneticLine> GetDummyLines(SldWorks swApp, ModelDoc2 drawModel, View view, double[] viewOutline)
        {
            double lineLength = -1;
            double[] p1 = new double[3];
            double[] p2 = new double[3];
            List<DummyMagneticLine> dummyMagneticLines = new List<DummyMagneticLine>();

            try
            {
                //LeftLine
                p1[2] = 0;
                p2[2] = 0;
                // viewOutline holds xmin, ymin, xmax and ymax of the view. Each line sits
                // DummyLineOffset outside one side and reaches the same offset past both corners.
                // Example: outline (0.1, 0.1, 0.3, 0.2) with offset 0.01 gives a left line from
                // (0.09, 0.09) to (0.09, 0.21), length 0.12.
                p1[0] = viewOutline[0] - Constants.DummyLineOffset;
                p1[1] = viewOutline[1] - Constants.DummyLineOffset;
                p2[0] = viewOutline[0] - Constants.DummyLineOffset;
                p2[1] = viewOutline[3] + Constants.DummyLineOffset;
                // The length is rounded to 8 places like the other distances. RepositionBalloons
                // divides it to space the balloons, and FindDummyLineIndex divides by it.
                lineLength = Math.Round(CTMath.GetDistanceBetweenTwoPoints(new CTMath.CTPoint(p1), new CTMath.CTPoint(p2)), 8);

                DummyMagneticLine magneticLine = new DummyMagneticLine() { StartPoint = p1, EndPoint = p2, Length = lineLength, StackDirection = swStackedBalloonDirection_e.swStackedBalloonDir_Left };
                dummyMagneticLines.Add(magneticLine);

                //RightLine
                p1 = new double[3];
                p1[2] = 0;
                p2 = new double[3];
                p2[2] = 0;
                // The right line mirrors the left one at xmax + offset and also runs bottom to
                // top, so its start point is the lower end.
                p1[0] = viewOutline[2] + Constants.DummyLineOffset;
                p1[1] = viewOutline[1] - Constants.DummyLineOffset;
                p2[0] = viewOutline[2] + Constants.DummyLineOffset;
                p2[1] = viewOutline[3] + Constants.DummyLineOffset;
                lineLength = Math.Round(CTMath.GetDistanceBetweenTwoPoints(new CTMath.CTPoint(p1), new CTMath.CTPoint(p2)), 8);

                magneticLine = new DummyMagneticLine() { StartPoint = p1, EndPoint = p2, Length = lineLength, StackDirection = swStackedBalloonDirection_e.swStackedBalloonDir_Right };
                dummyMagneticLines.Add(magneticLine);

                //DownLine
                p1 = new double[3];
                p1[2] = 0;
                p2 = new double[3];
                p2[2] = 0;
                // The down and up lines run left to right from their left end, so positions along
                // them grow in X.
                p1[0] = viewOutline[0] - Constants.DummyLineOffset;
                p1[1] = viewOutline[1] - Constants.DummyLineOffset;
                p2[0] = viewOutline[2] + Constants.DummyLineOffset;
                p2[1] = viewOutline[1] - Constants.DummyLineOffset;
                lineLength = Math.Round(CTMath.GetDistanceBetweenTwoPoints(new CTMath.CTPoint(p1), new CTMath.CTPoint(p2)), 8);

                magneticLine = new DummyMagneticLine() { StartPoint = p1, EndPoint = p2, Length = lineLength, StackDirection = swStackedBalloonDirection_e.swStackedBalloonDir_Down };
                dummyMagneticLines.Add(magneticLine);

                //UpLine
                p1 = new double[3];
                p1[2] = 0;
                p2 = new double[3];
                p2[2] = 0;
                p1[0] = viewOutline[0] - Constants.DummyLineOffset;
                p1[1] = viewOutline[3] + Constants.DummyLineOffset;
                p2[0] = viewOutline[2] + Constants.DummyLineOffset;
                p2[1] = viewOutline[3] + Constants.DummyLineOffset;
                lineLength = Math.Round(CTMath.GetDistanceBetweenTwoPoints(new CTMath.CTPoint(p1), new CTMath.CTPoint(p2)), 8);

                magneticLine = new DummyMagneticLine() { StartPoint = p1, EndPoint = p2, Length = lineLength, StackDirection = swStackedBalloonDirection_e.swStackedBalloonDir_Up };
                dummyMagneticLines.Add(magneticLine);

                if (dummyMagneticLines.Count == 0)
                {
                    Log.Logger.Warning("ERROR: Failed to get balloon location data in view '" + view.Name + "'.");
                    return null;
                }

                return dummyMagneticLines;
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Create datum lines in the drawing view.
        /// </summary>
        /// <param name="swApp"></param>
        /// <param name="drawModel"></param>
        /// <param name="view"></param>
        /// <param name="sketchPoint"></param>
        /// <param name="viewOutline"></param>
        private static void CreateDatumLines(SldWorks swApp, ModelDoc2 drawModel, View view, SketchPoint sketchPoint, string sketchPointName, double[] viewOutline, ref List<double> datumLinePosition)
        {
            double[] start = new double[3];
            double[] end = new double[3];
         
            try
            {
                //Get sketch point position data
                double[] point = GetSketchPointDataWithRespectToView(swApp, drawModel, view, sketchPoint);
                // Z is cleared because the lines are drawn on the sheet plane.
                point[2] = 0;

                // Positions are compared after rounding to 8 places, so points that differ only by
                // floating-point noise share one line. The same list stores Y values of horizontal
                // lines and X values of vertical lines.
                if (!datumLinePosition.Any(datumPoint => datumPoint == Math.Round(point[1], 8)))
                {
                    datumLinePosition.Add(Math.Round(point[1], 8));

                    //Create the first datum line directed in the x-axis
                    start[0] = viewOutline[0];
                    start[1] = point[1];
                    start[2] = 0;
                    end[0] = viewOutline[2];
                    end[1] = point[1];
                    end[2] = 0;
                    CreateDatumLine(swApp, drawModel, view, start, end, sketchPointName);
                }

                if (!datumLinePosition.Any(datumPoint => datumPoint == Math.Round(point[0], 8)))
                {
                    datumLinePosition.Add(Math.Round(point[0], 8));

                    //Create the second datum line directed in the y-axis
                    start[0] = point[0];
                    start[1] = viewOutline[1];
                    start[2] = 0;
                    end[0] = point[0];
                    end[1] = viewOutline[3];
                    end[2] = 0;
                    CreateDatumLine(swApp, drawModel, view, start, end, sketchPointName);
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                // Errors are only logged; the method returns nothing, so the caller goes on to the
                // balloon for the same point.
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
            }
        }
    }
}
