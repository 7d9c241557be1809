using Serilog;
using SolidWorks.Interop.sldworks;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace DalleTra
{
    /// <summary>
    /// Stateless helpers shared by the tube builder. Point arrays are ordered X, Y, Z, and
    /// SolidWorks geometry works in meters.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Converts a given value to meters based on the given unit
        /// </summary>
        /// <param name="value"></param>
        /// <param name="unitSystem"></param>
        /// <returns></returns>
        public static double ConvertToMeters(double value, UnitsSystem_e unitSystem)
        {
            // Any unit other than inches or millimeters falls through with factor 1, so meter
            // values, and units this switch does not list, are returned unchanged.
            double unitToMeterFactor = 1;

            switch (unitSystem)
            {
                case UnitsSystem_e.Inches:
                    unitToMeterFactor = 0.0254;
                    break;
                case UnitsSystem_e.Millimeters:
                    unitToMeterFactor = 0.001;
                    break;
                default:
                    break;
            }

            // For example, 2 inches gives 2 * 0.0254 = 0.0508 m, and 250 mm gives 0.25 m.
            return value * unitToMeterFactor;
        }

        /// <summary>
        /// Convert angle from degree to radians
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        internal static double ConvertDegreeToRadian(double angle)
        {
            return (angle * Math.PI) / 180;
        }

        /// <summary>
        /// Get the end point of sketch line given a start point , angle and length
        /// </summary>
        /// <param name="startPt"></param>
        /// <param name="angle"></param>
        /// <param name="length"></param>
        /// <param name="unitSystem"></param>
        /// <returns></returns>
        public static double[] GetEndPoint(double[] startPt, double angle, double length, UnitsSystem_e unitSystem)
        {
            // The angle is in degrees and the length is in unitSystem units, but startPt must
            // already be in meters. Only the offset is converted, so the start point is never
            // scaled twice.
            double x = startPt[0] + ConvertToMeters(length * Math.Cos(2 * Math.PI * angle / 360), unitSystem);

            // For example, angle 90 with length 10 mm gives cos = 0 and sin = 1, so the end point
            // is (x0, y0 + 0.01).
            double y = startPt[1] + ConvertToMeters(length * Math.Sin(2 * Math.PI * angle / 360), unitSystem);

            // Z is always 0 because the result is a point in the 2D sketch plane.
            return new double[] { x, y, 0 };
        }

        /// <summary>
        /// Converts give value to meters from from the given system of unit.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="unitSystem"></param>
        /// <returns></returns>
        public static Point ConvertToMeters(Point value, UnitsSystem_e unitSystem)
        {
            // Each coordinate is scaled by the same factor, so the point keeps its direction and
            // only its units change.
            return new Point() { X = ConvertToMeters(value.X, unitSystem), Y = ConvertToMeters(value.Y, unitSystem), Z = ConvertToMeters(value.Z, unitSystem) };
        }

        /// <summary>
        /// Rotate the point around an axisr specified
        /// </summary>
        /// <param name="app"></param>
        /// <param name="center"></param>
        /// <param name="axis"></param>
        /// <param name="angle"></param>
        /// <param name="inputPoint"></param>
        /// <returns></returns>
        public static double[] RotatePointAroundAxis(SldWorks app, double[] center, double[] axis, double angle,
                                                        double[] inputPoint)
        {
            // center and axis must be in model coordinates (meters) in the same space as
            // inputPoint.
            MathUtility mathUtil = app.GetMathUtility();
            MathPoint ptCenter = (MathPoint)mathUtil.CreatePoint(center);
            MathVector vecAxis = (MathVector)mathUtil.CreateVector(axis);

            // Create transform (let MathUtility work out arbitrary axes)
            MathTransform mathXf = (MathTransform)mathUtil.CreateTransformRotateAxis(ptCenter, vecAxis,
                (Math.PI * (angle / 180.0d)) * -1);

            // Transform test point using created transform
            MathPoint resultPoint = (MathPoint)mathUtil.CreatePoint(inputPoint);
            // The angle is in degrees and its sign is inverted before the transform is built. For
            // example, 90 becomes -PI/2 rad, so the point turns opposite to the right-hand
            // direction about axis.
            resultPoint = (MathPoint)resultPoint.MultiplyTransform(mathXf);
            return resultPoint.ArrayData;
        }

        /// <summary>
        /// Launches a file browser and returns the path to selected file
        /// </summary>
        /// <returns></returns>
        public static string BrowseFile()
        {
            // An empty string, not null, means the user cancelled, so callers must test for empty.
            var dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Filter = "SWTRANS Files (*.swtrans)|*.swtrans|All files (*.*)|*.*";
            dlg.RestoreDirectory = true;
            dlg.Title = "My.Resources.IDS_FILE_BROWSE_DLG_TITLE";

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return dlg.FileName;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// To load the xml data in the memory
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static object LoadData(string filePath)
        {
            object data = null;
            try
            {
                if (!File.Exists(filePath))
                {
                    Log.Logger.Warning($"{filePath} doesn't exist.");
                    return null;
                }

                XmlDocument doc = new XmlDocument();
                // A null resolver stops external entities and DTD references from being fetched
                // while the file loads.
                doc.XmlResolver = null;
                doc.Load(filePath);
                XmlSerializer deserializer;

                // An "Assembly" root element is read as TubeAssembly, and any other name is read
                // as TubeData.
                if (doc.DocumentElement.Name != "Assembly")
                {
                    deserializer = new XmlSerializer(typeof(TubeData));
                    // The file is read a second time with a fresh reader because XmlSerializer
                    // needs its own stream. The resolver is cleared again on this reader for the
                    // same reason as above.
                    using (XmlTextReader reader = new XmlTextReader(filePath))
                    {
                        reader.XmlResolver = null;
                        data = deserializer.Deserialize(reader) as TubeData;
                    }
                }
                else
                {
                    deserializer = new XmlSerializer(typeof(TubeAssembly));
                    using (XmlTextReader reader = new XmlTextReader(filePath))
                    {
                        reader.XmlResolver = null;
                        data = deserializer.Deserialize(reader) as TubeAssembly;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any read or parse failure is logged and turned into null, so callers cannot tell
                // a missing file from a bad one.
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                return null;
            }

            return data;
        }

        /// <summary>
        /// Returns array in a string format
        /// </summary>
        /// <param name="pointArr"></param>
        /// <returns></returns>
        public static string PointArrayToString(double[] pointArr, double unitConvFactor = 1)
        {
            // unitConvFactor scales every axis before formatting. For example, pass 1000 to show
            // meters as millimeters.
            return string.Format("X:{0},Y:{1},Z:{2}", pointArr[0] * unitConvFactor, pointArr[1] * unitConvFactor, pointArr[2] * unitConvFactor);
        }
    }
}
