using System;

/// <summary>
/// One placed piece of furniture in the save file: its shop id, anchor cell and yaw.
/// </summary>
[Serializable]
public class PlacedObjectSaveData
{
    public string itemId;
    public int x;
    public int y;
    public float rotationY;
}
