using Serilog;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleTra
{
    public class TubeModeler
    {
        #region "Class methods"
        private const double _tolerance = 0.0001;

        public SldWorks SwApp { get; set; }

        public ModelDoc2 SwModel { get; set; }

        /// <summary>
        /// Initializes the main SOLIDWORKS instance and returns true upon successful instantiation.
        /// </summary>
        /// <returns></returns>
        public Task<bool> Init()
        {
            return Task.Run(async () =>
            {
                try
                {
                    Log.Logger.Information("Instantiating SOLIDWORKS. This process may take a moment. Please wait...");
                    SwApp = await GetSOLIDWORKSAsync();
                    if (SwApp != null)
                    {
                        SwApp.Visible = true;
                        // Every open part, drawing and assembly is saved silently and closed
                        // before any work starts. Any exception during this step is swallowed, so
                        // Init still reports success.
                        SaveAndCloseAll();
                        return true;
                    }
                    else
                    {
                        Log.Logger.Warning("ERROR: Unable to launch SOLIDWORKS. Please try again...");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    Log.Logger.Error("Unhandled exception. " + ex.Message);
                    return false;
                }
            });
        }

        /// <summary>
        /// Saves and closes all open documents.
        /// </summary>
        private void SaveAndCloseAll()
        {
            try
            {
                int longstatus = 0;
                int longwarnings = 0;
                var documents = SwApp.GetDocuments();
                // GetDocuments returns null rather than an empty array when nothing is open.
                if (documents == null) // If there are no open documents
                {
                    return;
                }
                foreach (ModelDoc2 doc in documents)
                {
                    switch (doc.GetType())
                    {
                        case (int)swDocumentTypes_e.swDocPART:
                        case (int)swDocumentTypes_e.swDocDRAWING:
                        case (int)swDocumentTypes_e.swDocASSEMBLY: // Save and close open parts, drawings, and assemblies
                            doc.Save3((int)swSaveAsOptions_e.swSaveAsOptions_Silent,
                                ref longstatus,
                                ref longwarnings);
                            SwApp.CloseDoc(doc.GetTitle());
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns a running instance of SOLIDWORKS.
        /// </summary>
        /// <returns></returns>
        public Task<SldWorks> GetSOLIDWORKSAsync()
        {
            // The interop's SldWorks coclass starts the SOLIDWORKS application object. It runs on
            // the thread pool because startup can take a while.
            return Task.Run(() => { return new SldWorks(); });
        }

        /// <summary>
        /// Creates an extruded cut using the selected face as a sketch plane and pushes the face by the value of the offset parameter.  This is used for post-processing offset ends when creating a tube.
        /// </summary>
        /// <param name="face">The face of the tube to be modified.</param>
        /// <param name="offset">The push distance measured in meters.</param>
        private void ApplyOffset(Face2 face, double offset)
        {
            ((Entity)face).Select4(false, null);
            SwModel.SketchManager.InsertSketch(true);
            SwModel.ClearSelection2(true);
            // Converting the face's own edges gives a sketch that matches the end outline. For a
            // shelled tube that includes the inner edges, so the extrusion or cut follows the wall
            // ring.
            foreach (dynamic edge in face.GetEdges())
            {
                ((Entity)edge).Select4(true, null);
            }

            SwModel.SketchManager.SketchUseEdge2(true);
            SwModel.ClearSelection2(true);
            // The magnitude of a negative offset is the cut depth. A zero offset would reach the
            // cut branch with depth zero, so callers skip zero.
            if (offset > 0) // If it's a boss operation
            {
                SwModel.FeatureManager.FeatureExtrusion2(true,
                    false,
                    false,
                    (int)swEndConditions_e.swEndCondBlind,
                    (int)swEndConditions_e.swEndCondBlind,
                    offset,
                    0,
                    false,
                    false,
                    false,
                    false,
                    0,
                    0,
                    false,
                    false,
                    false,
                    false,
                    true,
                    true,
                    true,
                    (int)swStartConditions_e.swStartSketchPlane,
                    0,
                    false);
            }
            else // Else it's a cut operation
            {
                SwModel.FeatureManager.FeatureCut3(true,
                            false,
                            false,
                            (int)swEndConditions_e.swEndCondBlind,
                            (int)swEndConditions_e.swEndCondBlind,
                            Math.Abs(offset),
                            0,
                            false,
                            false,
                            false,
                            false,
                            0,
                            0,
                            false,
                            false,
                            false,
                            false,
                            false,
                            true,
                            true,
                            true,
                            true,
                            false,
                            (int)swStartConditions_e.swStartSketchPlane,
                            0,
                            false);
            }
        }
        #endregion

        #region "TubeData Driven Tube Generation"
        /// <summary>
        /// Creates a tube within an existing document using tube configuration data.
        /// </summary>
        /// <param name="tubeData">TubeData configuration object.</param>
        /// <param name="swModel">Pointer to an existing SOLIDWORKS document.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public bool CreateTube(TubeData tubeData, ModelDoc2 swModel)
        {
            if (tubeData == null) // Check for empty data object
            {
                Log.Logger.Warning("ERROR: Empty data.");
                return false;
            }
            IFeature swFeat = null;
            try
            {
                // The helpers below build on SwModel, so it is set to the given document.
                SwModel = swModel;
                // Redraw is suspended while the features are built. The finally block restores it
                // on every exit path, including the early returns.
                swModel.IActiveView.EnableGraphicsUpdate = false;
                if (!SetupUnits(tubeData.UnitSystem)) // Setup unit system
                {
                    Log.Logger.Warning("ERROR: Failed to setup unit system.");
                    return false;
                }
                SketchLine mountEnd = null;
                IFeature path = GeneratePath(tubeData.Entities, tubeData.UnitSystem, ref mountEnd, tubeData.ExportPoints, tubeData.FixPoints, tubeData.FixGeometry); // Generate path
                if (path == null)
                {
                    Log.Logger.Warning("ERROR: Failed to generate a path.");
                    return false;
                }
                // mountEnd is set by GeneratePath whenever a path with at least one segment is
                // returned. The first entity also supplies the profile shape for the whole tube.
                IFeature profile = GenerateProfile(mountEnd.GetStartPoint2(), mountEnd as SketchSegment, tubeData.Entities[0], tubeData.UnitSystem); // Generate Profile
                if (profile == null)
                {
                    Log.Logger.Warning("ERROR: Failed to generate a profile.");
                    return false;
                }

                swFeat = GenerateTube(path, profile); // Generate tube
                if (swFeat == null)
                {
                    Log.Logger.Warning("ERROR: Failed to generate a tube.");
                    return false;
                }

                Face2[] stopFaces = GetStopFaces(swFeat, new Point[] { tubeData.Entities[0].Position, tubeData.Entities[tubeData.Entities.Length - 1].Position }, tubeData.UnitSystem); // Get faces for end stops
                if (stopFaces == null)
                {
                    return false;
                }

                // The shell removes the matched stop faces, so it opens the tube ends and hollows
                // it to the wall thickness. Zero or negative thickness leaves a solid sweep.
                if (tubeData.WallThickness > 0) // Check for shell
                {
                    swFeat = CreateShell(tubeData.WallThickness, stopFaces, tubeData.UnitSystem);
                    if (swFeat == null)
                    {
                        return false;
                    }
                }

                // Offsets run after the shell, so a lengthened end extends the hollow wall outline
                // instead of a solid cap. A positive offset adds material, a negative one cuts it,
                // and zero skips the step.
                if (tubeData.OffsetEnd1 != 0) // Apply end offsets
                {
                    ApplyOffset(stopFaces[0], Utils.ConvertToMeters(tubeData.OffsetEnd1, tubeData.UnitSystem));
                }
                if (tubeData.OffsetEnd2 != 0)
                {
                    ApplyOffset(stopFaces[1], Utils.ConvertToMeters(tubeData.OffsetEnd2, tubeData.UnitSystem));
                }
                swModel.EditRebuild3();
                SetModelView();
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (swModel != null)
                {

                    swModel.IActiveView.EnableGraphicsUpdate = true;
                }
            }
            if (swFeat != null)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region "Console-Driven Tube Generation"
        /// <summary>
        /// Creates a tube from TubeData using a new part template.
        /// </summary>
        /// <param name="tubeData">TubeData configuration object.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public bool CreateTube(TubeData tubeData)
        {
            if (tubeData == null) // Check for empty data object
            {
                Log.Logger.Warning("ERROR: Empty data.");
                return false;
            }
            IFeature swFeat = null;
            try
            {
                // A part is created from the user's default part template, and that new part
                // becomes SwModel for every later step.
                if (!CreateNewDocument(swUserPreferenceStringValue_e.swDefaultTemplatePart)) // Create new document
                {
                    Log.Logger.Warning("ERROR: Failed to create new document.");
                    return false;
                }
                SwModel.IActiveView.EnableGraphicsUpdate = false;
                if (!SetupUnits(tubeData.UnitSystem)) // Setup unit system
                {
                    Log.Logger.Warning("ERROR: Failed to setup unit system.");
                    return false;
                }
                SketchLine mountEnd = null;
                IFeature path = GeneratePath(tubeData.Entities, tubeData.UnitSystem, ref mountEnd, tubeData.ExportPoints, tubeData.FixPoints, tubeData.FixGeometry); // Generate path
                if (path == null)
                {
                    Log.Logger.Warning("ERROR: Failed to generate a path.");
                    return false;
                }
                IFeature profile = GenerateProfile(mountEnd.GetStartPoint2(), mountEnd as SketchSegment, tubeData.Entities[0], tubeData.UnitSystem); // Generate Profile
                if (profile == null)
                {
                    Log.Logger.Warning("ERROR: Failed to generate a profile.");
                    return false;
                }

                swFeat = GenerateTube(path, profile); // Generate tube
                if (swFeat == null)
                {
                    Log.Logger.Warning("ERROR: Failed to generate a tube.");
                    return false;
                }

                Face2[] stopFaces = GetStopFaces(swFeat, new Point[] { tubeData.Entities[0].Position, tubeData.Entities[tubeData.Entities.Length - 1].Position}, tubeData.UnitSystem); // Get faces for end stops
                if (stopFaces == null)
                {
                    return false;
                }

                if (tubeData.WallThickness > 0) // Check for shell
                {
                    swFeat = CreateShell(tubeData.WallThickness, stopFaces, tubeData.UnitSystem);
                    if (swFeat == null)
                    {
                        return false;
                    }
                }

                if (tubeData.OffsetEnd1 != 0) // Apply end offsets
                {
                    ApplyOffset(stopFaces[0], Utils.ConvertToMeters(tubeData.OffsetEnd1, tubeData.UnitSystem));
                }
                if (tubeData.OffsetEnd2 != 0)
                {
                    ApplyOffset(stopFaces[1], Utils.ConvertToMeters(tubeData.OffsetEnd2, tubeData.UnitSystem));
                }
                SwModel.EditRebuild3();
                SetModelView();
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (SwModel != null)
                {

                    SwModel.IActiveView.EnableGraphicsUpdate = true;
                }
            }
            if (swFeat != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates a new SOLIDWORKS document based on a specified template.
        /// </summary>
        /// <param name="DefaultDocumentTemplateEnum">The prefered SOLIDWORKS document template enum specifier.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public bool CreateNewDocument(swUserPreferenceStringValue_e DefaultDocumentTemplateEnum)
        {
            try
            {
                string template = SwApp.GetUserPreferenceStringValue((int)DefaultDocumentTemplateEnum);
                if (string.IsNullOrEmpty(template))
                {
                    Log.Logger.Warning("ERROR: The default part template is not available.");
                    return false;
                }
                SwModel = SwApp.NewDocument(template, 0, 0, 0);
                if (SwModel == null)
                {
                    Log.Logger.Warning("ERROR: The default part template is not available.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the Unit Systems property of the active document from either Inch or Metric options.
        /// </summary>
        /// <param name="Choice">The inputted choice of unit systems.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public bool SetupUnits(UnitsSystem_e Choice)
        {
            swUnitSystem_e UnitSystem_EnumId = swUnitSystem_e.swUnitSystem_Custom;
            switch (Choice)
            {
                case UnitsSystem_e.Inches:
                    UnitSystem_EnumId = swUnitSystem_e.swUnitSystem_IPS;
                    break;
                case UnitsSystem_e.Millimeters:
                    UnitSystem_EnumId = swUnitSystem_e.swUnitSystem_MMGS;
                    break;
                default:
                    Log.Logger.Information("The unit systems choice cannot be parsed.");
                    return false;
            }
            // The code passes user preference 263 together with a swUnitSystem_e value as the
            // document's unit system.
            const int UserPreferenceValue = 263;
            bool UnitSystemSetStatus = SwModel.Extension.SetUserPreferenceInteger(UserPreferenceValue, 0, (int)UnitSystem_EnumId);
            if (!UnitSystemSetStatus)
            {
                Log.Logger.Information("The application was not able to set the system units for the model document entitled " + SwModel.GetTitle());
            }
            return UnitSystemSetStatus;
        }
        #endregion

        #region "Tube Generation"
        /// <summary>
        /// Generates a sketch path for a tube.
        /// </summary>
        /// <param name="entities">The set of point entities along the path, each with its bend radius.</param>
        /// <param name="unitSystem">The unit system in which the entities are expressed.</param>
        /// <param name="mountEnd">Receives the first line segment of the path.</param>
        /// <param name="exportPoints">Whether to add sketch points at each path point.</param>
        /// <param name="fixPoints">Whether to fix the exported sketch points.</param>
        /// <param name="fixGeometry">Whether to fix the path segments and their end points.</param>
        /// <returns>A IFeature pointer to the sketch.</returns>
        private IFeature GeneratePath(TubeEntity[] entities, UnitsSystem_e unitSystem, ref SketchLine mountEnd, bool exportPoints, bool fixPoints, bool fixGeometry)
        {
            var sketchManager = SwModel.SketchManager;
            sketchManager.Insert3DSketch(true);
            // AddToDB makes sketch entities go straight into the database without snapping or
            // inference. It is switched off again before the sketch is closed, so later
            // interactive sketching behaves as usual.
            sketchManager.AddToDB = true;
            var relManager = sketchManager.ActiveSketch.RelationManager;
            var sketchName = ((IFeature)sketchManager.ActiveSketch).Name;

            // Path entities must number at least two. With one entity or none, no line is drawn,
            // mountEnd stays null, and the caller's GetStartPoint2 throws into its catch.
            for (int i = 1; i <= entities.Length - 1; i++) // For each point entity in the set...
            {
                var prevPt = Utils.ConvertToMeters(entities[i - 1].Position, unitSystem);
                var currPt = Utils.ConvertToMeters(entities[i].Position, unitSystem);

                var skLine = (SketchLine)sketchManager.CreateLine(prevPt.X, prevPt.Y, prevPt.Z, currPt.X, currPt.Y, currPt.Z); // Create line segment connecting two points

                if (fixGeometry)
                {
                    relManager.AddRelation(new SketchLine[] { skLine }, (int)swConstraintType_e.swConstraintType_FIXED);
                    // With fixed geometry, only the two outer end points get a point relation of
                    // their own. Interior vertices are held by the fixed lines on either side.
                    if (i == 1)
                    {
                        relManager.AddRelation(new SketchPoint[] { skLine.GetStartPoint2() }, (int)swConstraintType_e.swConstraintType_FIXED);
                    }
                    if (i == entities.Length - 1)
                    {
                        relManager.AddRelation(new SketchPoint[] { skLine.GetEndPoint2() }, (int)swConstraintType_e.swConstraintType_FIXED);
                    }
                }
                if (i == 1) // Save the start line of the path for reference
                {
                    // The first segment is kept because the profile plane is built perpendicular
                    // to it at its start point. The sweep therefore starts at entities[0].
                    mountEnd = skLine;
                }
                // A fillet is placed at the shared corner of the previous and current segments,
                // using the bend radius of entities[i - 1]. For i == 1 that corner is the path
                // start, which has no previous segment, so the first entity's radius is never
                // used. The last entity's radius is never read either.
                var filletRadius = Utils.ConvertToMeters(entities[i - 1].BendRadius, unitSystem);
                if ((filletRadius != 0) && (i != 1)) // Apply fillet radius
                {
                    // Select the start point of the current path segment
                    skLine.IGetStartPoint2().Select4(false, null);
                    // The fillet trims both adjoining lines. A corner between colinear segments
                    // has nothing to round, so the fillet returns null and the whole path is
                    // abandoned.
                    if (sketchManager.CreateFillet(filletRadius, (int)swConstrainedCornerAction_e.swConstrainedCornerDeleteGeometry) == null)
                    {
                        Log.Logger.Warning("ERROR: Failed to create a bend radius. Make sure the input did not specify a bend radius between 2 colinear segments.");
                        return null;
                    }
                }
                if (exportPoints) // Export points to drawing
                {
                    // Each iteration exports the previous point, so the last entity's position
                    // never gets an exported point.
                    var skPoint = sketchManager.CreatePoint(prevPt.X, prevPt.Y, prevPt.Z);
                    if (fixPoints)
                    {
                        relManager.AddRelation(new SketchPoint[] { skPoint }, (int)swConstraintType_e.swConstraintType_FIXED);
                    }
                }
            }
            sketchManager.AddToDB = false;
            sketchManager.Insert3DSketch(true);
            var feat = SwModel.Extension.GetLastFeatureAdded();

            // Closing the sketch does not report failure directly. The last added feature is
            // compared by name (ignoring case) with the sketch opened above to confirm the sketch
            // was really created.
            if (string.Compare(feat.Name, sketchName, true) != 0)
            {
                Log.Logger.Warning("ERROR:Failed to create a sketch.");
                return null;
            }
            return feat;
        }

        /// <summary>
        /// Generates a profile sketch that will be swept along the tube path.
        /// </summary>
        /// <param name="refPt">The reference point which is used to constrain the profile.</param>
        /// <param name="refLine">The reference line which is used to constrain the profile.</param>
        /// <param name="entity">The tube entity holding the profile type, dimensions and rotation angle.</param>
        /// <param name="unitSystem">The unit system in which the dimensions are expressed.</param>
        /// <returns>An IFeature pointer to the profile sketch.</returns>
        private IFeature GenerateProfile(ISketchPoint refPt, ISketchSegment refLine, TubeEntity entity, UnitsSystem_e unitSystem)
        {
            if (!refPt.SelectByMark(false, 0))
            {
                Log.Logger.Warning("ERROR: Failed to select first reference entity.");
                return null;
            }
            if (!refLine.SelectByMark(true, 1))
            {
                Log.Logger.Warning("ERROR: Failed to select second reference entity.");
                return null;
            }

            // The plane passes through the path's start point and is perpendicular to the first
            // line. The profile then sits square to the path where the sweep begins. The marks 0
            // and 1 set during selection tell InsertRefPlane which reference is the point and
            // which is the line.
            IFeature skPlane = SwModel.FeatureManager.InsertRefPlane((int)swRefPlaneReferenceConstraints_e.swRefPlaneReferenceConstraint_Coincident,
                                                            -1,
                                                            (int)swRefPlaneReferenceConstraints_e.swRefPlaneReferenceConstraint_Perpendicular,
                                                            -1,
                                                            -1,
                                                            -1); // Create reference plane for profile
            if (skPlane == null)
            {
                Log.Logger.Warning("ERROR: Failed to create a reference plane.");
                return null;
            }
            skPlane.Select2(false, -1); // Select added reference plane for profile

            SketchManager skManager = SwModel.SketchManager;
            skManager.InsertSketch(false); // Create new profile on selected plane
            skManager.AddToDB = true;
            var sketchName = ((IFeature)skManager.ActiveSketch).Name;
            // Profile types other than circular and rectangular draw nothing. They reach the
            // finish step with an empty sketch.
            switch (entity.ProfileType)
            {
                case ProfileType_e.Circular:
                    var radiusInMeters = Utils.ConvertToMeters((entity.Diameter / 2), unitSystem);
                    if (skManager.CreateCircleByRadius(0, 0, 0, radiusInMeters) == null) // Create circular profile
                    {
                        Log.Logger.Warning("ERROR: Failed to create a profile arc");
                        return null;
                    }
                    break;
                case ProfileType_e.Rectangular:
                    var halfWidth = Utils.ConvertToMeters((entity.Width / 2), unitSystem);
                    var halfHeight = Utils.ConvertToMeters((entity.Height / 2), unitSystem);
                    var fRadius = Utils.ConvertToMeters(entity.RectangularFilletRadius, unitSystem);
                    var profileAngle = entity.ProfileAngle;
                    // A zero origin and the Z axis mean the corners are rotated about the sketch
                    // origin, which lies on the path start. Rotating three corners is enough
                    // because Create3PointCornerRectangle infers the fourth.
                    var origin = new double[3];
                    var zAxis = new double[] { 0, 0, 1 };
                    // The corners are centered on the origin. For example, width 40 and height 20
                    // in millimeters give p1 (-0.02, -0.01), p2 (0.02, -0.01) and p3 (0.02, 0.01)
                    // in meters before rotation.
                    double[] p1 = new double[] { 0 - halfWidth, 0 - halfHeight, 0 };
                    double[] p2 = new double[] { 0 + halfWidth, 0 - halfHeight, 0 };
                    double[] p3 = new double[] { 0 + halfWidth, 0 + halfHeight, 0 };
                    p1 = Utils.RotatePointAroundAxis(SwApp, origin, zAxis, profileAngle, p1);
                    p2 = Utils.RotatePointAroundAxis(SwApp, origin, zAxis, profileAngle, p2);
                    p3 = Utils.RotatePointAroundAxis(SwApp, origin, zAxis, profileAngle, p3);
                    skManager.CreatePoint(p1[0], p1[1], p1[2]);
                    skManager.CreatePoint(p2[0], p2[1], p2[2]);
                    skManager.CreatePoint(p3[0], p3[1], p3[2]);
                    if (skManager.Create3PointCornerRectangle(p1[0], p1[1], p1[2],
                                                            p2[0], p2[1], p2[2],
                                                            p3[0], p3[1], p3[2]) == null) // Create rectangular profile
                    {
                        Log.Logger.Warning("ERROR: Failed to create a profile rectangle.");
                        return null;
                    }
                    
                    if (fRadius > 0)
                    {
                        foreach (dynamic point in skManager.ActiveSketch.GetSketchPoints2())
                        {
                            // Points of type 1 are skipped. Every other sketch point is selected
                            // alone and filleted with the corner radius.
                            if(((SketchPoint)point).Type != 1)
                            {
                                ((SketchPoint)point).Select4(false, null);
                                skManager.CreateFillet(fRadius, (int)swConstrainedCornerAction_e.swConstrainedCornerDeleteGeometry);
                            }
                        }
                    }
                    break;
            }
            skManager.AddToDB = false;
            skManager.InsertSketch(false); // Finish sketch
            var feat = SwModel.Extension.GetLastFeatureAdded();

            if (string.Compare(feat.Name, sketchName, true) != 0)
            {
                Log.Logger.Warning("ERROR: Failed to create a sketch.");
                return null;
            }
            return feat;
        }

        /// <summary>
        /// Sweep the profile along the path to generate a tube.
        /// </summary>
        /// <param name="path">The generated path sketch.</param>
        /// <param name="profile">The generated profile sketch.</param>
        /// <returns>An IFeature pointer to the swept feature, null otherwise.</returns>
        private IFeature GenerateTube(IFeature path, IFeature profile)
        {
            // The sweep reads the profile from selection mark 1 and the path from mark 4. Changing
            // these marks changes which sketch fills which role.
            profile.SelectByMark(false, 1);

            path.SelectByMark(true, 4);
            IFeature swFeat = SwModel.FeatureManager.InsertProtrusionSwept3(false,
                                                                            false,
                                                                            0,
                                                                            false,
                                                                            false,
                                                                            0,
                                                                            0,
                                                                            false,
                                                                            0,
                                                                            0,
                                                                            0,
                                                                            0,
                                                                            false,
                                                                            true,
                                                                            true,
                                                                            0,
                                                                            true);
            if (swFeat == null)
            {
                Log.Logger.Warning("ERROR: Failed to generate swept feature.");
                return null;
            }
            return swFeat;
        }

        /// <summary>
        /// Generates bodies at multiple locations along the path defined by the specified 3D Sketch Feature.
        /// </summary>
        /// <param name="tubeName">The base name used for all bodies in the part document.</param>
        /// <param name="swFeat">An IFeature pointer to a Profile Feature representing a 3D sketch that defines the tube path.</param>
        /// <returns></returns>
        private bool GenerateBodies(string tubeName, IFeature swFeat)
        {
            try
            {
                if (swFeat == null || swFeat.GetTypeName2() != "3DProfileFeature")
                {
                    Log.Logger.Warning("ERROR:Invalid feature specified to generate bodies.");
                    return false;
                }
                var skProfile = (Sketch)swFeat.GetSpecificFeature2();
                var segments = (object[])skProfile.GetSketchSegments();
                var refPlanes = new List<RefPlane>();
                foreach (SketchSegment skLine in segments)
                {
                    SketchPoint skPoint = null;
                    switch (skLine.GetType())
                    {
                        case (int)swSketchSegments_e.swSketchLINE:
                            skPoint = ((SketchLine)skLine).GetEndPoint2();
                            break;
                        case (int)swSketchSegments_e.swSketchARC:
                            skPoint = ((SketchArc)skLine).GetEndPoint2();
                            break;
                    }
                    if (skPoint != null)
                    {
                        refPlanes.Add(CreatePlane(skPoint, skLine) as RefPlane);
                    }
                }
                SwModel.ClearSelection2(true);
                foreach (RefPlane plane in refPlanes)
                {
                    ((Entity)plane).Select4(true, null);
                }
                // The reference planes selected here are the split tools. Each plane sits
                // perpendicular to a segment at its end point, so the body is cut at every segment
                // end.
                var bodies = (object[])SwModel.FeatureManager.PreSplitBody2();
                SwModel.ClearSelection2(true);

                // Arrays to hold body and stop bodies
                var body = new Body2[bodies.Length];
                var clsBody = new string[bodies.Length];
                var vertices = new Vertex[bodies.Length];
                for (int i = 0; i < bodies.Length; i++)
                {
                    body[i] = (Body2)bodies[i];
                    vertices[i] = null;
                }

                // No stop vertices and no body names are given, so the split bodies keep default
                // names. The tubeName argument is not used here.
                SwModel.FeatureManager.PostSplitBody(body, false, vertices, clsBody);
                SwModel.ClearSelection2(true);
                SwModel.EditRebuild3();
                return true;
            }
            catch (Exception ex)
            {
                Log.Logger.Warning("ERROR:" + ex.Message + " " + ex.StackTrace);
                return false;
            }            
        }

        private IFeature CreatePlane(ISketchPoint refPt, ISketchSegment refLine)
        {
            if (!refPt.SelectByMark(false, 0))
            {
                Log.Logger.Warning("ERROR: Failed to select first reference entity while creating reference plane.");
                return null;
            }
            if (!refLine.SelectByMark(true, 1))
            {
                Log.Logger.Warning("ERROR: Failed to select second reference entity while creating reference plane.");
                return null;
            }
            IFeature skPlane = SwModel.FeatureManager.InsertRefPlane((int)swRefPlaneReferenceConstraints_e.swRefPlaneReferenceConstraint_Coincident,
                                                            -1,
                                                            (int)swRefPlaneReferenceConstraints_e.swRefPlaneReferenceConstraint_Perpendicular,
                                                            -1,
                                                            -1,
                                                            -1);
            if (skPlane == null)
            {
                Log.Logger.Warning("ERROR: Failed to create a reference plane.");
                return null;
            }
            return skPlane;
        }
        #endregion

        #region "Helper Functions"
        /// <summary>
        /// Generates a shell feature with the specified thickness if provided.
        /// </summary>
        /// <param name="thickness">Thickness of the shell.</param>
        /// <param name="stopFaces">List of faces to be removed to generate shell.</param>
        /// <param name="unitSystem">The unit system used in this operation.</param>
        /// <returns>An IFeature pointer to the shell feature, null otherwise.</returns>
        private IFeature CreateShell(double thickness, IFace2[] stopFaces, UnitsSystem_e unitSystem)
        {
            thickness = Utils.ConvertToMeters(thickness, unitSystem);
            SwModel.ClearSelection2(true);
            foreach (IFace2 face in stopFaces)
            {
                ((IEntity)face).Select4(true, null);
            }
            SwModel.InsertFeatureShell(thickness, false);
            IFeature swFeat = SwModel.Extension.GetLastFeatureAdded();
            if (swFeat.GetTypeName2() != "Shell")
            {
                Log.Logger.Warning("ERROR: Failed to generate shell feature.");
                return null;
            }
            return swFeat;
        }

        /// <summary>
        /// Gets two faces using nearest point reference from an array of faces.
        /// </summary>
        /// <param name="feat">The profile sweep feature which carries the faces.</param>
        /// <param name="stopPoints">An array of points used a reference to get stop faces from BREP.</param>
        /// <param name="unitSystem">The unit system in which the points are expressed in.</param>
        /// <returns>An array of faces.</returns>
        private Face2[] GetStopFaces(IFeature feat, Point[] stopPoints, UnitsSystem_e unitSystem)
        {
            var retFaces = new List<Face2>();
            if(stopPoints == null)
            {
                return null;
            }
            var workingSet = new List<Point>();
            // Entity positions are in the document's unit system, while face geometry queries work
            // in meters. Both sides are compared in meters.
            foreach (Point point in stopPoints)
            {
                var convPoint = new Point();
                convPoint.X = Utils.ConvertToMeters(point.X, unitSystem);
                convPoint.Y = Utils.ConvertToMeters(point.Y, unitSystem);
                convPoint.Z = Utils.ConvertToMeters(point.Z, unitSystem);
                workingSet.Add(convPoint);
            }
            foreach (Face2 face in (object[])feat.GetFaces())
            {
                // Once both end points are matched, the rest of the faces are skipped.
                if(workingSet.Count == 0)
                {
                    break;
                }
                // Each face claims at most one stop point. A point is removed from the working set
                // as soon as some face touches it, even if that face is curved and gets rejected.
                // So a point that first meets a non-planar face is never tried against the end cap
                // it also touches.
                for (int i = 0; i < workingSet.Count; i++)
                {
                    double[] closestOnFace = (double[])face.GetClosestPointOn(workingSet[i].X, workingSet[i].Y, workingSet[i].Z);
                    var coord = new Point();
                    coord.X = closestOnFace[0];
                    coord.Y = closestOnFace[1];
                    coord.Z = closestOnFace[2];
                    // A face counts as touching the point when the closest point on it is within
                    // 0.0001 m on every axis. For example, a cap 0.00005 m off in X still matches,
                    // and one 0.0002 m off does not.
                    if (ArePointsEqual(workingSet[i], coord, _tolerance))
                    {
                        workingSet.RemoveAt(i);
                        ISurface surf = face.GetSurface() as ISurface;
                        // A point that lies on a curved side face is consumed here without
                        // yielding a face, and the loop moves on to the next face.
                        if (!surf.IsPlane())
                            break;
                        retFaces.Add(face);
                        break;
                    }
                }
            }
            if(retFaces.Count == 0)
            {
                Log.Logger.Warning("ERROR: Failed to identify stop faces.");
                return null;
            }
            return retFaces.ToArray();
        }

        private bool ArePointsEqual(Point point1, Point point2, double tolerance)
        {
            return Math.Abs(point1.X - point2.X) < tolerance &&
                   Math.Abs(point1.Y - point2.Y) < tolerance &&
                   Math.Abs(point1.Z - point2.Z) < tolerance;
        }

        /// <summary>
        /// Sets the model to isometric view and zooms to fit.
        /// </summary>
        private void SetModelView()
        {
            // An empty view name with the isometric view id selects the standard isometric
            // orientation.
            SwModel.ShowNamedView2("", (int)swStandardViews_e.swIsometricView);
            SwModel.ViewZoomtofit2();
        }
        #endregion
    }
}
