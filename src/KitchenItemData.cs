using UnityEngine;

/// <summary>
/// Data of one kitchen item: its prefab, what trashing it leaves, where it sits in the hand and on
/// each kind of holder, and which holders accept it.
/// </summary>
[CreateAssetMenu(fileName = "KitchenItemData", menuName = "Dish Dash/Kitchen/Kitchen Item Data")]
public class KitchenItemData : ScriptableObject
{
    [Header("Identity")]
    public string id;
    public string itemName;
    public GameObject prefab;

    [Header("Trash")]
    public bool canBeTrashed = true;
    /// <summary>
    /// What remains in the hand after trashing, e.g. a dirty pan leaves the empty pan. Null leaves
    /// nothing.
    /// </summary>
    public KitchenItemData trashResultItem;

    [Header("Hand Pose")]
    public Vector3 holdLocalPosition;
    public Vector3 holdLocalRotation;

    [Header("Counter Pose")]
    public Vector3 counterLocalPosition;
    public Vector3 counterLocalRotation;

    [Header("Supports")]
    public KitchenGameplaySupportType[] validGameplaySupports = { KitchenGameplaySupportType.Counter };
    /// <summary>
    /// Holders without an entry here use the counter pose.
    /// </summary>
    public KitchenItemSupportOffset[] supportOffsets;

    public Vector3 GetLocalPositionForSupport(KitchenGameplaySupportType supportType)
    {
        KitchenItemSupportOffset offset = GetSupportOffset(supportType);
        return offset != null ? offset.localPosition : counterLocalPosition;
    }

    public Vector3 GetLocalRotationForSupport(KitchenGameplaySupportType supportType)
    {
        KitchenItemSupportOffset offset = GetSupportOffset(supportType);
        return offset != null ? offset.localRotation : counterLocalRotation;
    }

    /// <summary>
    /// The first entry for a support type wins.
    /// </summary>
    private KitchenItemSupportOffset GetSupportOffset(KitchenGameplaySupportType supportType)
    {
        if (supportOffsets == null)
            return null;

        for (int i = 0; i < supportOffsets.Length; i++)
        {
            if (supportOffsets[i] != null && supportOffsets[i].supportType == supportType)
                return supportOffsets[i];
        }

        return null;
    }
}
