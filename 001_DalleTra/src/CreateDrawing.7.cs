using CADSharpTools.SolidWorks.Utilities;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Sinks.SystemConsole.Themes;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System.Numerics;
using System.Xml.Serialization;

namespace DalleTra
{
    internal partial class CreateDrawing
    {
    }
}
