/// <summary>
/// Layer a placed piece occupies in its cells: the floor itself, or the top of a floor piece.
/// </summary>
public enum PlacementSurfaceType
{
    Floor,
    CounterTop
}
