/*
 * Describes one assembly for XML serialization: a list of tubes plus drawing options for scale,
 * sheet, template, views, tables and padding. Decimal places are held as strings, leaving parsing
 * to whoever reads them.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DalleTra
{
    [XmlType(TypeName = "Assembly")]
    public class TubeAssembly
    {
        /// <summary>
        /// Writes a Tubes wrapper element with one Tube child per item; a null list writes no
        /// element.
        /// </summary>
        [XmlArray("Tubes"), XmlArrayItem("Tube")]
        public List<TubeData>? Tubes { get; set; }

        public bool CreateDrawing { get; set; }

        public string? AssemblyName { get; set; }

        public string? DrawingScale { get; set; }

        public string? SheetSize { get; set; }

        public string? DrawingTemplateFilename { get; set; }

        public string? ProjectedViews { get; set; }

        public string? Tables { get; set; }

        public string? CoordinateTableContent { get; set; }

        public string? LRATableContent { get; set; }

        public string? TableDecimalPlacesLinear { get; set; }

        public string? TableDecimalPlacesAngular { get; set; }

        public double HorizontalViewPadding { get; set; }

        public double VerticalViewPadding { get; set; }
    }
}
