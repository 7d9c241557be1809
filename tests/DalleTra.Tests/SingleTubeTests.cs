/*
 * Builds single tubes from .swtrans files and checks the sketch, sweep, shell and end cuts
 * recorded for them. It also covers unit systems, a rotated rectangular profile, and the dialogs
 * shown for a missing file, non-XML input and a bend between colinear segments, as well as where
 * the logs are written.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;
using static DalleTra.Tests.Swtrans;

namespace DalleTra.Tests
{
    public class SingleTubeTests
    {
        /// <summary>
        /// OffsetEnd1 of 10 lengthens the start by 10 mm, and OffsetEnd2 of -5 takes 5 mm off the
        /// end. WallThickness of 2 becomes the 0.002 shell.
        /// </summary>
        const string Bent = "<OffsetEnd1>10</OffsetEnd1><OffsetEnd2>-5</OffsetEnd2><WallThickness>2</WallThickness><ExportPoints>true</ExportPoints>";

        /// <summary>
        /// Three segments of 200, 150 and 120 mm with one 30 mm bend at the first corner, so the
        /// sweep path has four pieces.
        /// </summary>
        static string BentTube(string units, string profile, string more = Bent)
            => File(Tube("TubeData", units, Entities(profile, "0,0,0", "200,0,0,30", "200,150,0", "200,150,120"), more));

        [Fact]
        public void BuildsACircularTubeInMillimetres()
        {
            // Millimetre values become metres in the record, for example 200 becoming 0.2.
            var run = Run.Tubes(BentTube("Millimeters", Round20));
            run.Succeeded();
            // Appears in the console log, not in the record.
            Assert.Contains("SOLIDWORKS launched.", run.Output);
            foreach (var line in new[]
            {
                "user preference 263 = 3 (swUnitSystem_MMGS)",
                "Line1@3DSketch1: line from (0, 0, 0) to (0.2, 0, 0)",
                "Line2@3DSketch1: line from (0.2, 0, 0) to (0.2, 0.15, 0)",
                "Line4@3DSketch1: line from (0.2, 0.15, 0) to (0.2, 0.15, 0.12)",
                "Arc3@3DSketch1: fillet radius 0.03 at (0.2, 0, 0), centre (0.17, 0.03, 0)",
                "Point3@3DSketch1: point at (0, 0, 0)",
                "Point10@3DSketch1: point at (0.2, 0.15, 0)",
                "Plane1: plane through (0, 0, 0), normal (1, 0, 0)",
                "Arc1@Sketch1: circle centre (0, 0, 0), radius 0.01",
                "Sweep1: circle radius 0.01 (Sketch1) swept along 3DSketch1, 4 pieces",
                "Shell1: thickness 0.002, faces removed 2 (Face1, Face2)",
                "Boss-Extrude1: extruded 0.01 at Face1 of Sweep1, end now at (-0.01, 0, 0)",
                "Cut-Extrude1: cut 0.005 at Face2 of Sweep1, end now at (0.2, 0.15, 0.115)",
            })
                Assert.Contains("Part1: " + line, run.Record);
        }

        [Fact]
        public void BuildsARotatedRectangularTubeInInches()
        {
            const string profile = "<ProfileType>Rectangular</ProfileType><TubeWidth>2</TubeWidth><TubeHeight>1</TubeHeight><RectangularFilletRadius>0.1</RectangularFilletRadius><ProfileAngle>90</ProfileAngle>";
            var run = Run.Tubes(File(Tube("TubeData", "Inches", Entities(profile, "0,0,0", "0,0,10,1", "5,0,10"), "<WallThickness>0.1</WallThickness>")));
            run.Succeeded();
            Assert.Contains("user preference 263 = 5 (swUnitSystem_IPS)", run.Record);
            // The corners (-1, -0.5), (1, -0.5), (1, 0.5) inches turned by the profile angle.
            Assert.Contains("Sketch1: rectangle corners (-0.0127, 0.0254, 0), (-0.0127, -0.0254, 0), (0.0127, -0.0254, 0), (0.0127, 0.0254, 0)", run.Record);
            // Each of the four corners gets the 0.1 inch fillet, which is 0.00254 m.
            Assert.Equal(4, Regex.Matches(run.Record, @"@Sketch1: fillet radius 0\.00254 ").Count);
            // The sweep keeps width 2 inches by height 1 inch (0.0508 x 0.0254 m); the rotation
            // shows only in the corners.
            Assert.Contains("Sweep1: rectangle 0.0508 x 0.0254 (Sketch1) swept along 3DSketch1", run.Record);
        }

        [Fact]
        public void AMissingFileOpensTheBrowseDialog()
        {
            var folder = Run.NewFolder();
            // Escape cancels the browse dialog, which is found by its title, so no file is chosen.
            var run = Run.Answering("IDS_FILE_BROWSE_DLG_TITLE", () => Run.Program("DalleTra.exe", folder, Path.Combine(folder, "missing.swtrans")));
            Assert.Contains("No file was chosen", run.Output);
        }

        [Fact]
        public void AFileThatIsNotXmlShowsTheLoadError()
        {
            // The load error comes up as a dialog; once it is closed, the program still exits with
            // 0.
            var run = Run.Answering("IDS_PROJECT_TITLE", () => Run.Tubes("this is not xml"));
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("ERR] Unhandled exception. Data at the root level is invalid", run.Output);
            Assert.DoesNotContain("Cannot perform runtime binding", run.Output);
            // No part is started when the input cannot be read.
            Assert.DoesNotContain("Part1", run.Record);
        }

        [Fact]
        public void TheRootElementDecidesWithoutADeclarationOrAfterAComment()
        {
            // Without an XML declaration, the TubeData root alone makes it a single tube.
            var bare = Run.Tubes(Tube("TubeData", "Millimeters", Entities(Round20, "0,0,0", "100,0,0")));
            bare.Succeeded();
            Assert.Contains("Part1: Sweep1: circle radius 0.01", bare.Record);
            // A comment before the root must not hide the Assembly element.
            var commented = Run.Tubes(AssemblyTests.Assembly(Tube("Tube", "Millimeters", Entities(Round20, "0,0,0", "100,0,0"))).Replace("<Assembly>", "<!-- one tube --><Assembly>"));
            commented.Succeeded();
            Assert.Contains("XML is of type assembly...", commented.Output);
        }

        [Fact]
        public void TheLogsLandInTheUserFolderAndBesideTheInput()
        {
            var run = Run.Tubes(BentTube("Millimeters", Round20));
            // The logs go under the data folder set for the run; the vendor folder is taken as it
            // stands.
            var logs = Path.Combine(run.Folder, "data", "Northwind Labs", "DalleTra");
            foreach (var log in new[] { "SWTrans.log", "log-verbose.log", "log-debug.log", "log-error.log" })
                Assert.True(System.IO.File.Exists(Path.Combine(logs, log)), log);
            // A copy of SWTrans.log is also written beside the input file.
            Assert.Contains("Creating tube. Please wait...", System.IO.File.ReadAllText(Path.Combine(run.Folder, "SWTrans.log")));
        }

        [Fact]
        public void ABendBetweenColinearSegmentsStopsTheTube()
        {
            // The bend at 100,0,0 sits between two segments on the same line, so no fillet can be
            // made there.
            var swtrans = File(Tube("TubeData", "Millimeters", Entities(Round20, "0,0,0", "100,0,0,20", "200,0,0,20", "200,100,0")));
            var run = Run.Answering("IDS_PROJECT_TITLE", () => Run.Tubes(swtrans));
            Assert.Contains("Failed to create a bend radius", run.Output);
            // The run stops before any sweep.
            Assert.DoesNotContain("Sweep1", run.Record);
        }
    }
}
