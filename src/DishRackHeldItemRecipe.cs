using System;

/// <summary>
/// Swaps a held item for its plated result at a dish rack, using up one dish.
/// </summary>
[Serializable]
public class DishRackHeldItemRecipe
{
    public KitchenItemData requiredHandItem;
    public KitchenItemData resultItem;
}
