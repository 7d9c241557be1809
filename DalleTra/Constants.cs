/*
 * Groups view names, table name prefixes, separators, layout spacings and default decimal places
 * as internal constants, so they are visible only inside this assembly and fixed when it compiles.
 */
namespace DalleTra
{
    internal class Constants
    {
        /// <summary>
        /// Starts with a space and hyphen and ends with the SolidWorks sheet format extension, so
        /// it reads as a suffix after a size name.
        /// </summary>
        internal const string SheetSizeExtension = " - landscape.slddrt";

        internal const string PropertyViewName = "Default";

        /// <summary>
        /// The leading asterisk follows the SolidWorks naming of standard model views.
        /// </summary>
        internal const string FrontViewName = "*Front";

        internal const string TopViewName = "*Top";

        internal const string SideViewName = "*Right";

        internal const string FrontDrawingViewName = "FrontView";

        internal const string TopDrawingViewName = "TopView";

        internal const string SideDrawingViewName = "RightView";

        internal const string BendRadius = "BendRadius";

        internal const string LL = "LL";

        internal const string L = "L";

        /// <summary>
        /// Both table prefixes end in a hyphen and space, so a name is expected to follow.
        /// </summary>
        internal const string CoordinateTableName = "Coordinate Table- ";

        internal const string LRATableName = "LRA Table- ";

        internal const char ScaleSeparator = ':';

        internal const char ValueSeparator = ';';

        internal const double DefaultViewGap = 0.09;

        internal const double DummyLineOffset = 0.01;

        internal const double ColumnWidth = 0.025;

        internal const double RowHeight = 0.006;

        internal const double XLocationIncrement = 0.15;

        internal const int DefaultLinearDecimalPlaces = 3;

        internal const int DefaultAngularDecimalPlace = 1;

        internal const double VerticalTrueviewGap = 0.05;

        internal const double HorizontalTrueViewGap = 0.02;

        internal const double VerticalTrueViewLabelOffset = 0.02;

        internal const double TrueViewLabelTextHeight = 0.005;
    }
}
