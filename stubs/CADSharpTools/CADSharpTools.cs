// Small working replacement for the CADSharpTools library (not served by any registry): only the
// members the two programs call, written from their callers and working through the SolidWorks
// stand-in.
using System;
using System.Diagnostics;
using System.Linq;
using SolidWorks.Interop.sldworks;

namespace CADSharpTools
{
    public static class CTMath
    {
        public class CTPoint
        {
            public CTPoint(double[] xyz) { X = xyz[0]; Y = xyz[1]; Z = xyz.Length > 2 ? xyz[2] : 0; }
            public double X { get; }
            public double Y { get; }
            public double Z { get; }
        }

        /// <summary>
        /// True when both arrays have the same length and each pair of elements, rounded to the
        /// given decimals, differs by no more than the tolerance.
        /// </summary>
        public static bool CompareArrays(double[] first, double[] second, double tolerance, int decimals)
        {
            if (first == null || second == null || first.Length != second.Length)
                return false;
            return first.Zip(second, (a, b) => Math.Abs(Math.Round(a, decimals) - Math.Round(b, decimals)) <= tolerance).All(equal => equal);
        }

        public static double GetDistanceBetweenTwoPoints(CTPoint a, CTPoint b)
            => Math.Sqrt(Math.Pow(b.X - a.X, 2) + Math.Pow(b.Y - a.Y, 2) + Math.Pow(b.Z - a.Z, 2));

        public static double ConverRadianToDegree(double radians) => radians * 180 / Math.PI;
    }

    public static class CTUnits
    {
        public static double ConvertMetersToInches(double meters, int decimals) => Math.Round(meters / 0.0254, decimals);
    }

    public static class CTModel
    {
        /// <summary>Saves the model under the path; error holds the save error number.</summary>
        public static bool SaveModel(ModelDoc2 model, string path, object exportData, bool copy, ref int error)
        {
            error = -1;
            if (model == null || string.IsNullOrEmpty(path))
                return false;
            int warnings = 0;
            return model.Extension.SaveAs3(path, 0, 1, exportData, null, ref error, ref warnings);
        }
    }

    public static class CTSolidWorks
    {
        public enum Addins { ScanTo3D }

        public static ModelDoc2 CreateModel(SldWorks app, int documentType, string template)
        {
            var model = app?.NewDocument(template, 0, 0, 0);
            return model != null && model.GetType() == documentType ? model : null;
        }

        /// <summary>Loads or unloads the add-in; true when it ends in the state asked for.</summary>
        public static bool ChangeAddinActivation(SldWorks app, Addins addin, bool activate)
        {
            if (app == null)
                return false;
            int status = activate ? app.LoadAddIn(addin.ToString()) : app.UnloadAddIn(addin.ToString());
            return status == 0 || (activate && status == 2);
        }
    }

    public static class CTStandAlone
    {
        static readonly string[] HelpSwitches = { "/?", "-?", "/h", "-h", "--help", "/help" };

        /// <summary>Prints the help text and the return codes of T when the arguments ask for help.</summary>
        public static bool ShowCommandLineHelp<T>(string[] args, string helpText) where T : struct, Enum
        {
            if (args == null || !args.Any(a => HelpSwitches.Contains(a, StringComparer.OrdinalIgnoreCase)))
                return false;
            Console.WriteLine(helpText);
            Console.WriteLine();
            Console.WriteLine("Return codes:");
            foreach (T value in Enum.GetValues(typeof(T)))
                Console.WriteLine("  " + Convert.ToInt32(value) + "\t" + value);
            return true;
        }

        /// <summary>Whether a SolidWorks process is running (the stand-in has no process of its own).</summary>
        public static bool IsRunning(bool includeBackground, bool visibleOnly)
            => Process.GetProcessesByName("SLDWORKS").Any();

        public static SldWorks GetSolidWorks(int version) => IsRunning(false, false) ? new SldWorks() : null;

        public static SldWorks RunSolidWorks(int version, bool visible, bool silent, bool waitForStart, int timeoutSeconds, int retries)
        {
            if (version <= 0)
                return null;
            return new SldWorks { Visible = visible };
        }

        /// <summary>The major version of the installed SolidWorks, here the stand-in's.</summary>
        public static int GetLatestSolidWorksVersion() => typeof(SldWorks).Assembly.GetName().Version.Major;
    }
}
