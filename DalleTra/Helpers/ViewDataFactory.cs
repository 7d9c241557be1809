/*
 * Finds sketch points and features inside drawing views and builds "@"-joined full names that
 * point at them through the view's root component and view name. Each method stands alone, taking
 * a SolidWorks sketch or view. Lookups return null and the name builder returns an empty string
 * when there is no match or the input is null.
 */
using CADSharpTools;
using Serilog;
using SolidWorks.Interop.sldworks;
using System;

namespace DalleTra.Helpers
{
    internal class ViewDataFactory
    {
        public SketchPoint GetSketchPointByCoordinates(Sketch refSketch, double pointX, double pointY, double pointZ)
        {
            object obj = refSketch.GetSketchPoints2();
            foreach (object item in (dynamic)obj)
            {
                SketchPoint sketchPoint = (SketchPoint)item;
                double[] firstArray = new double[3] { sketchPoint.X, sketchPoint.Y, sketchPoint.Z };
                double[] secondArray = new double[3] { pointX, pointY, pointZ };
                // The first point that passes CTMath.CompareArrays is returned, so any later
                // points with the same coordinates are never reached.
                if (CTMath.CompareArrays(firstArray, secondArray, 1.0, 8))
                {
                    return sketchPoint;
                }
            }
            return null;
        }

        public string GetFeatureFullName(Feature sketchFeature, IView swView)
        {
            // For example, Sketch1, component Part1-1 and view Drawing View1 give
            // "Sketch1@Part1-1@Drawing View1".
            return sketchFeature.Name + "@" + swView.RootDrawingComponent.Name + "@" + swView.Name;
        }

        public string GetSketchPointFullName(SketchPoint sketchPoint, IView swView)
        {
            if (sketchPoint == null || swView == null)
            {
                return string.Empty;
            }
            Feature feature = (Feature)((ISketchPoint)sketchPoint).GetSketch();
            // Only the second element of the point's ID is used, so an ID of {0,5} in Sketch2
            // gives "Point5@Sketch2@component@view".
            return string.Format("{0}{1}@{2}@{3}@{4}", "Point", ((dynamic)sketchPoint.GetID())[1], feature.Name, swView.RootDrawingComponent.Name, swView.Name);
        }

        public Feature FindFeatureInView(IView swView, string containsThis)
        {
            try
            {
                FeatureManager featureManager = swView.ReferencedDocument.FeatureManager;
                foreach (Feature item in (dynamic)featureManager.GetFeatures(false))
                {
                    // This is a case-sensitive substring test, so the first feature whose name
                    // contains the text wins.
                    if (item.Name.Contains(containsThis))
                    {
                        return item;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                // Callers get null both on failure and on no match.
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return null;
            }
        }
    }
}
