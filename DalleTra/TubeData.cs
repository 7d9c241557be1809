/*
 * Holds a tube's XML-serialized settings: its entities as a TubeEntities array, units, wall
 * thickness, end offsets, export, fix and drawing flags, and blockup, true view and bender data.
 * The second constructor builds a copy of a parent for a single true view.
 */
using System.Xml.Serialization;

namespace DalleTra
{
    public class TubeData
    {
        [XmlArray("TubeEntities")]
        [XmlArrayItem("TubeEntity")]
        public TubeEntity[] Entities { get; set; }
        public UnitsSystem_e UnitSystem { get; set; }
        public double WallThickness { get; set; }
        public double OffsetEnd1 { get; set; }
        public double OffsetEnd2 { get; set; }
        public string TubeName { get; set; }
        public bool ExportPoints { get; set; }
        public bool FixPoints { get; set; }
        public bool FixGeometry { get; set; }
        public bool CreateDrawing { get; set; }

        public BlockupLabels BlockupLabels { get; set; }

        [XmlElement(ElementName = "TrueViews")]
        public TrueViewData TrueViewsData { get; set; }

        [XmlElement(ElementName = "BenderData")]
        public BenderData BenderData { get; set; }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances when reading.
        /// </summary>
        public TubeData()
        {

        }

        /// <summary>
        /// Clone version of the parent but for copys with tube entities from child (e.g. 1-1, 1-2, etc)
        /// </summary>
        public TubeData(TubeData parent, TrueView view)
        {
            TrueViewsData = parent.TrueViewsData;
            // Entities and wall thickness come from the view, not the parent; BlockupLabels,
            // BenderData and CreateDrawing are left unset here.
            Entities = view.TubeEntities;
            WallThickness = view.WallThickness;
            UnitSystem = parent.UnitSystem;
            OffsetEnd1 = parent.OffsetEnd1;
            OffsetEnd2 = parent.OffsetEnd2;
            TubeName = parent.TubeName;
            ExportPoints = parent.ExportPoints;
            FixPoints = parent.FixPoints;
            FixGeometry = parent.FixGeometry;
        }
    }
}
