using SolidWorks.Interop.sldworks;
using System;
using System.Collections.Generic;
using System.Numerics;

namespace DalleTra.Models
{
    /// <summary>
    /// Holds a straight sketch segment with its end points and midpoint copied out once, so later
    /// math does not call back into SolidWorks.
    /// </summary>
    internal class BlockupLabellingData
    {
        public BlockupLabellingData(SketchSegment segment)
        {
            // The cast fails for arcs or splines, so only line segments may be passed in.
            SketchLine = (SketchLine)segment;
            SketchPoint start = SketchLine.GetStartPoint2();
            SketchPoint end = SketchLine.GetEndPoint2();
            // The midpoint is the average of the end points. For example, (0,0,0) and (0.2,0.1,0)
            // give (0.1,0.05,0).
            X = (start.X + end.X) / 2;
            Y = (start.Y + end.Y) / 2;
            Z = (start.Z + end.Z) / 2;
            MidPointArr = new double[] { X, Y, Z };
            SegmentEndPointArr =  new double[] { end.X, end.Y, end.Z };
            SegmentStartPointArr = new double[] { start.X, start.Y, start.Z };
            Segment = segment;
        }

        internal double X { get; }
        internal double Y { get; }
        internal double Z { get; }
        internal SketchLine SketchLine { get; }
        internal SketchSegment Segment { get; }
        internal double[] MidPointArr { get; }
        internal double[] SegmentStartPointArr { get; }
        internal double[] SegmentEndPointArr { get; }
    
        /// <summary>
        /// Method to vector line along this sketch segment
        /// </summary>
        /// <param name="SwMath"></param>
        /// <returns></returns>
        public MathVector GetSegmentVector(MathUtility SwMath)
        {
            double deltaX = SegmentEndPointArr[0] - SegmentStartPointArr[0];
            double deltaY = SegmentEndPointArr[1] - SegmentStartPointArr[1];
            double deltaZ = SegmentEndPointArr[2] - SegmentStartPointArr[2];

            // The vector is not normalized, so its length equals the segment length.
            return SwMath.CreateVector(new double[] { deltaX, deltaY, deltaZ });
        }

        /// <summary>
        /// Method to vector line along this sketch segment
        /// </summary>
        /// <returns></returns>
        public Vector3 GetSegmentUnitVector()
        {
            float deltaX = (float)(SegmentEndPointArr[0] - SegmentStartPointArr[0]);
            float deltaY = (float)(SegmentEndPointArr[1] - SegmentStartPointArr[1]);
            float deltaZ = (float)(SegmentEndPointArr[2] - SegmentStartPointArr[2]);

            // Single precision is enough for direction. A zero-length segment normalizes to NaN
            // components.
            return Vector3.Normalize(new Vector3(deltaX, deltaY, deltaZ));
        }
        /// <summary>
        /// Method to find the point along the sketch line such that shift down along normal does not interfere with floor and shortest distance is maintained in view view .
        /// Normal to both the floor bound vector and curve 
        /// To do so proceed as follows:
        ///     a vector perpendicular to line in view is roated around z axis by 90 deg to check for interference while to keep distance shorted in view along floor bound vector remains unchanged
        /// This method only works as long as mid point of shaft is within bounds of the shaft under consideration( if not shaft might cut through the floor 
        /// </summary>
        /// <param name="floorBoundVector"></param>
        /// <param name="floorPoint"></param>
        /// <param name="tubeRadius"></param>
        /// <param name="blockupDistance"></param>
        /// <returns></returns>
        public Vector3 GetBlockupPoint(Vector3 floorBoundVector, Vector3 floorPoint, float tubeRadius, out double blockupDistance)
        {
            Vector3 midPoint = new Vector3((float)X, (float)Y, (float)Z);
            Vector3 segmentVector = GetSegmentUnitVector();
            // vectorZ is normal to both the segment and the floor direction. If the segment is
            // parallel to floorBoundVector, the cross product is zero and the result is NaN.
            Vector3 vectorZ = Vector3.Normalize(Vector3.Cross(segmentVector, floorBoundVector));

            // Crossing vectorZ with the segment gives a direction perpendicular to the tube but in
            // the plane of the floor vector. Moving tubeRadius along it, one way or the other,
            // reaches the tube surface on either side of the midpoint.
            Vector3 newPoint1 = (Vector3.Cross(vectorZ, segmentVector) * tubeRadius) + midPoint ;
            Vector3 newPoint2 = midPoint - (Vector3.Cross(vectorZ, segmentVector) * tubeRadius);

            Vector3 newVec1 = Vector3.Subtract(newPoint1, floorPoint);
            Vector3 newVec2 = Vector3.Subtract(newPoint2, floorPoint);


            // The absolute projection onto floorBoundVector gives the distance along the floor
            // direction. It equals the true length only when floorBoundVector has unit length.
            float intersectDistance1 = Math.Abs(Vector3.Dot(newVec1, floorBoundVector));
            float intersectDistance2 = Math.Abs(Vector3.Dot(newVec2, floorBoundVector));

            if(intersectDistance1 <= intersectDistance2)
            {
                blockupDistance = intersectDistance1;
                return newPoint1;
            }
            else
            {
                blockupDistance = intersectDistance2;
                return newPoint2;
            }
        }

    }

    /// <summary>
    /// Groups one drawing view with the extreme model point and floor direction used to place
    /// blockups in it.
    /// </summary>
    class ViewLabellingData
    {
        public ViewLabellingData(View view, double[] arrCoordinates, MathVector floorBoundVector, ViewType_e viewType = ViewType_e.Front)
        {
            View = view;
            // Coordinates are narrowed to float for the System.Numerics math in GetBlockupPoint.
            ModelExtremePoint = new Vector3((float)arrCoordinates[0], (float)arrCoordinates[1], (float)arrCoordinates[2]);
            FloorBoundVector = floorBoundVector;
            ViewType = viewType;
            MidPoints = new List<BlockupLabellingData>();

        }
        internal View View { get; }
        internal Vector3 ModelExtremePoint { get;  }
        internal MathVector FloorBoundVector { get; }
        internal ViewType_e ViewType { get; }
        internal List<BlockupLabellingData> MidPoints { get; set; } 
    }
}
