/*
 * These tests write assembly inputs built from several tube definitions and run the program on
 * them. They then check the console output and the record of host calls. Assembly wraps the tubes
 * with drawing creation turned off, so only parts and, on request, an assembly are built.
 */
using System.IO;
using Xunit;
using static DalleTra.Tests.Swtrans;

namespace DalleTra.Tests
{
    public class AssemblyTests
    {
        /// <summary>
        /// The sizes are in millimetres and reach the record in metres, so 30 and 20 show up as the
        /// rectangle 0.03 x 0.02.
        /// </summary>
        const string Rectangle = "<ProfileType>Rectangular</ProfileType><TubeWidth>30</TubeWidth><TubeHeight>20</TubeHeight>";
        static readonly string Bent = Tube("Tube", "Millimeters", Entities(Round20, "0,0,0", "200,0,0,30", "200,150,0"), "<WallThickness>2</WallThickness><TubeName>T1</TubeName>");
        /// <summary>
        /// The path runs from (0,100,0) to (0,100,300) mm, so the record gives length 0.3 from (0,
        /// 0.1, 0) to (0, 0.1, 0.3).
        /// </summary>
        static readonly string Straight = Tube("Tube", "Millimeters", Entities(Rectangle, "0,100,0", "0,100,300"), "<WallThickness>3</WallThickness><TubeName>T2</TubeName>");
        static readonly string Angled = Tube("Tube", "Millimeters", Entities(Round20, "0,0,0", "0,0,100,20", "100,50,100"), "<TubeName>T3</TubeName>");

        internal static string Assembly(params string[] tubes) => File("<Assembly><Tubes>" + string.Concat(tubes) + "</Tubes><CreateDrawing>false</CreateDrawing></Assembly>");

        static string TrueView(string entities) => "<TrueView><WallThickness>1</WallThickness>" + entities + "</TrueView>";

        [Fact]
        public void BuildsEveryTubeIntoOneMultiBodyPart()
        {
            // Without /CreateSWAssembly all three tubes become Sweep1 to Sweep3 in the single
            // document Part1. Each bent tube sweeps along three pieces, two lines and the bend
            // between them.
            var run = Run.Tubes(Assembly(Bent, Straight, Angled));
            run.Succeeded();
            Assert.Contains("Creating tube #3...", run.Output);
            Assert.Contains("Created tube #3...", run.Output);
            Assert.Contains("Part1: Sweep1: circle radius 0.01 (Sketch1) swept along 3DSketch1, 3 pieces", run.Record);
            Assert.Contains("Part1: Sweep2: rectangle 0.03 x 0.02 (Sketch2) swept along 3DSketch2, 1 pieces, length 0.3, from (0, 0.1, 0) to (0, 0.1, 0.3), body Sweep2", run.Record);
            Assert.Contains("Part1: Sweep3: circle radius 0.01 (Sketch3) swept along 3DSketch3, 3 pieces", run.Record);
            Assert.DoesNotContain("Part2:", run.Record);
        }

        [Fact]
        public void BuildsASolidWorksAssemblyOfSavedParts()
        {
            // With /CreateSWAssembly each tube is saved as temp/<number>.sldprt and inserted as a
            // component.
            var run = Run.Tubes(Assembly(Bent, Straight), "/CreateSWAssembly");
            run.Succeeded();
            var temp = Path.Combine(run.Folder, "temp");
            Assert.Contains("Saved tube #2 to " + Path.Combine(temp, "2.sldprt"), run.Output);
            // The volume follows from the 3 mm wall of the 30 x 20 tube: (600 - 24*14) mm² * 300
            // mm = 79200 mm³, or 0.000079 m³. The centre is the midpoint of the path.
            Assert.Contains("2.sldprt: mass properties: volume 0.000079, centre of mass (0, 0.1, 0.15)", run.Record);
            Assert.Contains("Assem1: component 1-1 from " + Path.Combine(temp, "1.sldprt") + " at (0.140486, 0.03356, 0), fixed", run.Record);
            // The first component is inserted fixed and then made floating.
            Assert.Contains("Assem1: component 1-1 floating", run.Record);
            // The trailing newline makes sure the second component is not marked fixed.
            Assert.Contains("Assem1: component 2-1 from " + Path.Combine(temp, "2.sldprt") + " at (0, 0.1, 0.15)\n", run.Record);
            Assert.Contains("Assem1: component 2-1 transform: origin at (0, 0, 0), scale 1", run.Record);
            Assert.Contains("2.sldprt: closed", run.Record);
            Assert.Contains("rebuilt operation = True", run.Output);
        }

        [Fact]
        public void BuildsAPartForEveryTrueView()
        {
            var good = TrueView(Entities(Round20, "0,0,0", "0,0,100"));
            // A single point gives no path, so this view fails.
            var failing = TrueView(Entities(Round20, "0,0,0"));
            // The tube with views is the second in the assembly, yet its parts are numbered 1-1
            // and 1-2.
            var withViews = Bent.Replace("</Tube>", "<TrueViews>" + good + failing + "</TrueViews></Tube>");
            var run = Run.Tubes(Assembly(Straight, withViews));
            // Numbered over the tubes with true views only.
            Assert.Contains("Creating true view part 1-2...", run.Output);
            Assert.True(System.IO.File.Exists(Path.Combine(run.Folder, "TrueView_1-1.sldprt")));
            Assert.Contains("TrueView_1-1.sldprt: closed", run.Record);
            // The failing view is saved, then deleted.
            Assert.Contains("TrueView_1-2.sldprt: saved as " + Path.Combine(run.Folder, "TrueView_1-2.sldprt"), run.Record);
            Assert.False(System.IO.File.Exists(Path.Combine(run.Folder, "TrueView_1-2.sldprt")));
        }

        [Fact]
        public void AFailedTrueViewSaveLogsTheErrorName()
        {
            var folder = Run.NewFolder();
            // A folder already sitting at the save path makes the save fail with
            // swGenericSaveError.
            Directory.CreateDirectory(Path.Combine(folder, "TrueView_1-1.sldprt"));
            System.IO.File.WriteAllText(Path.Combine(folder, "input.swtrans"),
                Assembly(Bent.Replace("</Tube>", "<TrueViews>" + TrueView(Entities(Round20, "0,0,0", "0,0,100")) + "</TrueViews></Tube>")));
            var run = Run.Program("DalleTra.exe", folder, Path.Combine(folder, "input.swtrans"));
            Assert.Contains("Failed to save true view 1-1.\n\tError: swGenericSaveError", run.Output);
        }

        [Fact]
        public void AColinearBendStopsTheAssemblyAfterTheFirstTube()
        {
            // The bend point lies on the straight line between its neighbours, so no bend can be
            // made. The run stops there, and tube #3 is never begun.
            var colinear = Tube("Tube", "Millimeters", Entities(Round20, "0,0,0", "100,0,0,20", "200,0,0"));
            var run = Run.Tubes(Assembly(Bent, colinear, Straight));
            Assert.Contains("Created tube #1...", run.Output);
            Assert.Contains("Failed to create a bend radius", run.Output);
            Assert.DoesNotContain("Created tube #2...", run.Output);
            Assert.DoesNotContain("Creating tube #3...", run.Output);
        }
    }
}
