/*
 * Groups a SolidWorks component and sketch feature with lists of sketch points, balloon labels and
 * datum flags, plus a tube name.
 */
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;

namespace DalleTra
{ 
    class SketchData
    {
        internal Component2 SketchComponent { set; get; }
        internal Feature SketchFeature { get; set; }
        internal List<SketchPoint> SketchPoints { get; set; }
        internal List<string> BalloonLabels { get; set; }
        internal List<bool> Datums { get; set; }
        internal string TubeName { get; set; }
    }
}
