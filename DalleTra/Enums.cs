namespace DalleTra
{
    /// <summary>
    /// Units of the values in a .swtrans file, read from the XML by name.
    /// </summary>
    public enum UnitsSystem_e
    {
        Inches,
        Millimeters
    }

    public enum ProfileType_e
    {
        Circular,
        Rectangular
    }

    /// <summary>
    /// Drawing views, matched by name against the ProjectedViews and BlockupLabels Views settings.
    /// </summary>
    public enum ViewType_e
    {
        Front,
        Top,
        Side
    }

    /// <summary>
    /// Tables named in the Tables setting: BOTH gives the coordinate table, LRA the LRA table.
    /// </summary>
    public enum TableType_e
    {
        BOTH,
        LRA
    }
}
