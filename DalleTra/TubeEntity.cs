/*
 * Holds one tube's position, profile type and sizes as public get/set properties for XML
 * serialization, with four properties stored under element names that differ from the property
 * names.
 */
using System;
using System.Xml.Serialization;

namespace DalleTra
{
    [Serializable]
    public class TubeEntity
    {
        public Point Position { get; set; }
        public ProfileType_e ProfileType { get; set; }
        /// <summary>
        /// XML stores this value as TubeWidth, so renaming the property keeps existing files
        /// readable, but changing ElementName does not.
        /// </summary>
        [XmlElement(ElementName = "TubeWidth")]
        public double Width { get; set; }
        [XmlElement(ElementName = "TubeHeight")]
        public double Height { get; set; }
        [XmlElement(ElementName = "TubeDiameter")]
        public double Diameter { get; set; }
        [XmlElement(ElementName = "BalloonLabel")]
        public string BalloonLabel { get; set; }
        public bool IsDatum { get; set; }
        public double BendRadius { get; set; }
        public double RectangularFilletRadius { get; set; }
        public double ProfileAngle { get; set; }
    }
}
