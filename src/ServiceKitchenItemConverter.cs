/*
 * When the game enters service mode, turns counter-top placeables that have a replace recipe into
 * kitchen items mounted on the floor-surface object in the same grid cell. It subscribes to
 * GameModeManager.OnModeChanged from OnEnable or Start, whichever first finds the manager. Start
 * also converts once if service mode is already active. Conversion first collects candidates from
 * all PlaceableObjects. For each one it builds the kitchen object under the support and registers
 * it with the support's storage. Only on success does it clear the top grid cell and destroy the
 * original.
 */
using UnityEngine;

public class ServiceKitchenItemConverter : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GridManager gridManager;
    [SerializeField] private ReplaceItemDatabase replaceItemDatabase;

    [Header("Debug")]
    [SerializeField] private bool debugLogs = true;

    /// <summary>
    /// Prevents double subscription, since both OnEnable and Start call TrySubscribe, and lets
    /// OnDisable unsubscribe only when subscribed.
    /// </summary>
    private bool isSubscribed;

    private void Awake()
    {
        if (gridManager == null)
        {
            gridManager = Object.FindFirstObjectByType<GridManager>();
        }
    }

    private void OnEnable()
    {
        TrySubscribe();
    }

    private void Start()
    {
        // A second attempt, for the case where OnEnable ran while GameModeManager.Instance was
        // still null.
        TrySubscribe();

        if (GameModeManager.Instance != null && GameModeManager.Instance.IsServiceMode)
        {
            ConvertAllReplaceableTopObjects();
        }
    }

    private void OnDisable()
    {
        TryUnsubscribe();
    }

    private void TrySubscribe()
    {
        if (isSubscribed)
        {
            return;
        }

        if (GameModeManager.Instance == null)
        {
            Log("No se pudo suscribir: GameModeManager.Instance = null");
            return;
        }

        GameModeManager.Instance.OnModeChanged += OnGameModeChanged;
        isSubscribed = true;

        Log("Suscrito a GameModeManager.OnModeChanged");
    }

    private void TryUnsubscribe()
    {
        if (!isSubscribed)
        {
            return;
        }

        if (GameModeManager.Instance != null)
        {
            GameModeManager.Instance.OnModeChanged -= OnGameModeChanged;
        }

        // Cleared even when the manager is gone, so a later OnEnable subscribes again.
        isSubscribed = false;
    }

    private void OnGameModeChanged(GameMode mode)
    {
        Log($"OnGameModeChanged recibido: {mode}");

        if (mode != GameMode.Service)
        {
            return;
        }

        ConvertAllReplaceableTopObjects();
    }

    private void ConvertAllReplaceableTopObjects()
    {
        if (gridManager == null)
        {
            Log("Cancelado: gridManager = null");
            return;
        }

        if (replaceItemDatabase == null)
        {
            Log("Cancelado: replaceItemDatabase = null");
            return;
        }

        // With FindObjectsSortMode.None the order is unspecified, so items are converted in no
        // particular order.
        PlaceableObject[] allPlaceables = Object.FindObjectsByType<PlaceableObject>(FindObjectsSortMode.None);
        // All filtering finishes before any conversion starts, so the logged count reflects the
        // scene before objects are destroyed.
        System.Collections.Generic.List<PlaceableObject> candidates =
            new System.Collections.Generic.List<PlaceableObject>();

        for (int i = 0; i < allPlaceables.Length; i++)
        {
            PlaceableObject placed = allPlaceables[i];

            if (placed == null)
            {
                continue;
            }

            // Only counter-top items are converted. Floor-surface objects act as their supports.
            if (placed.placedSurface != PlacementSurfaceType.CounterTop)
            {
                continue;
            }

            ReplaceItemRecipeData recipe = replaceItemDatabase.GetRecipeFromPlaceableId(placed.itemId);

            if (recipe == null)
            {
                continue;
            }

            if (recipe.resultKitchenItem == null)
            {
                continue;
            }

            if (recipe.resultKitchenItem.prefab == null)
            {
                continue;
            }

            candidates.Add(placed);
        }

        Log($"Candidatos encontrados: {candidates.Count}");

        for (int i = 0; i < candidates.Count; i++)
        {
            ConvertPlacedObject(candidates[i]);
        }
    }

    private void ConvertPlacedObject(PlaceableObject topPlaced)
    {
        if (topPlaced == null)
        {
            return;
        }

        Vector2Int cell = topPlaced.gridPosition;
        string topItemId = topPlaced.itemId;

        // The recipe is looked up and validated again, so this method does not rely on the
        // caller's filtering.
        ReplaceItemRecipeData recipe = replaceItemDatabase.GetRecipeFromPlaceableId(topItemId);

        if (recipe == null || recipe.resultKitchenItem == null || recipe.resultKitchenItem.prefab == null)
        {
            Log($"Sin receta válida para {topItemId}");
            return;
        }

        // The support is the floor-surface object occupying the same cell as the top item.
        if (!gridManager.TryGetPlacedObjectAtCell(cell, PlacementSurfaceType.Floor, out PlaceableObject supportPlaced))
        {
            Log($"No hay soporte base en celda {cell} para {topItemId}");
            return;
        }

        if (supportPlaced == null)
        {
            Log($"Soporte base null en celda {cell}");
            return;
        }

        GameObject kitchenObject = CreateKitchenObject(recipe.resultKitchenItem, supportPlaced.transform, cell);

        if (kitchenObject == null)
        {
            Log($"No se pudo crear KitchenItem para {topItemId}");
            return;
        }

        if (!TryRegisterInSupport(kitchenObject, supportPlaced))
        {
            Log($"No se pudo registrar {recipe.resultKitchenItem.id} en {supportPlaced.name}");
            // Rollback: the new object is discarded and the original top item stays in place.
            Destroy(kitchenObject);
            return;
        }

        // The grid cell is marked free here. Unity's Destroy removes the object only at the end of
        // the frame.
        ClearTopGridCell(cell);
        Destroy(topPlaced.gameObject);

        Log($"Convertido {topItemId} -> {recipe.resultKitchenItem.id} en celda {cell}");
    }

    private GameObject CreateKitchenObject(KitchenItemData itemData, Transform parent, Vector2Int cell)
    {
        if (itemData == null)
        {
            return null;
        }

        if (itemData.prefab == null)
        {
            return null;
        }

        if (parent == null)
        {
            return null;
        }

        GameObject obj = Instantiate(itemData.prefab, parent);

        ApplyKitchenItemData(obj, itemData);
        // Strips any PlaceableObject component the prefab carries, so the result is only a kitchen
        // item.
        RemovePlaceableObjectIfExists(obj);
        ApplyCounterTransform(obj, itemData, parent, cell);

        return obj;
    }

    private void ApplyKitchenItemData(GameObject obj, KitchenItemData itemData)
    {
        if (obj == null)
        {
            return;
        }

        if (itemData == null)
        {
            return;
        }

        KitchenItemInstance instance = obj.GetComponent<KitchenItemInstance>();

        if (instance == null)
        {
            // Prefabs without a KitchenItemInstance get one, so the converted object still
            // receives its item data.
            instance = obj.AddComponent<KitchenItemInstance>();
        }

        instance.SetItemData(itemData);
    }

    private void RemovePlaceableObjectIfExists(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }

        PlaceableObject placeableObject = obj.GetComponent<PlaceableObject>();

        if (placeableObject == null)
        {
            return;
        }

        Destroy(placeableObject);
    }

    private void ApplyCounterTransform(
        GameObject obj,
        KitchenItemData itemData,
        Transform parent,
        Vector2Int cell)
    {
        if (obj == null)
        {
            return;
        }

        if (itemData == null)
        {
            return;
        }

        if (parent == null)
        {
            return;
        }

        // Example: cell (3, 5) with a hold height of 1.0 targets the world point (3.5, 1.0, 5.5).
        float finalHeight = gridManager.GetHoldHeightAtCell(cell);
        Vector3 targetWorldPosition = new Vector3(
            cell.x + 0.5f,
            finalHeight,
            cell.y + 0.5f
        );

        // Converted into the support's local space, so counterLocalPosition is applied relative to
        // the support's rotation and scale.
        Vector3 localPosition = parent.InverseTransformPoint(targetWorldPosition);
        localPosition += itemData.counterLocalPosition;

        obj.transform.localPosition = localPosition;
        // The local rotation is set outright from the item's Euler angles, replacing the prefab's
        // own rotation.
        obj.transform.localRotation = Quaternion.Euler(itemData.counterLocalRotation);
    }

    private bool TryRegisterInSupport(GameObject kitchenObject, PlaceableObject supportPlaced)
    {
        if (kitchenObject == null)
        {
            return false;
        }

        if (supportPlaced == null)
        {
            return false;
        }

        // KitchenGameplaySupport takes priority, with CounterRuntimeStorage as the fallback. A
        // support with neither fails registration.
        KitchenGameplaySupport gameplaySupport = supportPlaced.GetComponent<KitchenGameplaySupport>();

        if (gameplaySupport != null)
        {
            return gameplaySupport.TryPlaceObject(kitchenObject);
        }

        CounterRuntimeStorage runtimeStorage = supportPlaced.GetComponent<CounterRuntimeStorage>();

        if (runtimeStorage != null)
        {
            return runtimeStorage.TrySetObject(kitchenObject);
        }

        return false;
    }

    private void ClearTopGridCell(Vector2Int cell)
    {
        if (gridManager == null)
        {
            return;
        }

        // A cell missing from the grid dictionary is skipped silently.
        if (!gridManager.cells.ContainsKey(cell))
        {
            return;
        }

        gridManager.cells[cell].topOccupied = false;
        gridManager.cells[cell].topItemId = null;
    }

    private void Log(string message)
    {
        if (!debugLogs)
        {
            return;
        }

        Debug.Log($"[ServiceKitchenItemConverter] {message}", this);
    }
}
