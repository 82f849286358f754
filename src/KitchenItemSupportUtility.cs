using UnityEngine;

/// <summary>
/// Utilidad para comprobar si un objeto de cocina puede colocarse
/// en un tipo específico de soporte.
/// Usa la lista única KitchenItemData.validGameplaySupports.
/// </summary>
public static class KitchenItemSupportUtility
{
    public static bool CanPlaceOnSupport(
        KitchenItemData itemData,
        KitchenGameplaySupportType supportType)
    {
        if (itemData == null)
            return false;

        // A null or empty list means no support at all, not every support.
        if (itemData.validGameplaySupports == null || itemData.validGameplaySupports.Length == 0)
        {
            return false;
        }

        for (int i = 0; i < itemData.validGameplaySupports.Length; i++)
        {
            if (itemData.validGameplaySupports[i] == supportType)
                return true;
        }

        return false;
    }
}
