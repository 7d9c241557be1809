// Small working replacement for the CADSharpTools library: namespaces the programs import, which
// hold nothing that the programs call.
namespace CADSharp { internal static class NamespaceMarker { } }
namespace CADSharpTools.SolidWorks.Utilities { internal static class NamespaceMarker { } }
namespace CADSharpTools.Solidworks.AlgorithmCommands { internal static class NamespaceMarker { } }
namespace CADSharpTools.Solidworks.AlgorithmCommands.Models { internal static class NamespaceMarker { } }
