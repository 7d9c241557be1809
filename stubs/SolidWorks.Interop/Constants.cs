// Plain stand-in for the SolidWorks host (not SolidWorks itself): the constants the two programs
// name, with values of this stand-in's own.
namespace SolidWorks.Interop.swconst
{
    public enum swDocumentTypes_e { swDocNONE = 0, swDocPART = 1, swDocASSEMBLY = 2, swDocDRAWING = 3 }
    public enum swUserPreferenceStringValue_e { swDefaultTemplatePart = 8, swDefaultTemplateAssembly = 9, swDefaultTemplateDrawing = 10 }
    public enum swSaveAsOptions_e { swSaveAsOptions_Silent = 1 }
    public enum swSaveAsVersion_e { swSaveAsCurrentVersion = 0 }
    public enum swFileSaveError_e { swGenericSaveError = 1, swFileNameEmpty = 2, swFileNameContainsAtSign = 4 }
    public enum swFileSaveWarning_e { swFileSaveWarning_RebuildError = 1 }
    public enum swOpenDocOptions_e { swOpenDocOptions_Silent = 1 }
    public enum swEndConditions_e { swEndCondBlind = 0 }
    public enum swStartConditions_e { swStartSketchPlane = 0 }
    public enum swConstraintType_e { swConstraintType_FIXED = 4 }
    public enum swConstrainedCornerAction_e { swConstrainedCornerDeleteGeometry = 1 }
    public enum swRefPlaneReferenceConstraints_e { swRefPlaneReferenceConstraint_Coincident = 4, swRefPlaneReferenceConstraint_Perpendicular = 2 }
    public enum swSketchSegments_e { swSketchLINE = 0, swSketchARC = 1 }
    public enum swStandardViews_e { swIsometricView = 7 }
    /// <summary>
    /// Unlike SolidWorks, whose unit system list also has CGS, MKS and FPS, only these three values
    /// pass the stub's unit-system check in SetUserPreferenceInteger.
    /// </summary>
    public enum swUnitSystem_e { swUnitSystem_MMGS = 3, swUnitSystem_IPS = 5, swUnitSystem_Custom = 6 }
    public enum swBodyType_e { swSolidBody = 0 }
    public enum swSelectType_e { swSelDRAWINGVIEWS = 12 }
    public enum swStackedBalloonDirection_e { swStackedBalloonDir_Left = 1, swStackedBalloonDir_Right = 2, swStackedBalloonDir_Up = 3, swStackedBalloonDir_Down = 4 }
    public enum swStackBaloonDirection_e { swBALLOON_DIRECTION_RIGHTDOWN = 5 }
    public enum swBalloonStackDirection_e { swBalloonStackDirection_Up = 3 }
    public enum swBalloonStyle_e { swBS_Circular = 1 }
    public enum swBalloonFit_e { swBF_Tight = 0, swBF_Tightest = 6 }
    public enum swBalloonTextContent_e { swBalloonTextCustom = 0 }
    public enum swBalloonType_e { swBalloonType_Normal = 0 }
    public enum swStackedBalloonPosition_e { swTRAILING = 1 }
    public enum swDwgPaperSizes_e { swDwgPaperAsize = 0, swDwgPaperBsize = 2, swDwgPaperCsize = 3, swDwgPaperDsize = 4, swDwgPaperEsize = 5, swDwgPaperA4size = 6, swDwgPaperA3size = 8, swDwgPaperA2size = 9, swDwgPaperA1size = 10, swDwgPaperA0size = 11 }
    public enum swDwgTemplates_e { swDwgTemplateCustom = 12 }
    public enum swBOMConfigurationAnchorType_e { swBOMConfigurationAnchor_TopLeft = 1 }
    public enum swBalloonQuantityPlacement_e { swBalloonQuantityPlacement_Right = 2 }
}

namespace SolidWorks.Interop.sldworks
{
    // The drawing code names this one without importing swconst.
    public enum swSketchPointType_e { swSketchPointType_Sketch = 1, swSketchPointType_Modeled = 2 }
}
