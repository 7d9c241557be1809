/*
 * Maps a BenderData XML root to a list of LRARad elements and one LL string through XmlSerializer
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DalleTra
{
    [Serializable()]
    [XmlRoot(ElementName = "BenderData")]
    public class BenderData
    {
        [XmlElement(ElementName = "LRARad")]
        public List<LRARad>? LRARad { get; set; }

        [XmlElement(ElementName = "LL")]
        public string? LL { get; set; }
    }
}
