/*
 * Validates a single .txt path from the command line, attaches to a running SolidWorks or starts
 * the latest installed version, enables the ScanTo3D add-in, and loads the file there. Main uses
 * the ReturnValue code as the exit code. Each step runs in turn and stops at the first failure
 * with that step's own code.
 */
using System;
using System.Linq;
using System.IO;
using CADSharpTools;

namespace Point_Cloud_Importer
{
    class Program
    {
        const string HelpText = "Opens a .txt file using ScanTo3D in SolidWorks. Pass in the file path for processing as the sole argument.";

        static int Main(string[] args)
        {
            // A help request exits with Success before the arguments are checked.
            if (CTStandAlone.ShowCommandLineHelp<ReturnValue>(args, HelpText))
                return (int)ReturnValue.Success;

            var r = VerifyArgs(args, out string filePath);
            if (r != ReturnValue.Success)
                return (int)r;

            SolidWorks.Interop.sldworks.SldWorks app = null;
            if (CTStandAlone.IsRunning(false, true))
            {
                app = CTStandAlone.GetSolidWorks(-1);
                if (app == null)
                    return (int)ReturnValue.FailedToGetSolidWorks;
            }
            else
            {
                app = CTStandAlone.RunSolidWorks(CTStandAlone.GetLatestSolidWorksVersion(), true, false, true, 30, 15);
                if (app == null)
                    return (int)ReturnValue.FailedToCreateSolidWorks;
            }

            // The add-in is enabled before the file is loaded.
            if (!LoadScanTo3DAddin(app)) return (int)ReturnValue.FailedToLoadScanTo3DAddin;
            if (!OpenFile(app, filePath)) return (int)ReturnValue.FailedToOpenFileWithScanTo3D;

            return (int)ReturnValue.Success;
        }

        static ReturnValue VerifyArgs(string[] args, out string filePath)
        {
            filePath = null;

            // The checks run in order: count, then existence, then extension, so a missing file
            // with a wrong extension reports FileDoesNotExist.
            if (args.Length != 1)
                return ReturnValue.WrongNumberOfArguments;

            if (!File.Exists(args[0]))
                return ReturnValue.FileDoesNotExist;

            string[] acceptedExtensions = { ".txt" };
            // GetExtension keeps the dot and the match ignores case, so "scan.TXT" passes while
            // "scan.txt.bak" yields ".bak" and is rejected.
            if (!acceptedExtensions.Contains(Path.GetExtension(args[0]), StringComparer.OrdinalIgnoreCase))
                return ReturnValue.InvalidScanTo3DFile;

            filePath = args[0];
            return ReturnValue.Success;
        }

        static bool LoadScanTo3DAddin(SolidWorks.Interop.sldworks.SldWorks app)
        {
            return CTSolidWorks.ChangeAddinActivation(app, CTSolidWorks.Addins.ScanTo3D, true);
        }

        static bool OpenFile(SolidWorks.Interop.sldworks.SldWorks app, string filePath)
        {
            int errors = 0;
            // Success is judged only by errors staying zero after the call.
            app.LoadFile4(filePath, null, null, ref errors);
            if (errors == 0)
                return true;

            return false;
        }
    }
}
