namespace Point_Cloud_Importer
{
    /// <summary>
    /// An enum representing potential return values for the program
    /// </summary>
    public enum ReturnValue
    {
        //Default error for an unhandled exception
        UnhandledException = -1,

        //Success of program, normal return value
        Success = 0,

        //Wrong number of call arguments (should only be 1: the text file to open)
        WrongNumberOfArguments = 1,

        //The arguments passed don't exist
        FileDoesNotExist = 2,

        //File was passed that is not an accepted extension (ie not supported by ScanTo3D)
        InvalidScanTo3DFile = 3,

        //Failed to create a new instance of SolidWorks
        FailedToCreateSolidWorks = 4,

        //Failed to get an active instance of SolidWorks
        FailedToGetSolidWorks = 5,

        //Failed to enable the ScanTo3D add-in
        FailedToLoadScanTo3DAddin = 6,

        //Failed to open the text file in SolidWorks
        FailedToOpenFileWithScanTo3D = 7
    }
}
