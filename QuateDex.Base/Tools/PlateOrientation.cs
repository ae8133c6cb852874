namespace QuateDex.Base.Tools
{
    /// <summary>
    /// Only two orientations exist, so code may treat anything other than RalbeRelCeil as RalbeRelWall.
    /// </summary>
    public enum PlateOrientation
    {
        RalbeRelCeil,
        RalbeRelWall
    }
}
