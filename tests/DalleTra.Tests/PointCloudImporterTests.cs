/*
 * Runs the point cloud importer on a file in a fresh folder and checks its exit codes, its help
 * text and the ScanTo3D import it records.
 */
using System.IO;
using Xunit;

namespace DalleTra.Tests
{
    public class PointCloudImporterTests
    {
        /// <summary>
        /// A null content writes no file, which tests the missing-file path with the same full path
        /// argument.
        /// </summary>
        static Run Import(string fileName, string content)
        {
            var folder = Run.NewFolder();
            if (content != null)
                File.WriteAllText(Path.Combine(folder, fileName), content);
            return Run.Program("PointCloudImporter.exe", folder, Path.Combine(folder, fileName));
        }

        [Fact]
        public void HelpPrintsTheReturnCodes()
        {
            // The help switch lists each return code as a number, a tab and a name, and exits with
            // 0.
            var run = Run.Program("PointCloudImporter.exe", Run.NewFolder(), "/?");
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Opens a .txt file using ScanTo3D", run.Output);
            Assert.Contains("7\tFailedToOpenFileWithScanTo3D", run.Output);
        }

        [Fact]
        public void BadArgumentsStopBeforeSolidWorks()
        {
            // Exit codes by input: 1 for no arguments, 2 for a file that does not exist, and 3 for
            // a file that is not .txt.
            Assert.Equal(1, Run.Program("PointCloudImporter.exe", Run.NewFolder()).ExitCode);
            Assert.Equal(2, Import("missing.txt", null).ExitCode);
            var notText = Import("cloud.xyz", "1 2 3");
            Assert.Equal(3, notText.ExitCode);
            // An empty record shows the program stopped before touching SolidWorks.
            Assert.Equal("", notText.Record);
        }

        [Fact]
        public void ImportsThePointsThroughScanTo3D()
        {
            var run = Import("cloud.txt", "0 0 0\n1.5 2 3\n4 5 6\n7 8 9\n");
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("add-in ScanTo3D loaded", run.Record);
            // All four lines are read as points, and the zero line is counted too.
            Assert.Contains("cloud: ScanTo3D point cloud from cloud.txt: 4 points", run.Record);
        }

        [Fact]
        public void ACloudWithoutPointsFailsToOpen()
        {
            // A .txt file with no readable points passes the argument checks but fails in ScanTo3D
            // with code 7.
            Assert.Equal(7, Import("cloud.txt", "no points here\n").ExitCode);
        }
    }
}
