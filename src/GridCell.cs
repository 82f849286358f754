/*
 * Serializable record for one grid square: its coordinate, zone and a blocked flag, plus separate
 * base and top layers, each with an occupied flag and item id, and the base item's Y rotation.
 */
using UnityEngine;

[System.Serializable]
public class GridCell
{
    public Vector2Int position;
    public GridZoneType zone;

    public bool blocked;

    public bool baseOccupied = false;
    public bool topOccupied = false;

    public string baseItemId = null;
    public string topItemId = null;
    public float baseRotationY = 0f;

    /// <summary>
    /// New cells start blocked and empty unless false is passed for blocked.
    /// </summary>
    public GridCell(Vector2Int pos, GridZoneType zone = GridZoneType.None, bool blocked = true)
    {
        this.position = pos;
        this.zone = zone;
        this.blocked = blocked;
        this.baseOccupied = false;
        this.topOccupied = false;
        this.baseItemId = null;
        this.topItemId = null;
        this.baseRotationY = 0f;
    }
}
