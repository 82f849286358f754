using System;
using System.Collections.Generic;

/// <summary>
/// Contents of the game's single save file.
/// </summary>
[Serializable]
public class SaveGameData
{
    public int currentMoney;
    public int currentDay = 1;
    public List<PlacedObjectSaveData> placedObjects = new List<PlacedObjectSaveData>();
}
