/*
 * Checks the coordinate and LRA tables drawn for each tube, in both the shared part run and the
 * assembly run. It also covers choosing only one table, falling back on decimal places, and
 * stopping when the LRA content is empty. Each table line is matched up to its newline, so a value
 * cannot match just the start of a longer line.
 */
using Xunit;

namespace DalleTra.Tests
{
    public class TableTests
    {
        /// <summary>
        /// Name and scale only, so each test adds its own table settings.
        /// </summary>
        const string Named = "<AssemblyName>Tubes</AssemblyName><DrawingScale>1:2</DrawingScale>";

        /// <summary>
        /// The same layout is expected whether the drawing shows one multi-body part or an
        /// assembly.
        /// </summary>
        static void HasBothTablesForEveryTube(Run run)
        {
            run.Succeeded();
            foreach (var line in new[]
            {
                "Table1: 5 x 5 at (-0.01, 0)",
                "Table1 title 'Coordinate Table- T1'",
                "Table1 cell [0,0] 'BalloonLabel'",
                "Table1 cell [2,1] '600.00'",
                "Table1 cell [2,4] '50.00'",
                "Table1 column 4 width 0.025",
                "Table1 row 4 height 0.006",
                // Shifted left by (4 entities + 5) rows of 0.006 after the coordinate table.
                "Table2: 4 x 4 at (-0.064, 0)",
                "Table2 title 'LRA Table- T1'",
                "Table2 cell [0,1] 'R'",
                "Table2 cell [2,1] '90.0'",
                "Table2 cell [2,3] '50.00'",
                "Table2 cell [3,0] '400.00'",
                "Table2 cell [3,1] ''",
                "Table3: 4 x 5 at (-0.01, 0.15)",
                "Table5 title 'Coordinate Table- T3'",
                "Table6: 4 x 4 at (-0.058, 0.3)",
            })
                Assert.Contains("Draw1: " + line + "\n", run.Record);
        }

        [Fact]
        public void EveryTubeGetsItsTablesInTheMultiBodyPartDrawing() => HasBothTablesForEveryTube(ThreeTubes.Part.Value);

        [Fact]
        public void EveryTubeGetsItsTablesInTheAssemblyDrawing() => HasBothTablesForEveryTube(ThreeTubes.Assembly.Value);

        [Fact]
        public void EachTableAloneNeedsOnlyItsOwnContent()
        {
            // With only the LRA table, it becomes Table1 at the start position, and no coordinate
            // content is needed.
            var run = Run.Tubes(ThreeTubes.Drawing(Named + "<Tables>LRA</Tables><LRATableContent>L;R;A;BendRadius</LRATableContent>" + ThreeTubes.Decimals));
            run.Succeeded();
            Assert.Contains("Draw1: Table1: 4 x 4 at (-0.01, 0)", run.Record);
            Assert.Contains("Draw1: Table1 title 'LRA Table- T1'", run.Record);
            Assert.DoesNotContain("Coordinate Table-", run.Record);
            // BOTH with no LRA content gives the coordinate table alone.
            var coordinates = Run.Tubes(ThreeTubes.Drawing(Named + "<Tables>BOTH</Tables><CoordinateTableContent>BalloonLabel;X;Y;Z</CoordinateTableContent>" + ThreeTubes.Decimals));
            coordinates.Succeeded();
            Assert.Contains("Draw1: Table1 title 'Coordinate Table- T1'", coordinates.Record);
            Assert.DoesNotContain("LRA Table-", coordinates.Record);
        }

        [Fact]
        public void DecimalPlacesFallBackAndEmptyContentStops()
        {
            // No decimal settings and an unreadable linear count give the same cells.
            foreach (var decimals in new[] { "", "<TableDecimalPlacesLinear>x</TableDecimalPlacesLinear><TableDecimalPlacesAngular>0</TableDecimalPlacesAngular>" })
            {
                var run = Run.Tubes(ThreeTubes.Drawing(Named + ThreeTubes.Tables + decimals));
                // The linear places fall back to three.
                Assert.Contains("Draw1: Table2 cell [1,0] '550.000'", run.Record);
                // Angles still show one place, both by default and with an angular setting of 0.
                Assert.Contains("Draw1: Table2 cell [1,2] '90.0'", run.Record);
            }
            // Asking for the LRA table with empty content fails before any table is drawn.
            var empty = Run.Tubes(ThreeTubes.Drawing(Named + ThreeTubes.Tables.Replace("L;R;A;BendRadius", "")));
            Assert.Contains("Failed to get LRA table contents", empty.Output);
            Assert.DoesNotContain("Table1", empty.Record);
        }
    }
}
