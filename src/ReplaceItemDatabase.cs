/*
 * Finds a decoration's replacement by scanning the recipes in order and comparing each placeableId
 * with the given shop id.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every decoration-to-kitchen-item replacement, looked up by the decoration's shop id.
/// </summary>
[CreateAssetMenu(fileName = "ReplaceItemDatabase", menuName = "Dish Dash/Kitchen/Replace Item Database")]
public class ReplaceItemDatabase : ScriptableObject
{
    public List<ReplaceItemRecipeData> recipes = new List<ReplaceItemRecipeData>();

    public ReplaceItemRecipeData GetRecipeFromPlaceableId(string id)
    {
        if (string.IsNullOrEmpty(id) || recipes == null)
            return null;

        for (int i = 0; i < recipes.Count; i++)
        {
            // Null recipes are skipped; the first exact id match wins, so later duplicates are
            // never reached.
            if (recipes[i] != null && recipes[i].placeableId == id)
                return recipes[i];
        }

        return null;
    }
}
