/*
 * Keeps a width-by-height logical grid in which one world unit on X and Z is one cell, with world
 * Z mapping to grid y. On Awake it resets its own transform, fills every cell with zone None, then
 * writes zone and blocked flags taken from the renderer bounds of each ZoneSurface, and picks the
 * floor material. Placement checks an item's footprint against zone, blocked state and two
 * separate occupancy layers (floor base and counter top), instantiates the prefab, and sets those
 * flags; pickup clears them. Lookups of placed objects scan every PlaceableObject in the scene and
 * match them by their recomputed footprint, not by the stored cell flags.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridManager : MonoBehaviour
{
    [Header("Database")]
    public ShopDatabase shopDatabase;

    [Header("Grid Size")]
    public int width = 20;
    public int height = 20;

    [Header("Game Mode")]
    public bool preparationMode = true;

    /// <summary>
    /// After Awake every coordinate from (0,0) to (width-1,height-1) is a key; coordinates outside
    /// that range are absent, and most queries treat an absent key as invalid or empty.
    /// </summary>
    public Dictionary<Vector2Int, GridCell> cells = new Dictionary<Vector2Int, GridCell>();

    [Header("Floor Visuals")]
    [SerializeField] private Renderer floorRenderer;
    [SerializeField] private Material matFloor;
    [SerializeField] private Material matFloorGrid;

    private void Awake()
    {
        // Resetting the transform keeps world space aligned with cell space, since WorldToCell and
        // CellToWorld assume the grid starts at world zero with unit-sized cells.
        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity;
        transform.localScale = Vector3.one;

        // The grid must exist first because ApplyZoneSurfaces only writes to keys that are already
        // present.
        CreateLogicalGrid();
        ApplyZoneSurfaces();
        ApplyFloorMaterial();
    }

    private void CreateLogicalGrid()
    {
        cells.Clear();

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                Vector2Int pos = new Vector2Int(x, y);
                cells[pos] = new GridCell(pos, GridZoneType.None, true);
            }
        }
    }

    private void ApplyZoneSurfaces()
    {
        ZoneSurface[] zoneSurfaces = Object.FindObjectsByType<ZoneSurface>(FindObjectsSortMode.None);

        foreach (ZoneSurface surface in zoneSurfaces)
        {
            Renderer r = surface.GetComponent<Renderer>();
            if (r == null) continue;

            Bounds b = r.bounds;

            // Covered cells run from the floor of the bounds minimum to the ceiling of the maximum
            // minus one. For example, bounds on X from 2.0 to 5.0 give cells 2 to 4, and bounds
            // from 2.3 to 4.6 also give 2 to 4, so partly covered cells count.
            int minX = Mathf.FloorToInt(b.min.x);
            int maxX = Mathf.CeilToInt(b.max.x) - 1;

            int minY = Mathf.FloorToInt(b.min.z);
            int maxY = Mathf.CeilToInt(b.max.z) - 1;

            for (int x = minX; x <= maxX; x++)
            {
                for (int y = minY; y <= maxY; y++)
                {
                    Vector2Int p = new Vector2Int(x, y);

                    // Cells outside the grid are ignored. Where surfaces overlap, the later one in
                    // the unsorted find order overwrites the earlier one.
                    if (cells.ContainsKey(p))
                    {
                        cells[p].zone = surface.zoneType;
                        cells[p].blocked = surface.blocked;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Changes the floor material at once, showing the grid material while preparationMode is true.
    /// </summary>
    public void SetPreparationMode(bool value)
    {
        preparationMode = value;
        ApplyFloorMaterial();
    }

    private void ApplyFloorMaterial()
    {
        // With no renderer assigned, the mode still changes but nothing is shown.
        if (floorRenderer == null) return;

        floorRenderer.material = preparationMode ? matFloorGrid : matFloor;
    }

    public GridZoneType GetCellZone(Vector2Int pos)
    {
        // Positions outside the grid report None, the same value as an unzoned cell.
        if (!cells.ContainsKey(pos))
            return GridZoneType.None;

        return cells[pos].zone;
    }

    public bool IsCellFree(Vector2Int pos)
    {
        // Only the floor layer is checked, so counter-top occupancy does not make a cell unfree.
        return cells.ContainsKey(pos) &&
               !cells[pos].blocked &&
               !cells[pos].baseOccupied;
    }

    /// <summary>
    /// Scans every PlaceableObject on each call and skips disabled components, inactive objects and
    /// names containing "_RuntimePreview". It returns the first object on the requested surface
    /// whose recomputed footprint contains the cell. Because the cells dictionary is not consulted,
    /// it can also match cells outside the grid, and if several objects overlap, the unsorted find
    /// order decides which one is returned.
    /// </summary>
    public bool TryGetPlacedObjectAtCell(Vector2Int cell, PlacementSurfaceType surface, out PlaceableObject result)
    {
        result = null;

        PlaceableObject[] placed = Object.FindObjectsByType<PlaceableObject>(FindObjectsSortMode.None);

        foreach (PlaceableObject po in placed)
        {
            if (po == null) continue;
            if (!po.enabled) continue;
            if (!po.gameObject.activeInHierarchy) continue;
            if (po.gameObject.name.Contains("_RuntimePreview")) continue;

            if (po.placedSurface != surface) continue;

            if (DoesPlacedObjectOccupyCell(po, cell))
            {
                result = po;
                return true;
            }
        }

        return false;
    }

    public bool TryGetFrontPlacedObject(
        Vector3 worldPos,
        Vector3 forward,
        PlacementSurfaceType surface,
        out Vector2Int cell,
        out PlaceableObject result)
    {
        // Each front lookup targets the cell one unit ahead, as computed by GetCellInFront.
        cell = GetCellInFront(worldPos, forward);
        return TryGetPlacedObjectAtCell(cell, surface, out result);
    }

    public bool TryGetFrontFloorPlacedObject(
        Vector3 worldPos,
        Vector3 forward,
        out Vector2Int cell,
        out PlaceableObject result)
    {
        cell = GetCellInFront(worldPos, forward);
        return TryGetPlacedObjectAtCell(cell, PlacementSurfaceType.Floor, out result);
    }

    public bool TryGetFrontTopPlacedObject(
        Vector3 worldPos,
        Vector3 forward,
        out Vector2Int cell,
        out PlaceableObject result)
    {
        cell = GetCellInFront(worldPos, forward);
        return TryGetPlacedObjectAtCell(cell, PlacementSurfaceType.CounterTop, out result);
    }

    /// <summary>
    /// Fails when the cell ahead is outside the grid, already has a counter-top item, or its floor
    /// object has no CounterRuntimeStorage. On success it returns the cell centre raised to that
    /// storage's hold height.
    /// </summary>
    public bool TryGetFrontCounterDropPosition(
        Vector3 worldPos,
        Vector3 forward,
        out Vector2Int cell,
        out PlaceableObject counterObject,
        out Vector3 dropWorldPos)
    {
        cell = GetCellInFront(worldPos, forward);
        counterObject = null;
        dropWorldPos = Vector3.zero;

        if (!cells.ContainsKey(cell))
            return false;

        if (cells[cell].topOccupied)
            return false;

        PlaceableObject floorObject;
        if (!TryGetPlacedObjectAtCell(cell, PlacementSurfaceType.Floor, out floorObject))
            return false;

        if (floorObject == null)
            return false;

        if (floorObject.GetComponent<CounterRuntimeStorage>() == null)
            return false;

        float itemHoldHeight = GetCounterRuntimeStorageHoldHeight(cell, floorObject);

        // Cell (3,7) drops at x 3.5 and z 7.5, which is the centre of the cell.
        dropWorldPos = new Vector3(cell.x + 0.5f, itemHoldHeight, cell.y + 0.5f);
        counterObject = floorObject;
        return true;
    }

    public float GetHoldHeightAtCell(Vector2Int cell)
    {
        return GetSupportHoldHeight(cell);
    }

    /// <summary>
    /// This overload assumes no rotation, so the footprint uses the item's unrotated gridSize.
    /// </summary>
    public bool CanPlaceObject(ShopItemData item, Vector2Int cell)
    {
        if (item == null)
            return false;

        return CanPlaceObject(item, cell, Quaternion.identity);
    }

    public bool CanPlaceObject(ShopItemData item, Vector2Int cell, Quaternion rotation)
    {
        if (item == null)
            return false;

        // Only the Y angle matters. It is rounded to a whole degree, and only 90 or 270 swap the
        // footprint's width and depth.
        List<Vector2Int> footprint = GetFootprintCells(cell, item.gridSize, rotation.eulerAngles.y);

        if (footprint.Count == 0)
            return false;

        for (int i = 0; i < footprint.Count; i++)
        {
            Vector2Int c = footprint[i];

            if (!cells.ContainsKey(c))
                return false;

            GridCell info = cells[c];

            // Each cell must first pass the zone, blocked and support checks. After that, floor
            // items need the base layer empty and counter-top items need the top layer empty, so
            // one cell can hold one item of each.
            if (!IsValidSurface(item, c))
                return false;

            switch (item.allowedSurface)
            {
                case PlacementSurfaceType.Floor:
                    if (info.baseOccupied)
                        return false;
                    break;

                case PlacementSurfaceType.CounterTop:
                    if (info.topOccupied)
                        return false;
                    break;

                // Any surface type other than Floor or CounterTop can never be placed.
                default:
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The zone must equal item.allowedZone exactly, so an item whose allowed zone is None fits
    /// only unzoned cells. Counter-top items also need a valid support beneath them.
    /// </summary>
    private bool IsValidSurface(ShopItemData item, Vector2Int cell)
    {
        if (!cells.ContainsKey(cell))
            return false;

        GridCell info = cells[cell];

        if (info.blocked)
            return false;

        if (info.zone != item.allowedZone)
            return false;

        switch (item.allowedSurface)
        {
            case PlacementSurfaceType.Floor:
                return true;

            case PlacementSurfaceType.CounterTop:
                return HasValidSupport(item, cell);

            default:
                return false;
        }
    }

    /// <summary>
    /// The cell must record a floor item first. The method then takes the first active floor-placed
    /// object whose footprint covers the cell and returns at once: that object's
    /// KitchenObjectSupport type decides, or, if it has no such component, only an itemId of
    /// "counter" in any letter case qualifies.
    /// </summary>
    private bool HasValidSupport(ShopItemData item, Vector2Int cell)
    {
        if (!cells.ContainsKey(cell))
            return false;

        GridCell info = cells[cell];

        if (!info.baseOccupied || string.IsNullOrEmpty(info.baseItemId))
            return false;

        PlaceableObject[] placedObjects = Object.FindObjectsByType<PlaceableObject>(FindObjectsSortMode.None);

        for (int i = 0; i < placedObjects.Length; i++)
        {
            PlaceableObject placed = placedObjects[i];

            if (placed == null) continue;
            // This scan does not filter on the component's enabled state or on preview names,
            // unlike TryGetPlacedObjectAtCell.
            if (!placed.gameObject.activeInHierarchy) continue;
            if (placed.placedSurface != PlacementSurfaceType.Floor) continue;

            if (!DoesPlacedObjectOccupyCell(placed, cell))
                continue;

            KitchenObjectSupport support = placed.GetComponent<KitchenObjectSupport>();

            if (support == null)
            {
                return string.Equals(placed.itemId, "counter", System.StringComparison.OrdinalIgnoreCase);
            }

            return IsSupportAllowed(item, support.supportType);
        }

        return false;
    }

    /// <summary>
    /// Heights are tried in this order: a holding counter-top item's configured height, then a
    /// holding floor item's configured height, then the top of a CounterRuntimeStorage object's
    /// bounds, and otherwise 0. The top item is looked up only when the cell's topOccupied flag is
    /// set.
    /// </summary>
    private float GetSupportHoldHeight(Vector2Int cell)
    {
        if (!cells.ContainsKey(cell))
            return 0f;

        PlaceableObject placed;

        if (cells[cell].topOccupied && TryGetPlacedObjectAtCell(cell, PlacementSurfaceType.CounterTop, out placed))
        {
            ShopItemData topItem = GetShopItemDataForPlacedObject(placed);

            if (topItem != null && topItem.canHoldObjects)
            {
                return topItem.holdObjectHeight;
            }
        }

        if (TryGetPlacedObjectAtCell(cell, PlacementSurfaceType.Floor, out placed))
        {
            ShopItemData floorItem = GetShopItemDataForPlacedObject(placed);

            if (floorItem != null && floorItem.canHoldObjects)
            {
                return floorItem.holdObjectHeight;
            }

            // A storage counter whose item data is missing or cannot hold objects still yields a
            // height, taken from its bounds.
            if (placed != null && placed.GetComponent<CounterRuntimeStorage>() != null)
            {
                return GetPlaceableBoundsMaxY(placed);
            }
        }

        return 0f;
    }

    /// <summary>
    /// A result of 0 or less is treated as unset. For example, if the configured height is 0, the
    /// top of the storage's collider (say 1.05) is used instead.
    /// </summary>
    private float GetCounterRuntimeStorageHoldHeight(Vector2Int cell, PlaceableObject storagePlaceable)
    {
        float configuredHeight = GetSupportHoldHeight(cell);

        if (configuredHeight > 0f)
            return configuredHeight;

        return GetPlaceableBoundsMaxY(storagePlaceable);
    }

    /// <summary>
    /// Sources are tried in this order: own collider, child collider, own renderer, child renderer,
    /// then the transform's y. Bounds are in world space.
    /// </summary>
    private float GetPlaceableBoundsMaxY(PlaceableObject placeable)
    {
        if (placeable == null)
            return 0f;

        Collider collider = placeable.GetComponent<Collider>();
        if (collider == null)
            collider = placeable.GetComponentInChildren<Collider>();

        if (collider != null)
            return collider.bounds.max.y;

        Renderer renderer = placeable.GetComponent<Renderer>();
        if (renderer == null)
            renderer = placeable.GetComponentInChildren<Renderer>();

        if (renderer != null)
            return renderer.bounds.max.y;

        return placeable.transform.position.y;
    }

    /// <summary>
    /// Uses the same source order as GetPlaceableBoundsMaxY. The result places static scene objects
    /// on the grid.
    /// </summary>
    private Vector3 GetPlaceableBoundsCenter(PlaceableObject placeable)
    {
        if (placeable == null)
            return Vector3.zero;

        Collider collider = placeable.GetComponent<Collider>();
        if (collider == null)
            collider = placeable.GetComponentInChildren<Collider>();

        if (collider != null)
            return collider.bounds.center;

        Renderer renderer = placeable.GetComponent<Renderer>();
        if (renderer == null)
            renderer = placeable.GetComponentInChildren<Renderer>();

        if (renderer != null)
            return renderer.bounds.center;

        return placeable.transform.position;
    }

    private bool IsSupportAllowed(ShopItemData item, KitchenSupportType supportType)
    {
        if (item == null)
            return false;

        // With no validSupports listed, only Counter supports are accepted.
        if (item.validSupports == null || item.validSupports.Length == 0)
            return supportType == KitchenSupportType.Counter;

        for (int i = 0; i < item.validSupports.Length; i++)
        {
            if (item.validSupports[i] == supportType)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Counter-top items ignore floorRotation and take the Y rotation recorded for the floor item
    /// below, then the item's offset; outside the grid they get the offset alone. Floor items apply
    /// the offset after the given rotation.
    /// </summary>
    public Quaternion GetPlacementRotation(ShopItemData itemData, Vector2Int cell, Quaternion floorRotation)
    {
        if (itemData == null)
            return floorRotation;

        if (itemData.allowedSurface == PlacementSurfaceType.CounterTop)
        {
            if (cells.ContainsKey(cell))
                return Quaternion.Euler(0f, cells[cell].baseRotationY, 0f) * Quaternion.Euler(itemData.placementRotationOffset);

            return Quaternion.Euler(itemData.placementRotationOffset);
        }

        return floorRotation * Quaternion.Euler(itemData.placementRotationOffset);
    }

    public bool PlaceObject(ShopItemData itemData, Vector2Int cell, Quaternion rotation)
    {
        if (itemData == null || itemData.realPrefab == null)
            return false;

        Quaternion finalRotation = GetPlacementRotation(itemData, cell, rotation);
        return PlaceObjectInternal(itemData, cell, finalRotation);
    }

    /// <summary>
    /// Skips GetPlacementRotation, since a saved rotation already includes the support alignment
    /// and the offset.
    /// </summary>
    public bool PlaceObjectFromSave(ShopItemData itemData, Vector2Int cell, Quaternion savedFinalRotation)
    {
        if (itemData == null || itemData.realPrefab == null)
            return false;

        return PlaceObjectInternal(itemData, cell, savedFinalRotation);
    }

    private bool PlaceObjectInternal(ShopItemData itemData, Vector2Int cell, Quaternion finalRotation)
    {
        if (itemData == null || itemData.realPrefab == null)
            return false;

        // Snaps to the nearest quarter turn and drops any X or Z tilt. For example, 100 degrees
        // becomes 1.11 and then 90. Mathf.Round sends halves to the even number, so 135 becomes
        // 180 and 225 also becomes 180.
        float yRotation = Mathf.Round(finalRotation.eulerAngles.y / 90f) * 90f;
        Quaternion roundedRotation = Quaternion.Euler(0f, yRotation, 0f);

        // The check is repeated at the snapped rotation, and on failure nothing is instantiated or
        // marked.
        if (!CanPlaceObject(itemData, cell, roundedRotation))
            return false;

        Vector3 worldPos = GetPlacementWorldPosition(itemData, cell);

        GameObject obj = Instantiate(
            itemData.realPrefab,
            worldPos,
            roundedRotation
        );

        // A prefab without PlaceableObject is still spawned and its cells are still marked, but
        // the scene scans that look for PlaceableObject will not find it.
        PlaceableObject placeable = obj.GetComponent<PlaceableObject>();

        if (placeable != null)
        {
            placeable.itemId = itemData.id;
            placeable.gridPosition = cell;
            // The rotated size is stored here. Footprint recomputation instead uses the item
            // data's unrotated size with rotationY whenever the item data is found.
            placeable.gridSize = GetRotatedGridSize(itemData.gridSize, yRotation);
            placeable.rotationY = yRotation;
            placeable.placedSurface = itemData.allowedSurface;
            placeable.isStaticSceneObject = false;
        }

        // The unrotated size is passed together with yRotation so that GetFootprintCells performs
        // the swap itself.
        List<Vector2Int> footprint = GetFootprintCells(cell, itemData.gridSize, yRotation);
        for (int i = 0; i < footprint.Count; i++)
        {
            Vector2Int c = footprint[i];

            if (!cells.ContainsKey(c))
                continue;

            if (itemData.allowedSurface == PlacementSurfaceType.Floor)
            {
                cells[c].baseOccupied = true;
                cells[c].baseItemId = itemData.id;
                // Recording the rotation lets counter-top items placed later align with this floor
                // item through GetPlacementRotation.
                cells[c].baseRotationY = yRotation;
            }
            else if (itemData.allowedSurface == PlacementSurfaceType.CounterTop)
            {
                cells[c].topOccupied = true;
                cells[c].topItemId = itemData.id;
            }
        }

        return true;
    }

    /// <summary>
    /// Starts from the cell centre at height 0.01. Only movable counter-top items are lifted to the
    /// support's hold height, and every item then adds its placementPositionOffset.
    /// </summary>
    public Vector3 GetPlacementWorldPosition(ShopItemData itemData, Vector2Int cell)
    {
        Vector3 pos = CellToWorld(cell);

        if (itemData != null &&
            itemData.allowedSurface == PlacementSurfaceType.CounterTop &&
            itemData.isGameplayMovable)
        {
            pos.y = GetSupportHoldHeight(cell);
        }

        if (itemData != null)
        {
            pos += itemData.placementPositionOffset;
        }

        return pos;
    }

    /// <summary>
    /// Static scene objects and items missing from the database cannot be picked up. On success it
    /// clears the item's occupancy layer and destroys the object. itemData can be non-null even
    /// when the method returns false, for example when CanPickUpPlacedObject refuses.
    /// </summary>
    public bool TryPickUpPlacedObject(PlaceableObject placedObject, out ShopItemData itemData)
    {
        itemData = null;

        if (placedObject == null)
            return false;

        if (placedObject.isStaticSceneObject)
            return false;

        if (shopDatabase == null)
            return false;

        itemData = shopDatabase.GetById(placedObject.itemId);

        if (itemData == null)
            return false;

        if (!CanPickUpPlacedObject(placedObject))
            return false;

        ClearPlacedObjectCells(placedObject, itemData);

        // Destroy takes effect only at the end of the frame. Deactivating first makes the scene
        // scans that check activeInHierarchy skip the object in the meantime.
        placedObject.gameObject.SetActive(false);
        Destroy(placedObject.gameObject);

        return true;
    }

    public bool CanPickUpPlacedObject(PlaceableObject placedObject)
    {
        if (placedObject == null)
            return false;

        if (placedObject.isStaticSceneObject)
            return false;

        // Any top-occupied cell under the floor object blocks pickup, whichever item is on top.
        if (placedObject.placedSurface == PlacementSurfaceType.Floor &&
            HasPlacedTopObjectOnFootprint(placedObject))
        {
            return false;
        }

        // Pickup is also refused while any attached storage, support or station holds something,
        // while a sink has dirty dishes, or while a table is dirty or occupied.
        CounterRuntimeStorage counterStorage = placedObject.GetComponent<CounterRuntimeStorage>();
        if (counterStorage != null && counterStorage.HasObject)
            return false;

        KitchenGameplaySupport support = placedObject.GetComponent<KitchenGameplaySupport>();
        if (support != null && support.HasObject)
            return false;

        ProcessStation processStation = placedObject.GetComponent<ProcessStation>();
        if (processStation != null && processStation.HasObject)
            return false;

        SinkStation sinkStation = placedObject.GetComponent<SinkStation>();
        if (sinkStation != null && sinkStation.HasDirtyDishes)
            return false;

        TableStation tableStation = placedObject.GetComponent<TableStation>();
        if (tableStation != null)
        {
            if (!tableStation.IsClean || tableStation.IsOccupied)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Reads the cell flags rather than scanning the scene.
    /// </summary>
    private bool HasPlacedTopObjectOnFootprint(PlaceableObject placedObject)
    {
        if (placedObject == null)
            return false;

        List<Vector2Int> footprint = GetPlacedObjectFootprintCells(placedObject);

        for (int i = 0; i < footprint.Count; i++)
        {
            Vector2Int c = footprint[i];
            if (!cells.ContainsKey(c))
                continue;

            if (cells[c].topOccupied)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Clears only the layer that matches itemData.allowedSurface on the recomputed footprint,
    /// without checking that the recorded item id in each cell matches.
    /// </summary>
    private void ClearPlacedObjectCells(PlaceableObject placedObject, ShopItemData itemData)
    {
        if (placedObject == null || itemData == null)
            return;

        List<Vector2Int> footprint = GetPlacedObjectFootprintCells(placedObject);

        for (int i = 0; i < footprint.Count; i++)
        {
            Vector2Int c = footprint[i];

            if (!cells.ContainsKey(c))
                continue;

            if (itemData.allowedSurface == PlacementSurfaceType.Floor)
            {
                cells[c].baseOccupied = false;
                cells[c].baseItemId = null;
                cells[c].baseRotationY = 0f;
            }
            else if (itemData.allowedSurface == PlacementSurfaceType.CounterTop)
            {
                cells[c].topOccupied = false;
                cells[c].topItemId = null;
            }
        }
    }

    /// <summary>
    /// Uses one of three sources: the item data's size with the stored position and rotation; for
    /// static scene objects without item data, the cell under the bounds centre as the anchor with
    /// the object's own gridSize; otherwise the stored values alone.
    /// </summary>
    private List<Vector2Int> GetPlacedObjectFootprintCells(PlaceableObject placedObject)
    {
        if (placedObject == null)
            return new List<Vector2Int>();

        ShopItemData itemData = GetShopItemDataForPlacedObject(placedObject);

        if (itemData != null)
        {
            return GetFootprintCells(
                placedObject.gridPosition,
                itemData.gridSize,
                placedObject.rotationY
            );
        }

        if (placedObject.isStaticSceneObject)
        {
            Vector3 center = GetPlaceableBoundsCenter(placedObject);
            // The centre is used because GetFootprintCells centres the footprint on its anchor.
            Vector2Int originCell = WorldToCell(center);

            return GetFootprintCells(
                originCell,
                placedObject.gridSize,
                placedObject.rotationY
            );
        }

        return GetFootprintCells(
            placedObject.gridPosition,
            placedObject.gridSize,
            placedObject.rotationY
        );
    }

    /// <summary>
    /// Returns null when there is no database or the id is empty; otherwise it returns whatever
    /// GetById gives back.
    /// </summary>
    private ShopItemData GetShopItemDataForPlacedObject(PlaceableObject placedObject)
    {
        if (placedObject == null)
            return null;

        if (shopDatabase == null)
            return null;

        if (string.IsNullOrEmpty(placedObject.itemId))
            return null;

        return shopDatabase.GetById(placedObject.itemId);
    }

    /// <summary>
    /// The anchor sits at the footprint's centre, leaning toward lower coordinates on even sides. A
    /// 3x2 item at 0 degrees anchored at (5,5) gets offsetX -1 and offsetY 0, covering x 4-6 and y
    /// 5-6. At 90 degrees it becomes 2x3 with offsetX 0 and offsetY -1, covering x 5-6 and y 4-6.
    /// </summary>
    public List<Vector2Int> GetFootprintCells(Vector2Int anchorCell, Vector2Int size, float rotationY)
    {
        List<Vector2Int> result = new List<Vector2Int>();

        Vector2Int rotated = GetRotatedGridSize(size, rotationY);

        int offsetX = -Mathf.FloorToInt((rotated.x - 1) / 2f);
        int offsetY = -Mathf.FloorToInt((rotated.y - 1) / 2f);

        for (int x = 0; x < rotated.x; x++)
        {
            for (int y = 0; y < rotated.y; y++)
            {
                Vector2Int c = new Vector2Int(
                    anchorCell.x + offsetX + x,
                    anchorCell.y + offsetY + y
                );

                result.Add(c);
            }
        }

        return result;
    }

    /// <summary>
    /// Sizes below 1 become 1. The angle is reduced to the range 0-359, so -90 becomes 270 and
    /// swaps the sides, while 180 leaves them unchanged.
    /// </summary>
    private Vector2Int GetRotatedGridSize(Vector2Int size, float rotationY)
    {
        size.x = Mathf.Max(1, size.x);
        size.y = Mathf.Max(1, size.y);

        int normalized = Mathf.RoundToInt(rotationY) % 360;

        if (normalized < 0)
            normalized += 360;

        if (normalized == 90 || normalized == 270)
            return new Vector2Int(size.y, size.x);

        return size;
    }

    private bool DoesPlacedObjectOccupyCell(PlaceableObject placed, Vector2Int cell)
    {
        if (placed == null)
            return false;

        // The footprint is recomputed on every call.
        List<Vector2Int> footprint = GetPlacedObjectFootprintCells(placed);

        for (int i = 0; i < footprint.Count; i++)
        {
            if (footprint[i] == cell)
                return true;
        }

        return false;
    }

    /// <summary>
    /// The height is ignored. For example, (3.9, 1, -0.2) maps to (3, -1), which lies outside the
    /// grid.
    /// </summary>
    public Vector2Int WorldToCell(Vector3 worldPos)
    {
        return new Vector2Int(
            Mathf.FloorToInt(worldPos.x),
            Mathf.FloorToInt(worldPos.z)
        );
    }

    public Vector3 CellToWorld(Vector2Int cell)
    {
        // Returns the cell centre, slightly above the floor.
        return new Vector3(cell.x + 0.5f, 0.01f, cell.y + 0.5f);
    }

    public Vector2Int GetCellInFront(Vector3 worldPos, Vector3 forward)
    {
        // Flattening removes any vertical tilt. A near-vertical forward (squared length under
        // 0.001) returns the caller's own cell.
        Vector3 dir = forward;
        dir.y = 0;

        if (dir.sqrMagnitude < 0.001f)
            return WorldToCell(worldPos);

        dir.Normalize();

        // Steps one unit ahead. At (2.5, 0, 2.5), facing +X reaches (3.5, 0, 2.5), which is cell
        // (3,2); a 45-degree heading reaches about (3.21, 3.21), which is cell (3,3).
        Vector3 front = worldPos + dir * 1f;

        return WorldToCell(front);
    }
}
