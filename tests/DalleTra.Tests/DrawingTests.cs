/*
 * Tests the drawing made from three tubes, first as one multi-body part and then with the assembly
 * switch, by searching the run's record for its expected lines. The ThreeTubes texts build one
 * .swtrans file, and each default run is made once through Lazy and shared by every test here and
 * by the table tests. DrawingTests checks the sheet, the views and their placement, stacked and
 * moved balloons, true views, blockup distance notes, and the failures that stop the drawing.
 * Expected positions are sheet metres: tube millimetres divided by 1000 and halved by the 1:2
 * scale.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static DalleTra.Tests.Swtrans;

namespace DalleTra.Tests
{
    /// <summary>Three tubes with a drawing: T1 and T2 share a point, T1 has a true view.</summary>
    public static class ThreeTubes
    {
        /// <summary>
        /// The 40 mm diameter gives the 20 mm radius used in the blockup distances; it is public so
        /// a test can build an extra true view with the same profile.
        /// </summary>
        public const string Round = "<ProfileType>Circular</ProfileType><TubeDiameter>40</TubeDiameter>";
        const string Rectangle = "<ProfileType>Rectangular</ProfileType><TubeWidth>60</TubeWidth><TubeHeight>40</TubeHeight>";
        /// <summary>
        /// Blockup labels go in the front and top views only, so no 'Dis:' note may appear in the
        /// right view. The 0.01 and 0.02 depth offsets show up as the extra 10 and 20 mm in the
        /// notes.
        /// </summary>
        const string Blockup = "<BlockupLabels><Views>Front;Top</Views><DepthOffsets><Front>0.01</Front><Top>0.02</Top><Side>0</Side></DepthOffsets><ExtensionLineLength>10</ExtensionLineLength></BlockupLabels>";
        /// <summary>
        /// Two L/R/A rows plus the LL row give each tube's LRA table four rows with its header.
        /// Every tube gets the same data, so every LRA table has the same size.
        /// </summary>
        const string Bender = "<BenderData><LRARad><L>550</L><R>0</R><A>90</A><BendRadius>50</BendRadius></LRARad><LRARad><L>350</L><R>90</R><A>90</A><BendRadius>50</BendRadius></LRARad><LL>400</LL></BenderData>";
        /// <summary>
        /// One straight 600 mm true view from A (the datum) to B, with reference point R1 halfway
        /// at x 300 and two labels. It lands on the sheet as a 0.6 line at scale 0.5.
        /// </summary>
        public static readonly string TrueView = "<TrueViews><MaximumColumnHeight>400</MaximumColumnHeight><TrueView><WallThickness>3</WallThickness>"
            + Entities(Round, "0,0,0,0,A,datum", "600,0,0,0,B")
            + "<ReferencePointEntities><ReferencePointEntity><Position><X>300</X><Y>0</Y><Z>0</Z></Position><ExtensionLineLength>20</ExtensionLineLength>"
            + "<ExtensionLineAngle>90</ExtensionLineAngle><BalloonLabel>R1</BalloonLabel></ReferencePointEntity></ReferencePointEntities>"
            + "<Labels><Label>TV 1-1</Label><Label>Cut here</Label></Labels></TrueView></TrueViews>";

        /// <summary>
        /// Wraps the entities in a Tube element with the given name and exported points. The extra
        /// text goes before the bender data.
        /// </summary>
        static string Named(string name, string entities, string more)
            => Tube("Tube", "Millimeters", entities, "<WallThickness>3</WallThickness><TubeName>" + name + "</TubeName><ExportPoints>true</ExportPoints>" + more + Bender);

        /// <summary>
        /// BOTH;LRA asks for both tables. That gives five coordinate columns and four LRA columns,
        /// which are the widths the table tests expect.
        /// </summary>
        public const string Tables = "<Tables>BOTH;LRA</Tables><CoordinateTableContent>BalloonLabel;X;Y;Z;BendRadius</CoordinateTableContent><LRATableContent>L;R;A;BendRadius</LRATableContent>";
        /// <summary>
        /// Two linear places give cells like '600.00', and one angular place gives '90.0'.
        /// </summary>
        public const string Decimals = "<TableDecimalPlacesLinear>2</TableDecimalPlacesLinear><TableDecimalPlacesAngular>1</TableDecimalPlacesAngular>";

        /// <summary>
        /// A test that passes its own settings replaces the whole tail, including the assembly
        /// name, scale, tables and decimals. For example, passing only a scale leaves the assembly
        /// unnamed.
        /// </summary>
        public static string Drawing(string settings = "<AssemblyName>Tubes</AssemblyName><DrawingScale>1:2</DrawingScale>" + Tables + Decimals)
            => File("<Assembly><Tubes>"
                + Named("T1", Entities(Round, "0,0,0,0,A,datum", "600,0,0,50,B", "600,400,0,0,C", "600,400,400,0,D"), Blockup + TrueView)
                + Named("T2", Entities(Rectangle, "0,0,0,0,E", "0,0,-400,0,F,datum", "0,400,-400,0,G"), Blockup)
                + Named("T3", Entities(Round, "-400,0,0,0,H", "-400,400,0,40,I", "-800,400,400,0,J"), "")
                + "</Tubes><CreateDrawing>true</CreateDrawing><SheetSize>A0</SheetSize><ProjectedViews>Top;Side</ProjectedViews>"
                + "<HorizontalViewPadding>100</HorizontalViewPadding><VerticalViewPadding>100</VerticalViewPadding>" + settings + "</Assembly>");

        /// <summary>
        /// Lazy builds each run once, even when several test classes ask for it at the same time.
        /// The part and assembly runs differ only by the /CreateSWAssembly switch.
        /// </summary>
        public static readonly System.Lazy<Run> Part = new System.Lazy<Run>(() => Run.Tubes(Drawing()));
        public static readonly System.Lazy<Run> Assembly = new System.Lazy<Run>(() => Run.Tubes(Drawing(), "/CreateSWAssembly"));
    }

    public class DrawingTests
    {
        /// <summary>
        /// Every test that reads this shares one run, so none of them may change its folder or
        /// record.
        /// </summary>
        static Run Part => ThreeTubes.Part.Value;

        [Fact]
        public void DrawsTheMultiBodyPart()
        {
            var run = Part;
            run.Succeeded();
            // Sweep3 is the third tube's body, and it must be renamed after its tube, T3.
            Assert.Contains("Tubes.sldprt: saved as " + Path.Combine(run.Folder, "Tubes.sldprt"), run.Record);
            Assert.Contains("Tubes.sldprt: body Sweep3 renamed T3", run.Record);
            foreach (var line in new[]
            {
                "new document from Drawing.drwdot",
                "sheet: paper 11, 1.189 x 0.841, scale 1:2",
                "sheet format A0 - landscape.slddrt, custom properties from view 'Default'",
                "view Drawing View1 of Tubes.sldprt *Front at (0.5945, 0.4205), scale 0.5",
                "view Drawing View2 renamed TopView",
                "view Drawing View3 renamed RightView",
                "shown sketch 3DSketch3 in view RightView",
                "Balloon4 balloon on Point8@3DSketch1 of Tubes.sldprt in view FrontView, attached at (0.797071, 0.1)",
                "Balloon4 text 'B'",
                "Line1@FrontView: line from (-0.814142, 0, 0) to (0.62, 0, 0)",
                "Line3@TopView: line from (-0.814142, 0.4, 0) to (0.62, 0.4, 0)",
                "Note2 'Dis: 10' at (0.797071, 0.2125) in view FrontView",
                "Note2 angle 90 deg",
                // The true view, right of the sheet, with its centreline, reference point, balloons, datum and labels.
                "view Drawing View4 of TrueView_1-1.sldprt *Front",
                "view Drawing View4 at (1.474142, 0.01), scale 0.5",
                "shown sketch 3DSketch1 in view Drawing View4",
                "Line1@Drawing View4: line from (0.3, 0.02, 0) to (0.3, -0.02, 0)",
                "Balloon22 balloon on Line1@Drawing View4 in view Drawing View4",
                "Balloon22 text 'R1'",
                "Balloon24 text 'B'",
                "Line2@Drawing View4: line from (0, 0, 0) to (0.6, 0, 0)",
                "Note8 'Cut here' at (1.324142, 0.0305) in view Drawing View4, height 0.005",
            })
                Assert.Contains("Draw1: " + line, run.Record);
            // The right view is not one of the blockup views, so none of its lines may carry a
            // distance note.
            Assert.DoesNotContain("'Dis:", Lines(run, "in view RightView"));
        }

        /// <summary>
        /// Collects the quoted label of each text or stacked-balloon line of one balloon, in record
        /// order. The space after the balloon name keeps Balloon12 out of the matches for Balloon1.
        /// </summary>
        static string[] Texts(string record, string balloon)
            => Regex.Matches(record, balloon + @" (?:text|stacked balloon) '(\w*)'").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

        /// <summary>
        /// Returns only the record lines that contain the text, so an assertion can look at a
        /// single view.
        /// </summary>
        static string Lines(Run run, string containing) => string.Join("\n", run.Record.Split('\n').Where(l => l.Contains(containing)));

        [Fact]
        public void DrawsTheSolidWorksAssembly()
        {
            var run = ThreeTubes.Assembly.Value;
            run.Succeeded();
            Assert.Contains("Tubes.sldasm: saved as " + Path.Combine(run.Folder, "Tubes.sldasm"), run.Record);
            // With the assembly switch, each tube is also saved as its own part file in the run
            // folder.
            Assert.True(System.IO.File.Exists(Path.Combine(run.Folder, "T2.sldprt")));
            Assert.Contains("Draw1: view Drawing View1 of Tubes.sldasm *Front", run.Record);
            // Balloons point at the tube's own part file, not at a body of Tubes.sldprt.
            Assert.Contains("Draw1: Balloon6 balloon on Point3@3DSketch1 of T3.sldprt in view FrontView", run.Record);
            Assert.Contains("Draw1: Line3@TopView: line from (-0.814142, 0.4, 0) to (0.62, 0.4, 0)", run.Record);
            // The assembly drawing must have no blockup distance notes at all.
            Assert.DoesNotContain("'Dis:", run.Record);
        }

        [Fact]
        public void AnUnreadableScaleOrAMissingNameStopsTheDrawing()
        {
            // These settings leave out the name and the tables, so only the scale failure can stop
            // the run.
            var scale = Run.Tubes(ThreeTubes.Drawing("<AssemblyName>Tubes</AssemblyName><DrawingScale>1:x</DrawingScale>"));
            Assert.Contains("Failed to read drawing scale '1:x'", scale.Output);
            // The scale is read before any view is made, so the drawing never gets its first view.
            Assert.DoesNotContain("Drawing View1", scale.Record);
            var unnamed = Run.Tubes(ThreeTubes.Drawing("<DrawingScale>1:2</DrawingScale>"));
            Assert.Contains("Assembly name not specified", unnamed.Output);
            // Without a name, not even the drawing document is made.
            Assert.DoesNotContain("Draw1", unnamed.Record);
        }

        [Fact]
        public void CoincidingPointsShareOneStackedBalloon()
        {
            var record = Part.Record;
            // A (T1) and E (T2) are one point; F lies behind them in the front view only.
            Assert.Contains("Balloon1 stacked balloon on Point3@3DSketch1 of Tubes.sldprt in view FrontView", record);
            // F differs from A and E only in Z, so in the front view it projects onto the same
            // spot and joins their stack.
            Assert.Equal(new[] { "A", "E", "F" }, Texts(record, "Balloon1"));
            // In another view F lies apart, so this stack holds only A and E.
            Assert.Equal(new[] { "A", "E" }, Texts(record, "Balloon8"));
            Assert.Contains("Balloon12 balloon on Point5@3DSketch2 of Tubes.sldprt in view TopView", record);
            Assert.Contains("Balloon12 text 'F'", record);
        }

        [Fact]
        public void BalloonsMoveEvenlyOntoTheLinesAroundTheView()
        {
            // The front view's outline is x 0.09..0.807071, y 0.09..0.31; the lines run 0.01 outside
            // it and their balloons are spread evenly: B and C on the right one at a third each.
            var record = Part.Record;
            // The right line is at x 0.807071 + 0.01 = 0.817071 and runs from y 0.08 to 0.32. Its
            // length is 0.24, so thirds put B at 0.16 and C at 0.24.
            Assert.Contains("Balloon4 moved to (0.817071, 0.16)", record);
            Assert.Contains("Balloon5 moved to (0.817071, 0.24)", record);
            // The top line is at y 0.31 + 0.01 = 0.32. Its one balloon sits at the middle of
            // 0.08..0.817071, which is 0.448536.
            Assert.Contains("Balloon7 moved to (0.448536, 0.32)", record);
            Assert.Contains("Balloon1 stack direction 4", record);
        }

        [Fact]
        public void ViewsArePlacedByTheirOutlinesAndPaddings()
        {
            var record = Part.Record;
            // Front: half its size plus 0.09; right: level with it, 0.09 + front length + one gap (0.05)
            // + half its own; top: above it, 0.09 + front height + one gap + half its own.
            Assert.Contains("view FrontView at (0.448536, 0.2), scale 0.5", record);
            // 0.09 + 0.717071 (front width) + 0.05 = 0.857071, and adding 0.208536 gives 1.065607.
            // The gap 0.05 is the 100 mm padding at scale 1:2.
            Assert.Contains("view RightView at (1.065607, 0.2), scale 0.5", record);
            // 0.09 + 0.22 (front height) + 0.05 = 0.36, and adding 0.208536 gives 0.568536.
            Assert.Contains("view TopView at (0.448536, 0.568536), scale 0.5", record);
        }

        [Fact]
        public void EachTubesTrueViewsStartRightOfEveryViewBefore()
        {
            // T1's first true view has one point and is never built, so its second is placed first;
            // T3's true view starts one padding (0.05) right of T1's.
            var unbuilt = "<TrueView><WallThickness>3</WallThickness>" + Entities(ThreeTubes.Round, "0,0,0") + "</TrueView>";
            // The unbuilt view goes in front of T1's own true view, and a copy of that true view
            // is given to T3.
            var run = Run.Tubes(ThreeTubes.Drawing()
                .Replace("<MaximumColumnHeight>400</MaximumColumnHeight>", "<MaximumColumnHeight>400</MaximumColumnHeight>" + unbuilt)
                .Replace("<TubeName>T3</TubeName>", "<TubeName>T3</TubeName>" + ThreeTubes.TrueView));
            run.Succeeded();
            Assert.Contains("Draw1: view Drawing View4 of TrueView_1-2.sldprt *Front", run.Record);
            // Skipping the one-point view leaves the second one where the first would have been.
            Assert.Contains("Draw1: view Drawing View4 at (1.474142, 0.01), scale 0.5", run.Record);
            Assert.Contains("Draw1: view Drawing View5 of TrueView_2-1.sldprt *Front", run.Record);
            // It is 0.35 to the right of T1's true view: the 0.3 wide view plus the 0.05 padding.
            Assert.Contains("Draw1: view Drawing View5 at (1.824142, 0.01), scale 0.5", run.Record);
        }

        [Fact]
        public void BlockupDistancesRunFromTheTubeToTheFloorPlusTheDepthOffset()
        {
            var record = Part.Record;
            // The floor is the first body's extreme point along the view's floor direction (-Z front,
            // -Y top): T1's first segment lies on it, 0 mm + the 10 mm front offset.
            Assert.Contains("Note1 'Dis: 10' at (0.634571, 0.1) in view FrontView", record);
            // T1's last segment, 400 mm up, measured from its near side (20 mm radius) + 20 mm top offset.
            Assert.Contains("Note4 'Dis: 420' at (0.797071, 0.467071) in view TopView", record);
            Assert.Contains("Note4 angle -90 deg", record);
            // T2 (no diameter) 380 mm behind the floor + 10 mm; segments along the floor direction get none,
            // and each tube labels only its own segments.
            Assert.Contains("Note5 'Dis: 390' at (0.497071, 0.2) in view FrontView", record);
            // The count pins the total number of distance notes over both blockup views of T1 and
            // T2. Any extra note for T3 or for a segment that runs along the floor would change
            // it.
            Assert.Equal(6, Regex.Matches(record, "'Dis: ").Count);
        }
    }
}
