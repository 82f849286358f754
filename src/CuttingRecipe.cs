using System;

/// <summary>
/// Turns an item on a cutting station into its cut result.
/// </summary>
[Serializable]
public class CuttingRecipe
{
    public KitchenItemData inputItem;
    public KitchenItemData resultItem;
}
