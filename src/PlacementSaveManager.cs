/*
 * Saves, clears and rebuilds the furniture layout the player has placed, using the game's single
 * save file. CapturePlacedObjects turns each eligible PlaceableObject into an item id, a grid cell
 * and a snapped rotation. LoadPlacedObjects takes such a list and first removes the current
 * placeable objects and their grid cell flags. It then places floor items before countertop items
 * through the GridManager. Item ids are resolved through up to three catalogs in a fixed order,
 * and empty references are looked up in the scene before each load or clear.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlacementSaveManager : MonoBehaviour
{
    [Header("References")]
    public GridManager gridManager;
    public PlacementInventory placementInventory;
    public ShopDatabase shopDatabase;

    /// <summary>
    /// When the flag below is true and there is no SaveGameManager instance at Start, this
    /// component reads the save file itself and rebuilds the layout.
    /// </summary>
    [Header("Load")]
    [SerializeField] private bool loadPlacedObjectsOnStartIfNoSaveGameManager = true;

    private void Awake()
    {
        AutoFindReferences();
    }

    private void Start()
    {
        // Repeated here so that a GridManager or inventory that did not exist at Awake can still
        // be picked up. Fields that are already set are left alone.
        AutoFindReferences();

        // Fallback: solo si NO hay SaveGameManager se carga el mobiliario
        // por su cuenta al arrancar.
        if (!loadPlacedObjectsOnStartIfNoSaveGameManager)
        {
            return;
        }
        if (SaveGameManager.Instance != null)
        {
            return;
        }

        SaveGameData saveData;
        // When TryLoadData reports failure, nothing is cleared and the scene stays as it is.
        if (!SaveGameManager.TryLoadData(out saveData))
        {
            return;
        }

        LoadPlacedObjects(saveData.placedObjects);
    }

    public List<PlacedObjectSaveData> CapturePlacedObjects()
    {
        List<PlacedObjectSaveData> placedObjectsSave = new List<PlacedObjectSaveData>();
        PlaceableObject[] placedObjects = Object.FindObjectsByType<PlaceableObject>(FindObjectsSortMode.None);

        foreach (PlaceableObject placedObject in placedObjects)
        {
            // Static scene objects are skipped here and also survive ClearPlacedObjects, so a load
            // neither saves nor duplicates them. An object without an item id could not be
            // resolved on load.
            if (placedObject == null || placedObject.isStaticSceneObject || string.IsNullOrEmpty(placedObject.itemId))
            {
                continue;
            }

            // Inactive objects and preview copies, recognised by the name suffix, are not written.
            // ClearPlacedObjects still destroys them.
            if (!placedObject.gameObject.activeInHierarchy || placedObject.gameObject.name.Contains("_RuntimePreview"))
            {
                continue;
            }

            // Snaps to the nearest multiple of 90, and Mathf.Round sends halves to the even
            // number. For example, 87 gives 0.97, which becomes 1 and then 90; 135 gives 1.5,
            // which becomes 2 and then 180; 45 gives 0.5, which becomes 0 and then 0.
            float rotationYSnapped = Mathf.Round(placedObject.rotationY / 90f) * 90f;
            PlacedObjectSaveData data = new PlacedObjectSaveData
            {
                itemId = placedObject.itemId,
                x = placedObject.gridPosition.x,
                y = placedObject.gridPosition.y,
                rotationY = rotationYSnapped
            };

            placedObjectsSave.Add(data);
        }

        return placedObjectsSave;
    }

    /// <summary>
    /// Guarda usando el sistema de guardado unico del juego.
    /// </summary>
    public void SavePlacedObjects()
    {
        if (SaveGameManager.Instance != null)
        {
            SaveGameManager.Instance.SaveGame(null);
            return;
        }

        // Without a SaveGameManager nothing is written at all, and only this warning is logged.
        Debug.LogWarning("[PlacementSaveManager] No hay SaveGameManager en escena. No se ha guardado el layout.");
    }

    /// <summary>
    /// Carga el mobiliario desde el sistema de guardado unico del juego.
    /// </summary>
    public void LoadPlacedObjects()
    {
        SaveGameData saveData;
        if (!SaveGameManager.TryLoadData(out saveData))
        {
            return;
        }

        LoadPlacedObjects(saveData.placedObjects);
    }

    /// <summary>
    /// Clear/load propio: limpia el mobiliario colocable actual y coloca el layout pedido.
    /// No depende del comportamiento Clear/load de GridManager.
    /// </summary>
    public void LoadPlacedObjects(List<PlacedObjectSaveData> placedObjects)
    {
        AutoFindReferences();
        // Without a GridManager nothing can be placed, so the method returns before anything is
        // cleared.
        if (gridManager == null)
        {
            return;
        }

        // Clearing comes before the null check, so passing null empties the layout and places
        // nothing.
        ClearPlacedObjects();
        if (placedObjects == null)
        {
            return;
        }

        // Mobiliario fisico primero; los objetos que viajan encima de una
        // mesa se cargan despues, cuando su superficie ya esta colocada.
        LoadBySurface(placedObjects, PlacementSurfaceType.Floor);
        // Each pass walks the whole list, so every floor item is placed before any countertop
        // item, whatever order the list has.
        LoadBySurface(placedObjects, PlacementSurfaceType.CounterTop);
    }

    private void LoadBySurface(List<PlacedObjectSaveData> placedObjects, PlacementSurfaceType surfaceType)
    {
        for (int i = 0; i < placedObjects.Count; i++)
        {
            PlacedObjectSaveData data = placedObjects[i];
            if (data == null)
            {
                continue;
            }

            // Ids that no catalog resolves are skipped without notice. Items whose allowed surface
            // differs from this pass are also skipped, so an item of any surface other than these
            // two is never loaded.
            ShopItemData itemData = GetItemDataById(data.itemId);
            if (itemData == null || itemData.allowedSurface != surfaceType)
            {
                continue;
            }

            Vector2Int gridPosition = new Vector2Int(data.x, data.y);
            // The saved value is snapped again with the same rounding as in CapturePlacedObjects,
            // so a hand-edited angle such as 100 still loads as 90.
            float rotationYSnapped = Mathf.Round(data.rotationY / 90f) * 90f;
            Quaternion rotation = Quaternion.Euler(0f, rotationYSnapped, 0f);
            gridManager.PlaceObjectFromSave(itemData, gridPosition, rotation);
        }
    }

    /// <summary>
    /// Borra el archivo de guardado unico completo.
    /// </summary>
    public void ResetSaveFile()
    {
        // Removes the layout from the scene as well as the file from disk.
        ClearPlacedObjects();
        SaveGameManager.DeleteSaveFile();
        Debug.Log("[PlacementSaveManager] Guardado completo eliminado.");
    }

    /// <summary>
    /// Destruye los objetos colocables actuales y limpia las celdas del GridManager.
    /// No toca el ShopDatabase ni el PlacementInventory.
    /// </summary>
    public void ClearPlacedObjects()
    {
        AutoFindReferences();

        // Unlike CapturePlacedObjects, this also takes inactive objects and preview copies; only
        // static scene objects are spared.
        PlaceableObject[] placedObjects = Object.FindObjectsByType<PlaceableObject>(FindObjectsSortMode.None);

        foreach (PlaceableObject placedObject in placedObjects)
        {
            if (placedObject == null || placedObject.isStaticSceneObject)
            {
                continue;
            }

            Vector2Int gridPosition = placedObject.gridPosition;

            // Only the layer that matches the item's surface is reset. A countertop item clears
            // just the top fields, so a floor item underneath stays registered in that cell. When
            // the id resolves to no item, both layers are cleared.
            if (gridManager != null && gridManager.cells.ContainsKey(gridPosition))
            {
                ShopItemData itemData = GetItemDataById(placedObject.itemId);

                if (itemData != null)
                {
                    if (itemData.allowedSurface == PlacementSurfaceType.Floor)
                    {
                        gridManager.cells[gridPosition].baseOccupied = false;
                        gridManager.cells[gridPosition].baseItemId = null;
                        gridManager.cells[gridPosition].baseRotationY = 0f;
                    }
                    else if (itemData.allowedSurface == PlacementSurfaceType.CounterTop)
                    {
                        gridManager.cells[gridPosition].topOccupied = false;
                        gridManager.cells[gridPosition].topItemId = null;
                    }
                }
                else
                {
                    gridManager.cells[gridPosition].baseOccupied = false;
                    gridManager.cells[gridPosition].topOccupied = false;
                    gridManager.cells[gridPosition].baseItemId = null;
                    gridManager.cells[gridPosition].topItemId = null;
                    gridManager.cells[gridPosition].baseRotationY = 0f;
                }
            }

            // Unity carries out Destroy at the end of the frame, so these objects can still be
            // found until then, although their cells are already freed.
            Destroy(placedObject.gameObject);
        }
    }

    /// <summary>
    /// The lookup order is the scene's catalog, then the GridManager's catalog, then the
    /// inventory's own lookup, whose result is returned even when it is null. A null or blank id
    /// returns null at once. When shopDatabase was copied from the GridManager, the second lookup
    /// repeats the first.
    /// </summary>
    private ShopItemData GetItemDataById(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return null;
        }

        // Catalogo principal: el que referencia la escena.
        if (shopDatabase != null)
        {
            ShopItemData itemData = shopDatabase.GetById(id);
            if (itemData != null) return itemData;
        }

        // Fallback: si el catalogo principal no resuelve el id,
        // se prueba la DB del GridManager.
        if (gridManager != null && gridManager.shopDatabase != null)
        {
            ShopItemData itemData = gridManager.shopDatabase.GetById(id);
            if (itemData != null) return itemData;
        }

        if (placementInventory != null)
        {
            return placementInventory.GetItemDataById(id);
        }

        return null;
    }

    private void AutoFindReferences()
    {
        if (gridManager == null)
        {
            gridManager = Object.FindFirstObjectByType<GridManager>();
        }

        if (placementInventory == null)
        {
            placementInventory = Object.FindFirstObjectByType<PlacementInventory>();
        }

        if (shopDatabase == null)
        {
            // The catalog comes from the GridManager first and from the inventory only when the
            // GridManager has none. The return only skips the inventory branch.
            if (gridManager != null && gridManager.shopDatabase != null)
            {
                shopDatabase = gridManager.shopDatabase;
                return;
            }

            if (placementInventory != null && placementInventory.shopDatabase != null)
            {
                shopDatabase = placementInventory.shopDatabase;
            }
        }
    }

    [ContextMenu("Save Full Game")]
    public void SavePlacementFromInspector()
    {
        SavePlacedObjects();
    }

    [ContextMenu("Load Placement From Full Save")]
    public void LoadPlacementFromInspector()
    {
        LoadPlacedObjects();
    }

    /// <summary>
    /// These Inspector menu entries run the public methods above. This one deletes the whole save
    /// file, not only the layout.
    /// </summary>
    [ContextMenu("Reset Full Save File")]
    public void ResetSaveFileFromInspector()
    {
        ResetSaveFile();
    }
}
