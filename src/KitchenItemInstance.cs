using UnityEngine;

/// <summary>
/// The kitchen data an object in the world carries, read by every station and recipe lookup.
/// </summary>
public class KitchenItemInstance : MonoBehaviour
{
    [SerializeField] private KitchenItemData itemData;

    public KitchenItemData ItemData => itemData;

    public void SetItemData(KitchenItemData data)
    {
        itemData = data;
    }
}
