using UnityEngine;

/// <summary>
/// A piece of furniture or decoration the player can place on the grid in build mode.
/// </summary>
[CreateAssetMenu(fileName = "ShopItemData", menuName = "Dish Dash/Shop/Shop Item Data")]
public class ShopItemData : ScriptableObject
{
    [Header("Identity")]
    public string id;
    public string itemName;
    public Sprite icon;
    public GameObject realPrefab;

    /// <summary>
    /// Footprint in cells before rotation; a quarter turn swaps x and y.
    /// </summary>
    [Header("Placement")]
    public Vector2Int gridSize = new Vector2Int(1, 1);
    public PlacementSurfaceType allowedSurface = PlacementSurfaceType.Floor;
    public GridZoneType allowedZone = GridZoneType.Kitchen;
    /// <summary>
    /// For countertop items: the floor pieces they may stand on. Empty means counters only.
    /// </summary>
    public KitchenSupportType[] validSupports;
    public Vector3 placementPositionOffset;
    public Vector3 placementRotationOffset;

    [Header("Holding")]
    public bool canHoldObjects;
    public float holdObjectHeight;
    /// <summary>
    /// Countertop items marked movable are placed at the hold height of the piece below them.
    /// </summary>
    public bool isGameplayMovable;

    [Header("Preview Arrow")]
    public bool usePreviewArrow;
    public Vector3 previewArrowLocalPosition;
    public Vector3 previewArrowLocalRotation;
    public Vector3 previewArrowLocalScale = Vector3.one;
}
