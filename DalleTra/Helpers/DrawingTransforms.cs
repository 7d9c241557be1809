/*
 * Converts points between a drawing's model, view, view-sketch and sheet coordinate spaces using
 * SolidWorks math transforms. Each double-array overload wraps its coordinates in a point through
 * the shared MathUtility and delegates to its IMathPoint counterpart. ModelPointToSheetSpace and
 * ViewSketchPointToSheetSpace both finish in ViewPointToSheetSpace, which combines the view's
 * transform data with the scale of whichever sheet is current at call time.
 */
using SolidWorks.Interop.sldworks;

namespace DalleTra.Helpers
{
    public class DrawingTransforms
    {
        private MathUtility SwMath;
        private DrawingDoc drawingDoc;
        public DrawingTransforms(MathUtility mathUtility, DrawingDoc drawing)
        {
            SwMath = mathUtility;
            drawingDoc = drawing;
        }
        internal IMathPoint ModelPointToViewSketchSpace(IMathPoint point, IView view)
        {

            //transfrom into view space
            var modelToView = view.ModelToViewTransform;
            // The view transform must be applied before the sketch transform, because the sketch
            // transform expects a point already in view space.
            MathTransform modelToSketch = view.GetSketch().ModelToSketchTransform;
            point = point.MultiplyTransform(modelToView);
            point = point.MultiplyTransform(modelToSketch);
            return point;
        }

        internal IMathPoint ModelPointToViewSketchSpace(double[] point, IView view)
        {
            IMathPoint p = SwMath.CreatePoint(point);
            return ModelPointToViewSketchSpace(p, view);
        }
        internal IMathPoint ModelPointToSheetSpace(double[] coordinates, IView view)
        {
            IMathPoint p = SwMath.CreatePoint(coordinates);
            return ModelPointToSheetSpace(p, view);
        }
        internal IMathPoint ModelPointToSheetSpace(IMathPoint modelPoint, IView view)
        {
            IMathPoint viewPoint = modelPoint.MultiplyTransform(view.ModelToViewTransform);

            return ViewPointToSheetSpace(viewPoint, view);
        }
        internal IMathPoint SheetPointToViewSpace(IMathPoint sheetPoint, IView view)
        {
            var sketch = view.GetSketch();
            var sketchTransform = sketch.ModelToSketchTransform;
            // Uses the same model-to-sketch transform that ModelPointToViewSketchSpace applies
            // after the view transform.
            return sheetPoint.MultiplyTransform(sketchTransform);
        }
        internal IMathPoint SheetPointToViewSpace(double[] sheetPoint, IView view)
        {
            return SheetPointToViewSpace(SwMath.CreatePoint(sheetPoint), view);
        }

        internal IMathPoint ViewPointToSheetSpace(IMathPoint viewPoint, IView view)
        {

            // Elements 0 and 1 of this array are used as the view's offset and element 2 as the
            // view's scale.
            double[] viewXFormDbl = view.GetXform();
            var sheetScale = GetSheetScale();
            var viewScale = viewXFormDbl[2];

            // Example: point (0.3, 0.2), offset (0.1, 0.1), view scale 2, sheet scale 1.
            // Subtracting gives (0.2, 0.1), scaling by 1/2 gives (0.1, 0.05), and adding 0.1/1
            // gives (0.2, 0.15). Z only passes through the scaling.
            var viewPointDbl = new double[]
            {
                (viewPoint.ArrayData[0] - viewXFormDbl[0]),
                (viewPoint.ArrayData[1] - viewXFormDbl[1]),
                (viewPoint.ArrayData[2])
            };

            var viewPoint2 = SwMath.CreatePoint(viewPointDbl)
                .Scale(1/ viewScale);

            var viewPointDbl2 = new double[] 
            {
                viewPoint2.ArrayData[0] + (viewXFormDbl[0] / sheetScale),
                viewPoint2.ArrayData[1] + (viewXFormDbl[1] / sheetScale),
                (viewPoint2.ArrayData[2])
            };
            return SwMath.CreatePoint(viewPointDbl2);
        }
        internal IMathPoint ViewSketchPointToSheetSpace(IMathPoint sketchPoint, IView view)
        {
            var sketch = view.GetSketch();
            var sketchTransform = sketch.ModelToSketchTransform;
            // Inverting the sketch transform brings the sketch point back into view space.
            IMathPoint viewPoint = sketchPoint.MultiplyTransform(sketchTransform.Inverse());
            return ViewPointToSheetSpace(viewPoint, view);
        }
        public double GetSheetScale()
        {
            ISheet sheet = drawingDoc.GetCurrentSheet();
            double[] sheetSize = sheet.GetProperties2();
            // Divides sheet scale element 2 by element 3, so 1 and 2 give 0.5.
            return sheetSize[2] / sheetSize[3];
        }
    }
}
