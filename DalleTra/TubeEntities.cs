/*
 * XML-serializable data for tube drawings. TrueViewData is the root, holding TrueView entries with
 * wall thickness, tube entities, reference points and labels. LRARad holds the bend rows that
 * CreateLRATable turns into bender table lines. Point carries 3D coordinates for positions.
 * DummyMagneticLine has no XML mapping and is only built and read in code.
 */
using SolidWorks.Interop.swconst;
using System;
using System.Xml.Serialization;


namespace DalleTra
{
    [XmlRoot(ElementName = "BlockupLabels")]

    public class BlockupLabels
    {
        [XmlElement(ElementName = "Views")]
        public string Views { get; set; }
        [XmlElement(ElementName = "DepthOffsets")]
        public DepthOffsets DepthOffsets { get; set; }
        [XmlElement(ElementName = "ExtensionLineLength")]
        public double ExtensionLineLength { get; set; }
        [XmlElement(ElementName = "BalloonLabel")]
        public string BalloonLabel { get; set; }
    }

    [XmlRoot(ElementName = "DepthOffsets")]

    public class DepthOffsets
    {
        [XmlElement(ElementName = "Front")]
        public double Front { get; set; }
        [XmlElement(ElementName = "Top")]
        public double Top { get; set; }
        [XmlElement(ElementName = "Side")]
        public double Side { get; set; }
    }

    /// <summary>
    /// Internal with internal members and no XML attributes, so it stays in memory: a line from
    /// StartPoint to EndPoint, its Length, and the direction balloons stack along it.
    /// </summary>
    internal class DummyMagneticLine
    {
        internal double[] StartPoint { get; set; }
        internal double[] EndPoint { get; set; }
        internal double Length { get; set; }
        internal swStackedBalloonDirection_e StackDirection { get; set; }

    }

    [Serializable]
    public class Point
    {
        public Point(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
        /// <summary>
        /// Reads indices 0 to 2 and ignores any more, so {10, 20, 30} gives X=10, Y=20, Z=30; an
        /// array shorter than three throws IndexOutOfRangeException.
        /// </summary>
        public Point(double[] dataArr)
        {
            X = dataArr[0];
            Y = dataArr[1];
            Z = dataArr[2];
        }
        /// <summary>
        /// XmlSerializer needs a parameterless constructor to build the object before it sets the
        /// properties.
        /// </summary>
        public Point() { }

        public double X { get; set; }
        public double Y { get; set; }

        public double Z { get; set; }
    }

    /// <summary>
    /// CreateLRATable formats L and BendRadius with the linear format and R and A with the angular
    /// one.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "LRARad")]
    public class LRARad
    {
        [XmlElement(ElementName = "L")]
        public double L { get; set; }
        [XmlElement(ElementName = "R")]
        public double R { get; set; }
        [XmlElement(ElementName = "A")]
        public double A { get; set; }
        [XmlElement(ElementName = "BendRadius")]
        public double BendRadius { get; set; }
    }

    [XmlRoot(ElementName = "ReferencePointEntity")]
    public class ReferencePointEntity
    {
        [XmlElement(ElementName = "Position")]
        public Point Position { get; set; }
        [XmlElement(ElementName = "ExtensionLineLength")]
        public double ExtensionLineLength { get; set; }
        [XmlElement(ElementName = "ExtensionLineAngle")]
        public double ExtensionLineAngle { get; set; }
        [XmlElement(ElementName = "BalloonLabel")]
        public string BalloonLabel { get; set; }
    }

    /// <summary>
    /// Serialization of the True Views xml file
    /// </summary>
    [XmlRoot(ElementName = "TrueView")]
    public class TrueView
    {
        [XmlElement(ElementName = "WallThickness")]
        public double WallThickness { get; set; }

        /// <summary>
        /// Serialized as a TubeEntities element wrapping one TubeEntity child per item.
        /// </summary>
        [XmlArray("TubeEntities")]
        [XmlArrayItem("TubeEntity")]
        public TubeEntity[] TubeEntities { get; set; }

        [XmlArray("ReferencePointEntities")]
        [XmlArrayItem("ReferencePointEntity")]
        public ReferencePointEntity[] ReferencePointEntities { get; set; }

        [XmlArray("Labels")]
        [XmlArrayItem("Label")]
        public string[] Labels { get; set; }
        /// <summary>
        /// Without an attribute, XmlSerializer maps this to an element named ID.
        /// </summary>
        public string ID { get; set; }
    }

    [XmlRoot(ElementName = "TrueViews")]
    public class TrueViewData
    {
        [XmlElement(ElementName = "MaximumColumnHeight")]
        public double MaximumColumnHeight { get; set; }

        /// <summary>
        /// A plain XmlElement on an array puts each TrueView directly under the root, with no
        /// wrapping element.
        /// </summary>
        [XmlElement("TrueView")]
        public TrueView[] TrueViews { get; set; }
    }
}
