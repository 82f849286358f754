/// <summary>
/// Area a grid cell belongs to, as marked by a ZoneSurface. Cells outside every surface stay None.
/// </summary>
public enum GridZoneType
{
    None,
    Kitchen,
    DiningRoom
}
