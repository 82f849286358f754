using UnityEngine;

/// <summary>
/// Marks a piece placed on the grid and records where: its shop id, anchor cell, rotated footprint,
/// yaw and layer. Scene pieces marked static are never picked up, saved or cleared.
/// </summary>
public class PlaceableObject : MonoBehaviour
{
    public string itemId;
    public Vector2Int gridPosition;
    public Vector2Int gridSize = new Vector2Int(1, 1);
    public float rotationY;
    public PlacementSurfaceType placedSurface = PlacementSurfaceType.Floor;
    public bool isStaticSceneObject;
}
