/*
 * Launches each program under Mono in a folder of its own, with logs, temporary files and locale
 * kept inside that run. Output holds its standard output and Record its standard error. Answering
 * drives a blocking dialog by finding its window with xdotool and pressing Escape. Swtrans builds
 * the .swtrans XML text the tube tests feed in through Tubes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace DalleTra.Tests
{
    /// <summary>One run of a program from its own start, under Mono, in a folder of its own.</summary>
    public class Run
    {
        /// <summary>
        /// Read only after the process has ended.
        /// </summary>
        public int ExitCode;
        public string Output = "";   // the program's console log
        /// <summary>
        /// The program's standard error, where each SolidWorks call is written as a line such as
        /// "Part1: …" or "Draw1: …".
        /// </summary>
        public string Record = "";   // the SolidWorks stand-in's record
        /// <summary>
        /// The folder the run worked in, where saved parts, the input file and logs land.
        /// </summary>
        public string Folder;

        /// <summary>
        /// The test build's own folder, where the program executables are expected beside the test
        /// assembly.
        /// </summary>
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        public static string NewFolder()
        {
            // A new GUID per call keeps runs from sharing files even when tests run in parallel.
            var folder = Path.Combine(Path.GetTempPath(), "dalletra-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Every argument is wrapped in double quotes, so paths with spaces pass as one argument
        /// each.
        /// </summary>
        public static Run Program(string exe, string folder, params string[] args)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, exe) + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = folder,
            };
            // Mono's path mapping makes file lookups ignore case and backslashes.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["LC_ALL"] = "C";   // numbers in the tables as the tests spell them
            // Points the user data folder into the run, which is where the logs test looks for
            // them.
            info.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(folder, "data");
            // A temporary folder per run; CreateDirectory returns it, so its full path can be set
            // in one step.
            info.EnvironmentVariables["TMPDIR"] = Directory.CreateDirectory(Path.Combine(folder, "temp")).FullName;
            using (var process = Process.Start(info))
            {
                // Closing input at once means any read of the console gets end of file instead of
                // waiting.
                process.StandardInput.Close();
                // Both streams are drained at the same time so that neither pipe can fill up and
                // block the program.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEndAsync();
                // The run gets two minutes. It is killed if it has not ended, and the assertion
                // then fails with whatever it printed.
                bool ended = process.WaitForExit(120000);
                if (!ended)
                    process.Kill();
                Assert.True(ended, "the program did not end; it printed:\n" + output.Result);
                // Waiting on the two reads here takes all of both streams, since they close when
                // the process exits.
                var run = new Run { Folder = folder, Output = output.Result, Record = error.Result };
                run.ExitCode = process.ExitCode;
                return run;
            }
        }

        /// <summary>The tube builder on a file written into a new folder.</summary>
        public static Run Tubes(string swtrans, params string[] switches)
        {
            var folder = NewFolder();
            var file = Path.Combine(folder, "input.swtrans");
            File.WriteAllText(file, swtrans);
            return Program("DalleTra.exe", folder, new[] { file }.Concat(switches).ToArray());
        }

        /// <summary>Runs start while closing (with Escape) the first window whose title holds the text.</summary>
        public static Run Answering(string windowTitle, Func<Run> start)
        {
            // Stays null until start returns, so the failure message uses ?. on it.
            Run run = null;
            var program = new Thread(() => run = start());
            program.Start();
            string window = "";
            // Polls every half second for up to 60 s. It stops early once a window is found or the
            // program has already ended without one.
            for (int i = 0; i < 120 && window == "" && program.IsAlive; i++)
            {
                Thread.Sleep(500);
                // xdotool lists one window id per line, and only the first is used.
                window = Shell("xdotool", "search --name " + windowTitle).Split('\n')[0].Trim();
            }
            Assert.True(window != "", "no window \"" + windowTitle + "\" appeared; the program printed:\n" + run?.Output);
            // A short pause before the key press gives the dialog time to be ready for input.
            Thread.Sleep(500);
            Shell("xdotool", "key --window " + window + " Escape");
            // Escape should let the program finish; it then has another minute.
            Assert.True(program.Join(60000), "the program did not end");
            return run;
        }

        static string Shell(string command, string args)
        {
            var info = new ProcessStartInfo(command, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(info))
            {
                // Reading standard output to the end before waiting avoids blocking on a full
                // pipe.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// A run counts as good when it reports Success and logs no error or warning lines.
        /// </summary>
        public void Succeeded()
        {
            Assert.Contains("Success", Output);
            Assert.DoesNotContain(" ERR]", Output);
            Assert.DoesNotContain(" WRN]", Output);
        }
    }

    /// <summary>Builds .swtrans text.</summary>
    public static class Swtrans
    {
        /// <summary>Entities as "x,y,z[,bendRadius[,label[,datum]]]".</summary>
        public static string Entities(string profile, params string[] points)
            => "<TubeEntities>" + string.Concat(points.Select(p =>
            {
                // For example, "600,0,0,50,B" gives X 600, Y 0, Z 0, bend radius 50 and label B.
                // Any sixth field, whatever its value, marks the point as the datum.
                var v = p.Split(',');
                return "<TubeEntity><Position><X>" + v[0] + "</X><Y>" + v[1] + "</Y><Z>" + v[2] + "</Z></Position>" + profile
                    + (v.Length > 3 ? "<BendRadius>" + v[3] + "</BendRadius>" : "")
                    + (v.Length > 4 ? "<BalloonLabel>" + v[4] + "</BalloonLabel>" : "")
                    + (v.Length > 5 ? "<IsDatum>true</IsDatum>" : "") + "</TubeEntity>";
            })) + "</TubeEntities>";

        /// <summary>
        /// A diameter of 20 shows up in the record as radius 0.01.
        /// </summary>
        public const string Round20 = "<ProfileType>Circular</ProfileType><TubeDiameter>20</TubeDiameter>";

        /// <summary>
        /// The root name differs by use: TubeData for a single tube file, Tube for each tube inside
        /// an assembly.
        /// </summary>
        public static string Tube(string root, string units, string entities, string more = "")
            => "<" + root + ">" + entities + "<UnitSystem>" + units + "</UnitSystem>" + more + "</" + root + ">";

        /// <summary>
        /// Prepends the XML declaration; tests that want a file without it call Tube directly.
        /// </summary>
        public static string File(string body) => "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + body;
    }
}
