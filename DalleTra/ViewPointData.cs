using SolidWorks.Interop.sldworks;
using System.Collections.Generic;

namespace DalleTra
{
    /// <summary>
    /// Class used to store a sketch point with its balloon labels.
    /// </summary>
    class ViewPointData
    {
        /// <summary>
        /// SketchPoint holds a sketch point together with the balloon labels placed on it.
        /// </summary>
        internal SketchPoint SketchPoint { get; set; }
        internal List<string> BalloonLabels { get; set; }
        internal string SketchPointName { get; set; }
        internal bool IsDatum { get; set; }
    }
}
