/*
 * Turns the player's tap and hold input into kitchen actions on the grid cell directly in front of
 * the player, and shows a tap or hold prompt for the action that input would perform there. Each
 * frame, Update rebuilds the prompts through a priority chain of Show* checks and then advances
 * any hold in progress. A tap runs a matching chain of Try* actions in HandlePlace and stops at
 * the first that succeeds. Holding starts washing at a sink or processing at a cutting station;
 * releasing, turning away or carrying anything cancels it. Plating and combining destroy the
 * source items and spawn result prefabs positioned by the counterLocalPosition and
 * counterLocalRotation offsets in KitchenItemData.
 */
using UnityEngine;

/// <summary>
/// Meant to sit on the player object: transform.position and transform.forward choose the front
/// cell, and the wall ray skips colliders under this transform.
/// </summary>
public class PlayerObserverInteractor : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private InputReader inputReader;
    /// <summary>
    /// Helpers called only from HandlePlace or RefreshPrompts use gridManager and carryController
    /// without their own null checks, because both entry points return early when either is
    /// missing.
    /// </summary>
    [SerializeField] private GridManager gridManager;
    [SerializeField] private PlayerCarryController carryController;
    [SerializeField] private KitchenCombinationDatabase combinationDatabase;
    [SerializeField] private PlatingRecipeDatabase platingRecipeDatabase;

    [Header("Prompts")]
    [SerializeField] private GameObject tapPromptObject;
    [SerializeField] private GameObject holdPromptObject;
    [SerializeField] private TapPromptUI tapPromptUI;
    [SerializeField] private HoldPromptUI holdPromptUI;

    [Header("Interaction Blocking")]
    [SerializeField] private bool blockInteractionThroughWalls = true;
    /// <summary>
    /// World-unit height above the player's pivot at which the blocking ray runs. It is added to
    /// both ends, so the ray stays level.
    /// </summary>
    [SerializeField] private float wallCheckHeight = 0.8f;

    /// <summary>
    /// At most one of these two is non-null. Only HandleInteractStarted assigns them: it clears
    /// both first and returns right after setting the sink.
    /// </summary>
    private CuttingStation activeCuttingStation;
    private SinkStation activeSinkStation;

    /// <summary>
    /// Subscriptions are paired with OnDisable. Assigning inputReader after the component is
    /// already enabled has no effect until it is disabled and enabled again.
    /// </summary>
    private void OnEnable()
    {
        if (inputReader != null)
        {
            inputReader.PlaceEvent += HandlePlace;
            inputReader.InteractStartedEvent += HandleInteractStarted;
            inputReader.InteractCanceledEvent += HandleInteractCanceled;
        }
    }

    private void OnDisable()
    {
        if (inputReader != null)
        {
            inputReader.PlaceEvent -= HandlePlace;
            inputReader.InteractStartedEvent -= HandleInteractStarted;
            inputReader.InteractCanceledEvent -= HandleInteractCanceled;
        }
    }

    /// <summary>
    /// RefreshPrompts runs first each frame. PlayTapFeedback later reads the active state it leaves
    /// on the tap prompt.
    /// </summary>
    private void Update()
    {
        RefreshPrompts();
        UpdateHoldProcess();
    }

    /// <summary>
    /// Tap handler that tries each action in priority order and stops at the first that reports
    /// success. For example, a carried dish in front of a table that accepts it is served, never
    /// combined. Dirty-dish pickup and sink storage come before serving, and plating comes before
    /// combining.
    /// </summary>
    private void HandlePlace()
    {
        if (gridManager == null || carryController == null)
            return;

        // Interaction is allowed when no GameModeManager exists. It is blocked only when one
        // exists and reports it is not in service mode.
        if (GameModeManager.Instance != null && !GameModeManager.Instance.IsServiceMode)
            return;

        // GridManager picks the cell from the pivot and facing, and every later step acts on this
        // one cell.
        Vector2Int frontCell = gridManager.GetCellInFront(
            transform.position,
            transform.forward
        );

        // A blocker between the player and the cell ends the tap before any state changes.
        if (IsInteractionBlockedByWall(frontCell))
            return;

        if (TryTakeDirtyDishFromTable(frontCell))
        {
            PlayTapFeedback();
            return;
        }

        if (TryStoreDirtyDishInSink(frontCell))
        {
            PlayTapFeedback();
            return;
        }

        if (TryServeDishToTable(frontCell))
        {
            PlayTapFeedback();
            return;
        }

        if (TryInteractWithTableStation(frontCell))
        {
            PlayTapFeedback();
            return;
        }

        if (TryPlateFrontObject(frontCell))
        {
            PlayTapFeedback();
            return;
        }

        if (TryCombineWithFrontObject(frontCell))
        {
            PlayTapFeedback();
            return;
        }

        if (TryInteractWithFrontGameplaySupport(frontCell))
        {
            PlayTapFeedback();
            return;
        }

        // These five share one feedback call. Because || short-circuits, only actions up to the
        // first success run.
        if (TryInteractWithFrontTop(frontCell) ||
            TryInteractWithIngredientStation(frontCell) ||
            TryInteractWithDishRackStation(frontCell) ||
            TryInteractWithTrashStation(frontCell) ||
            TryUseFrontCounter())
        {
            PlayTapFeedback();
        }
    }

    /// <summary>
    /// Hold start. A sink whose CanWash accepts the current carry state takes priority; the cutting
    /// path additionally requires empty hands and CanProcess.
    /// </summary>
    private void HandleInteractStarted()
    {
        if (GameModeManager.Instance != null && !GameModeManager.Instance.IsServiceMode)
            return;

        // Without a grid manager the wall check is skipped, but both station lookups below then
        // return null and nothing starts.
        if (gridManager != null)
        {
            Vector2Int frontCell = gridManager.GetCellInFront(transform.position, transform.forward);

            if (IsInteractionBlockedByWall(frontCell))
                return;
        }

        // Clearing both first keeps at most one of the two fields set.
        activeCuttingStation = null;
        activeSinkStation = null;

        SinkStation frontSinkStation = GetFrontSinkStation();

        if (frontSinkStation != null && frontSinkStation.CanWash(carryController))
        {
            activeSinkStation = frontSinkStation;
            activeSinkStation.BeginWash(carryController);
            return;
        }

        activeCuttingStation = GetFrontCuttingStation();

        if (activeCuttingStation == null)
            return;

        if (carryController != null && carryController.IsCarrying)
            return;

        if (!activeCuttingStation.CanProcess())
            return;

        activeCuttingStation.BeginProcess();
    }

    /// <summary>
    /// Release ends whichever hold is active and resets the progress display, even when nothing was
    /// running. Each station gets its cancel call before the fields are cleared.
    /// </summary>
    private void HandleInteractCanceled()
    {
        if (activeCuttingStation != null)
        {
            activeCuttingStation.CancelProcess();
        }

        if (activeSinkStation != null)
        {
            activeSinkStation.CancelWash();
        }

        activeCuttingStation = null;
        activeSinkStation = null;

        if (holdPromptUI != null)
        {
            holdPromptUI.ResetProgress();
        }
    }

    /// <summary>
    /// Both prompts are hidden first. Each Show* check then runs in priority order, and the first
    /// to show a prompt ends the chain, so at most one prompt is visible per frame. The order
    /// follows HandlePlace, with the hold-only sink wash check added after sink storage.
    /// </summary>
    private void RefreshPrompts()
    {
        if (tapPromptObject != null)
            tapPromptObject.SetActive(false);

        if (holdPromptObject != null)
            holdPromptObject.SetActive(false);

        // Prompts stay hidden when references are missing, outside service mode, or behind a wall
        // — the same cases in which HandlePlace does nothing.
        if (gridManager == null || carryController == null)
            return;

        if (GameModeManager.Instance != null && !GameModeManager.Instance.IsServiceMode)
            return;

        Vector2Int frontCell = gridManager.GetCellInFront(
            transform.position,
            transform.forward
        );

        if (IsInteractionBlockedByWall(frontCell))
            return;

        if (ShowTakeDirtyDishFromTablePrompt(frontCell))
            return;

        if (ShowStoreDirtyDishInSinkPrompt(frontCell))
            return;

        if (ShowWashSinkPrompt(frontCell))
            return;

        if (ShowServeDishToTablePrompt(frontCell))
            return;

        if (ShowTableStationPrompt(frontCell))
            return;

        // Plating is checked before combining, as in HandlePlace, so a pair with recipes in both
        // databases shows the prompt for the action a tap will try first.
        if (ShowFrontPlatingPrompt(frontCell))
            return;

        if (ShowFrontCombinationPrompt(frontCell))
            return;

        // Here the counter-top process station is checked before the floor gameplay support;
        // HandlePlace tries the support first.
        if (ShowFrontTopPrompt(frontCell))
            return;

        if (ShowFrontGameplaySupportPrompt(frontCell))
            return;

        if (ShowIngredientStationPrompt(frontCell))
            return;

        if (ShowDishRackStationPrompt(frontCell))
            return;

        if (ShowTrashStationPrompt(frontCell))
            return;

        ShowFrontCounterPrompt();
    }

    /// <summary>
    /// Repeats the guard checks of TryTakeDirtyDishFromTable without acting, so the prompt appears
    /// when that tap would be attempted.
    /// </summary>
    private bool ShowTakeDirtyDishFromTablePrompt(Vector2Int cell)
    {
        if (gridManager == null || carryController == null)
            return false;

        if (carryController.IsCarrying)
            return false;

        TableStation tableStation = GetTableStationAtCell(cell);

        if (tableStation == null)
            return false;

        if (!tableStation.CanTakeDirtyDish(carryController))
            return false;

        if (tapPromptObject != null)
            tapPromptObject.SetActive(true);

        return true;
    }

    /// <summary>
    /// Uses the same GetFrontSinkStation(cell) as TryStoreDirtyDishInSink, so both prefer a floor
    /// sink over a counter-top sink.
    /// </summary>
    private bool ShowStoreDirtyDishInSinkPrompt(Vector2Int cell)
    {
        SinkStation sinkStation = GetFrontSinkStation(cell);

        if (sinkStation == null)
            return false;

        if (!sinkStation.CanStoreDirtyDish(carryController))
            return false;

        if (tapPromptObject != null)
            tapPromptObject.SetActive(true);

        return true;
    }

    /// <summary>
    /// Uses the hold prompt rather than the tap prompt, because washing is driven by
    /// HandleInteractStarted and the per-frame tick.
    /// </summary>
    private bool ShowWashSinkPrompt(Vector2Int cell)
    {
        SinkStation sinkStation = GetFrontSinkStation(cell);

        if (sinkStation == null)
            return false;

        if (!sinkStation.CanWash(carryController))
            return false;

        if (holdPromptObject != null)
            holdPromptObject.SetActive(true);

        return true;
    }

    /// <summary>
    /// Shows the prompt for any carried object that has KitchenItemData. Whether the table accepts
    /// that dish is left to TryServeDish at tap time.
    /// </summary>
    private bool ShowServeDishToTablePrompt(Vector2Int cell)
    {
        if (gridManager == null || carryController == null)
            return false;

        if (!carryController.IsCarrying)
            return false;

        TableStation tableStation = GetTableStationAtCell(cell);

        if (tableStation == null)
            return false;

        if (!tableStation.CanServeDish())
            return false;

        KitchenItemData carriedData = GetKitchenItemData(carryController.CarriedObject);

        if (carriedData == null)
            return false;

        if (tapPromptObject != null)
            tapPromptObject.SetActive(true);

        return true;
    }

    /// <summary>
    /// Taking an order requires empty hands, and serving requires a carried item, so the two table
    /// prompts never compete with each other.
    /// </summary>
    private bool ShowTableStationPrompt(Vector2Int cell)
    {
        if (gridManager == null || carryController == null)
            return false;

        if (carryController.IsCarrying)
            return false;

        TableStation tableStation = GetTableStationAtCell(cell);

        if (tableStation == null)
            return false;

        if (!tableStation.CanTakeOrder())
            return false;

        if (tapPromptObject != null)
            tapPromptObject.SetActive(true);

        return true;
    }

    /// <summary>
    /// The front item comes from GetFrontCombinableKitchenItem, which looks at the support, then
    /// the process station, then counter storage. The held item is always the first argument to
    /// GetRecipe.
    /// </summary>
    private bool ShowFrontPlatingPrompt(Vector2Int cell)
    {
        if (platingRecipeDatabase == null || carryController == null || !carryController.IsCarrying)
            return false;

        KitchenItemData handData = GetKitchenItemData(carryController.CarriedObject);

        if (handData == null)
            return false;

        KitchenItemData frontData = GetFrontCombinableKitchenItem(cell);

        if (frontData == null)
            return false;

        PlatingRecipeData recipe = platingRecipeDatabase.GetRecipe(handData, frontData);

        if (recipe == null)
            return false;

        if (tapPromptObject != null)
            tapPromptObject.SetActive(true);

        return true;
    }

    /// <summary>
    /// Same lookup as plating, but against combinationDatabase.
    /// </summary>
    private bool ShowFrontCombinationPrompt(Vector2Int cell)
    {
        if (combinationDatabase == null || carryController == null || !carryController.IsCarrying)
            return false;

        KitchenItemData carriedData = GetKitchenItemData(carryController.CarriedObject);

        if (carriedData == null)
            return false;

        KitchenItemData frontData = GetFrontCombinableKitchenItem(cell);

        if (frontData == null)
            return false;

        KitchenCombinationRecipeData recipe = combinationDatabase.GetRecipe(carriedData, frontData);

        if (recipe == null)
            return false;

        if (tapPromptObject != null)
            tapPromptObject.SetActive(true);

        return true;
    }

    /// <summary>
    /// For an empty-handed player, a station that can process gets the hold prompt. Otherwise, a
    /// placeable carried item or a takeable station item gets the tap prompt. Because the hold case
    /// is tested first, a station that can both process and give up its item shows the hold prompt.
    /// </summary>
    private bool ShowFrontTopPrompt(Vector2Int cell)
    {
        if (!gridManager.TryGetPlacedObjectAtCell(cell, PlacementSurfaceType.CounterTop, out PlaceableObject topObject))
            return false;

        if (topObject == null)
            return false;

        ProcessStation station = topObject.GetComponent<ProcessStation>();

        if (station == null)
            return false;

        if (!carryController.IsCarrying && station.CanProcess())
        {
            if (holdPromptObject != null)
                holdPromptObject.SetActive(true);

            return true;
        }

        if (carryController.IsCarrying && station.CanPlaceObject(carryController.CarriedObject))
        {
            if (tapPromptObject != null)
                tapPromptObject.SetActive(true);

            return true;
        }

        if (!carryController.IsCarrying && station.CanTakeObject())
        {
            if (tapPromptObject != null)
                tapPromptObject.SetActive(true);

            return true;
        }

        return false;
    }

    /// <summary>
    /// A support that already holds something never shows a place prompt, even if CanPlaceObject
    /// would accept. With empty hands, CanTakeObject decides.
    /// </summary>
    private bool ShowFrontGameplaySupportPrompt(Vector2Int cell)
    {
        if (!gridManager.TryGetPlacedObjectAtCell(cell, PlacementSurfaceType.Floor, out PlaceableObject frontObject))
            return false;

        if (frontObject == null)
            return false;

        KitchenGameplaySupport support = frontObject.GetComponent<KitchenGameplaySupport>();

        if (support == null)
            return false;

        if (carryController.IsCarrying)
        {
            if (support.HasObject)
                return false;

            if (support.CanPlaceObject(carryController.CarriedObject))
            {
                if (tapPromptObject != null)
                    tapPromptObject.SetActive(true);

                return true;
            }

            return false;
        }

        if (!carryController.IsCarrying && support.CanTakeObject())
        {
            if (tapPromptObject != null)
                tapPromptObject.SetActive(true);

            return true;
        }

        return false;
    }

    /// <summary>
    /// The station lookup checks the floor object first, then the counter top. CanInteract receives
    /// the carry controller so the station can judge the current hand state.
    /// </summary>
    private bool ShowIngredientStationPrompt(Vector2Int cell)
    {
        IngredientStation station = GetIngredientStationAtCell(cell);

        if (station == null)
            return false;

        if (!station.CanInteract(carryController))
            return false;

        if (tapPromptObject != null)
            tapPromptObject.SetActive(true);

        return true;
    }

    /// <summary>
    /// The station decides from the carry controller whether a tap would do anything.
    /// </summary>
    private bool ShowDishRackStationPrompt(Vector2Int cell)
    {
        DishRackStation station = GetDishRackStationAtCell(cell);

        if (station == null)
            return false;

        if (!station.CanInteract(carryController))
            return false;

        if (tapPromptObject != null)
            tapPromptObject.SetActive(true);

        return true;
    }

    /// <summary>
    /// Trash is looked up only on the floor surface, as in TryInteractWithTrashStation.
    /// </summary>
    private bool ShowTrashStationPrompt(Vector2Int cell)
    {
        if (!gridManager.TryGetPlacedObjectAtCell(cell, PlacementSurfaceType.Floor, out PlaceableObject frontObject))
            return false;

        if (frontObject == null)
            return false;

        TrashStation station = frontObject.GetComponent<TrashStation>();

        if (station == null)
            return false;

        if (!station.CanTrash(carryController))
            return false;

        if (tapPromptObject != null)
            tapPromptObject.SetActive(true);

        return true;
    }

    /// <summary>
    /// Last fallback. GridManager resolves the counter in front from the player's pose rather than
    /// from the cell. The tap prompt shows for dropping into an empty storage or taking from a full
    /// one, the two cases TryUseFrontCounter handles.
    /// </summary>
    private void ShowFrontCounterPrompt()
    {
        if (!gridManager.TryGetFrontCounterDropPosition(
                transform.position,
                transform.forward,
                out _,
                out PlaceableObject counter,
                out _))
        {
            return;
        }

        CounterRuntimeStorage storage = counter.GetComponent<CounterRuntimeStorage>();

        if (storage == null)
            return;

        if (carryController.IsCarrying && !storage.HasObject)
        {
            if (tapPromptObject != null)
                tapPromptObject.SetActive(true);

            return;
        }

        if (!carryController.IsCarrying && storage.HasObject)
        {
            if (tapPromptObject != null)
                tapPromptObject.SetActive(true);
        }
    }

    /// <summary>
    /// The sink hold wins if it is set. With neither hold active, the progress display is reset
    /// every frame, which keeps it at zero between holds.
    /// </summary>
    private void UpdateHoldProcess()
    {
        if (activeSinkStation != null)
        {
            UpdateSinkHoldProcess();
            return;
        }

        if (activeCuttingStation != null)
        {
            UpdateCuttingHoldProcess();
            return;
        }

        if (holdPromptUI != null)
        {
            holdPromptUI.ResetProgress();
        }
    }

    /// <summary>
    /// Per-frame wash step. Turning away (the front sink differs, including when there is no sink)
    /// or carrying anything cancels the wash and clears the field. Otherwise the wash advances by
    /// this frame's delta time and the display shows Progress01.
    /// </summary>
    private void UpdateSinkHoldProcess()
    {
        if (GetFrontSinkStation() != activeSinkStation)
        {
            activeSinkStation.CancelWash();
            activeSinkStation = null;

            if (holdPromptUI != null)
                holdPromptUI.ResetProgress();

            return;
        }

        if (carryController != null && carryController.IsCarrying)
        {
            activeSinkStation.CancelWash();
            activeSinkStation = null;

            if (holdPromptUI != null)
                holdPromptUI.ResetProgress();

            return;
        }

        // TickWash receives the carry controller as well as delta time.
        activeSinkStation.TickWash(carryController, Time.deltaTime);

        if (holdPromptUI != null)
        {
            holdPromptUI.SetProgress(activeSinkStation.Progress01);
        }

        // Once the station stops reporting IsWashing, the field is cleared, so next frame
        // UpdateHoldProcess resets the display.
        if (!activeSinkStation.IsWashing)
        {
            activeSinkStation = null;
        }
    }

    /// <summary>
    /// Same cancel rules as the sink hold, but the cutting station is ticked with delta time alone.
    /// The field is not cleared by the station's own state; it stays until release or one of the
    /// cancel conditions.
    /// </summary>
    private void UpdateCuttingHoldProcess()
    {
        if (GetFrontCuttingStation() != activeCuttingStation)
        {
            activeCuttingStation.CancelProcess();
            activeCuttingStation = null;

            if (holdPromptUI != null)
            {
                holdPromptUI.ResetProgress();
            }

            return;
        }

        if (carryController != null && carryController.IsCarrying)
        {
            activeCuttingStation.CancelProcess();
            activeCuttingStation = null;

            if (holdPromptUI != null)
            {
                holdPromptUI.ResetProgress();
            }

            return;
        }

        activeCuttingStation.TickProcess(Time.deltaTime);

        if (holdPromptUI != null)
        {
            holdPromptUI.SetProgress(activeCuttingStation.Progress01);
        }
    }

    /// <summary>
    /// Looks only at the counter-top surface of the front cell. Returns null when there is no grid
    /// manager, no object there, or an object without a CuttingStation.
    /// </summary>
    private CuttingStation GetFrontCuttingStation()
    {
        if (gridManager == null)
            return null;

        Vector2Int frontCell = gridManager.GetCellInFront(
            transform.position,
            transform.forward
        );

        if (!gridManager.TryGetPlacedObjectAtCell(
            frontCell,
            PlacementSurfaceType.CounterTop,
            out PlaceableObject topObject))
        {
            return null;
        }

        if (topObject == null)
            return null;

        return topObject.GetComponent<CuttingStation>();
    }

    /// <summary>
    /// Hands both the storage and its success result to the sink; no carry checks are repeated
    /// here.
    /// </summary>
    private bool TryStoreDirtyDishInSink(Vector2Int cell)
    {
        SinkStation sinkStation = GetFrontSinkStation(cell);

        if (sinkStation == null)
            return false;

        return sinkStation.TryStoreDirtyDish(carryController);
    }

    /// <summary>
    /// Overload used by hold handling. It recomputes the front cell from the current pose, so
    /// calling it each frame detects the player turning away.
    /// </summary>
    private SinkStation GetFrontSinkStation()
    {
        if (gridManager == null)
            return null;

        Vector2Int frontCell = gridManager.GetCellInFront(
            transform.position,
            transform.forward
        );

        return GetFrontSinkStation(frontCell);
    }

    /// <summary>
    /// Checks the floor object first, then the counter-top object, and the first with a SinkStation
    /// component wins. A floor object without a sink does not stop the counter-top lookup.
    /// </summary>
    private SinkStation GetFrontSinkStation(Vector2Int cell)
    {
        if (gridManager == null)
            return null;

        if (gridManager.TryGetPlacedObjectAtCell(
            cell,
            PlacementSurfaceType.Floor,
            out PlaceableObject frontFloorObject))
        {
            if (frontFloorObject != null)
            {
                SinkStation floorSink = frontFloorObject.GetComponent<SinkStation>();

                if (floorSink != null)
                    return floorSink;
            }
        }

        if (gridManager.TryGetPlacedObjectAtCell(
            cell,
            PlacementSurfaceType.CounterTop,
            out PlaceableObject frontTopObject))
        {
            if (frontTopObject != null)
            {
                SinkStation topSink = frontTopObject.GetComponent<SinkStation>();

                if (topSink != null)
                    return topSink;
            }
        }

        return null;
    }

    /// <summary>
    /// The guard checks match ShowTakeDirtyDishFromTablePrompt. The table's TryTakeDirtyDish makes
    /// the final decision and supplies the result.
    /// </summary>
    private bool TryTakeDirtyDishFromTable(Vector2Int cell)
    {
        if (gridManager == null || carryController == null)
            return false;

        if (carryController.IsCarrying)
            return false;

        TableStation tableStation = GetTableStationAtCell(cell);

        if (tableStation == null)
            return false;

        if (!tableStation.CanTakeDirtyDish(carryController))
            return false;

        return tableStation.TryTakeDirtyDish(carryController);
    }

    /// <summary>
    /// The dish is dropped at its current hand pose with no parent so it leaves the carry
    /// controller before the table takes it. If the table refuses, it is picked back up with the
    /// origin it had, so the player does not lose it.
    /// </summary>
    private bool TryServeDishToTable(Vector2Int cell)
    {
        if (gridManager == null || carryController == null)
            return false;

        if (!carryController.IsCarrying)
            return false;

        TableStation tableStation = GetTableStationAtCell(cell);

        if (tableStation == null)
            return false;

        if (!tableStation.CanServeDish())
            return false;

        GameObject carriedObject = carryController.CarriedObject;

        KitchenItemData carriedData = GetKitchenItemData(carriedObject);

        if (carriedData == null)
            return false;

        // Read now, before DropCurrentToPosition, while the dish is still the carried object.
        Vector3 dropPosition = carriedObject.transform.position;
        Quaternion dropRotation = carriedObject.transform.rotation;
        PlayerCarryController.CarryOriginSnapshot originSnapshot = carryController.GetCarryOriginSnapshot();

        GameObject droppedObject = carryController.DropCurrentToPosition(
            dropPosition,
            dropRotation,
            null
        );

        if (droppedObject == null)
            return false;

        // carriedData was read before the drop and is passed together with the dropped object.
        if (!tableStation.TryServeDish(carriedData, droppedObject))
        {
            carryController.TryCarryExistingObject(droppedObject);
            carryController.RestoreCarryOriginSnapshot(originSnapshot);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Orders are taken only with empty hands. CanTakeOrder guards the call, and TryTakeOrder
    /// performs it and reports the result.
    /// </summary>
    private bool TryInteractWithTableStation(Vector2Int cell)
    {
        if (gridManager == null || carryController == null)
            return false;

        if (carryController.IsCarrying)
            return false;

        TableStation tableStation = GetTableStationAtCell(cell);

        if (tableStation == null)
            return false;

        if (!tableStation.CanTakeOrder())
            return false;

        return tableStation.TryTakeOrder();
    }

    /// <summary>
    /// Tables are found only on the floor surface of the cell.
    /// </summary>
    private TableStation GetTableStationAtCell(Vector2Int cell)
    {
        if (gridManager == null)
            return null;

        if (!gridManager.TryGetPlacedObjectAtCell(
                cell,
                PlacementSurfaceType.Floor,
                out PlaceableObject frontObject))
        {
            return null;
        }

        if (frontObject == null)
            return null;

        return frontObject.GetComponent<TableStation>();
    }

    /// <summary>
    /// Plating targets are tried in this order: support, process station, counter storage. The
    /// first to complete ends the tap. Each target replaces the front item with
    /// recipe.resultSupportItem, if there is one, and then the held item with recipe.resultHandItem
    /// through ApplyHandResult.
    /// </summary>
    private bool TryPlateFrontObject(Vector2Int cell)
    {
        if (platingRecipeDatabase == null || carryController == null)
            return false;

        if (!carryController.IsCarrying)
            return false;

        KitchenItemData handData = GetKitchenItemData(carryController.CarriedObject);

        if (handData == null)
            return false;

        if (TryPlateFrontGameplaySupport(cell, handData))
            return true;

        if (TryPlateFrontProcessStation(cell, handData))
            return true;

        if (TryPlateFrontCounterStorage(cell, handData))
            return true;

        return false;
    }

    private bool TryPlateFrontGameplaySupport(Vector2Int cell, KitchenItemData handData)
    {
        if (!gridManager.TryGetPlacedObjectAtCell(cell, PlacementSurfaceType.Floor, out PlaceableObject frontObject))
            return false;

        if (frontObject == null)
            return false;

        KitchenGameplaySupport support = frontObject.GetComponent<KitchenGameplaySupport>();

        if (support == null)
            return false;

        if (!support.HasObject || support.CurrentObject == null)
            return false;

        GameObject frontItem = support.CurrentObject;
        KitchenItemData frontData = GetKitchenItemData(frontItem);

        if (frontData == null)
            return false;

        PlatingRecipeData recipe = platingRecipeDatabase.GetRecipe(handData, frontData);

        if (!IsValidPlatingRecipe(recipe))
            return false;

        // Removes the old item's configured offset from its local position to recover the slot's
        // base position under the support. Example: local (0.1, 0.2, 0.3) with
        // counterLocalPosition (0.1, 0, 0.05) gives a base of (0, 0.2, 0.25). y is left unchanged,
        // so the result keeps the old item's height.
        Vector3 oldLocalPosition = frontItem.transform.localPosition;
        oldLocalPosition.x -= frontData.counterLocalPosition.x;
        oldLocalPosition.z -= frontData.counterLocalPosition.z;

        GameObject takenObj = support.TakeObject();

        if (takenObj == null)
            return false;

        Destroy(takenObj);

        // A recipe with no support result leaves the support empty after the front item is
        // destroyed.
        if (recipe.resultSupportItem != null)
        {
            // Parented directly to the support, so the base position computed above is in the
            // correct space.
            GameObject resultObject = Instantiate(
                recipe.resultSupportItem.prefab,
                support.transform
            );

            ApplyKitchenItemDataToObject(resultObject, recipe.resultSupportItem);
            // The result is an item held by the support, not a grid placement, so any
            // PlaceableObject component from the prefab is removed.
            RemovePlaceableObjectIfExists(resultObject);

            resultObject.transform.localRotation = Quaternion.Euler(recipe.resultSupportItem.counterLocalRotation);

            // Adds the result's own offset to the base. A base of (0, 0.2, 0.25) with an offset of
            // (0.02, y, 0.1) puts the item at (0.02, 0.2, 0.35).
            Vector3 resultLocalPosition = oldLocalPosition;
            resultLocalPosition.x += recipe.resultSupportItem.counterLocalPosition.x;
            resultLocalPosition.z += recipe.resultSupportItem.counterLocalPosition.z;
            resultObject.transform.localPosition = resultLocalPosition;

            // If the support refuses, the result is destroyed and the tap fails before the hand is
            // touched.
            if (!support.TryPlaceObject(resultObject))
            {
                Destroy(resultObject);
                return false;
            }
        }

        // Runs last, after the front side has been settled.
        return ApplyHandResult(recipe.resultHandItem);
    }

    /// <summary>
    /// Works like the support variant, except that CreateProcessStationResultObject places the
    /// result at the cell centre instead of reusing the old item's position.
    /// </summary>
    private bool TryPlateFrontProcessStation(Vector2Int cell, KitchenItemData handData)
    {
        if (!gridManager.TryGetPlacedObjectAtCell(cell, PlacementSurfaceType.CounterTop, out PlaceableObject frontObject))
            return false;

        if (frontObject == null)
            return false;

        ProcessStation station = frontObject.GetComponent<ProcessStation>();

        if (station == null)
            return false;

        if (!station.HasObject || station.CurrentObject == null)
            return false;

        GameObject frontItem = station.CurrentObject;
        KitchenItemData frontData = GetKitchenItemData(frontItem);

        if (frontData == null)
            return false;

        PlatingRecipeData recipe = platingRecipeDatabase.GetRecipe(handData, frontData);

        if (!IsValidPlatingRecipe(recipe))
            return false;

        GameObject takenObj = station.TakeObject();

        if (takenObj == null)
            return false;

        // The station transform and its world yaw orient the result object built below.
        Transform stationTransform = frontObject.transform;
        float stationRotationY = frontObject.transform.eulerAngles.y;

        Destroy(takenObj);

        if (recipe.resultSupportItem != null)
        {
            GameObject resultObject = CreateProcessStationResultObject(
                recipe.resultSupportItem,
                stationTransform,
                cell,
                stationRotationY
            );

            if (resultObject == null)
                return false;

            if (!station.TryPlaceObject(resultObject))
            {
                Destroy(resultObject);
                return false;
            }
        }

        return ApplyHandResult(recipe.resultHandItem);
    }

    private bool TryPlateFrontCounterStorage(Vector2Int cell, KitchenItemData handData)
    {
        if (!gridManager.TryGetPlacedObjectAtCell(cell, PlacementSurfaceType.Floor, out PlaceableObject frontObject))
            return false;

        if (frontObject == null)
            return false;

        CounterRuntimeStorage storage = frontObject.GetComponent<CounterRuntimeStorage>();

        if (storage == null)
            return false;

        if (!storage.HasObject || storage.CurrentObject == null)
            return false;

        GameObject frontItem = storage.CurrentObject;
        KitchenItemData frontData = GetKitchenItemData(frontItem);

        if (frontData == null)
            return false;

        PlatingRecipeData recipe = platingRecipeDatabase.GetRecipe(handData, frontData);

        if (!IsValidPlatingRecipe(recipe))
            return false;

        GameObject takenObj = storage.TakeObject();

        if (takenObj == null)
            return false;

        // The taken item's parent at the moment it was removed becomes the result's parent, so the
        // result lands in the holder the storage used. It is read before the Destroy call.
        Transform holder = takenObj.transform.parent;
        Destroy(takenObj);

        if (recipe.resultSupportItem != null)
        {
            GameObject resultObject = CreateCounterStorageResultObject(
                recipe.resultSupportItem,
                holder,
                cell
            );

            if (resultObject == null)
                return false;

            if (!storage.TrySetObject(resultObject))
            {
                Destroy(resultObject);
                return false;
            }
        }

        return ApplyHandResult(recipe.resultHandItem);
    }

    /// <summary>
    /// A recipe counts only if at least one of its results has a prefab. A recipe whose two results
    /// are both null or lack prefabs is treated as no recipe, so the tap falls through to
    /// combining.
    /// </summary>
    private bool IsValidPlatingRecipe(PlatingRecipeData recipe)
    {
        if (recipe == null)
            return false;

        bool hasHandResult =
            recipe.resultHandItem != null &&
            recipe.resultHandItem.prefab != null;

        bool hasSupportResult =
            recipe.resultSupportItem != null &&
            recipe.resultSupportItem.prefab != null;

        return hasHandResult || hasSupportResult;
    }

    /// <summary>
    /// Empties the hand first, then carries a new instance of resultData.prefab. A null resultData
    /// means the recipe leaves the hand empty, which counts as success. A result without a prefab
    /// returns false after the hand has been emptied.
    /// </summary>
    private bool ApplyHandResult(KitchenItemData resultData)
    {
        if (carryController == null)
            return false;

        carryController.DestroyCarriedObject(true);

        if (resultData == null)
            return true;

        if (resultData.prefab == null)
            return false;

        return carryController.TryCarry(resultData.prefab);
    }

    /// <summary>
    /// Combination targets are tried in the same order as plating: support first, then process
    /// station, then counter storage.
    /// </summary>
    private bool TryCombineWithFrontObject(Vector2Int cell)
    {
        if (combinationDatabase == null || carryController == null)
            return false;

        if (!carryController.IsCarrying)
            return false;

        // In every combine path, the carried item is the first argument to GetRecipe.
        KitchenItemData carriedData = GetKitchenItemData(carryController.CarriedObject);

        if (carriedData == null)
            return false;

        if (TryCombineWithFrontGameplaySupport(cell, carriedData))
            return true;

        if (TryCombineWithFrontProcessStation(cell, carriedData))
            return true;

        if (TryCombineWithFrontCounterStorage(cell, carriedData))
            return true;

        return false;
    }

    /// <summary>
    /// The recipe must have a result with a prefab. Steps run in this order: take the front item,
    /// destroy the held item, destroy the front item, then build and place the result. Both source
    /// items are gone before placement is attempted.
    /// </summary>
    private bool TryCombineWithFrontProcessStation(Vector2Int cell, KitchenItemData carriedData)
    {
        if (!gridManager.TryGetPlacedObjectAtCell(
                cell,
                PlacementSurfaceType.CounterTop,
                out PlaceableObject frontObject))
        {
            return false;
        }

        if (frontObject == null)
            return false;

        ProcessStation station = frontObject.GetComponent<ProcessStation>();

        if (station == null || !station.HasObject)
            return false;

        GameObject frontItem = station.CurrentObject;

        KitchenItemData frontData = GetKitchenItemData(frontItem);

        if (frontData == null)
            return false;

        KitchenCombinationRecipeData recipe = combinationDatabase.GetRecipe(
            carriedData,
            frontData
        );

        if (recipe == null ||
            recipe.result == null ||
            recipe.result.prefab == null)
        {
            return false;
        }

        GameObject takenObj = station.TakeObject();

        if (takenObj == null)
            return false;

        carryController.DestroyCarriedObject(true);

        Destroy(takenObj);

        // The result is parented to the station's top object and turned by its world yaw; see
        // CreateProcessStationResultObject.
        GameObject resultObject = CreateProcessStationResultObject(
            recipe.result,
            frontObject.transform,
            cell,
            frontObject.transform.eulerAngles.y
        );

        if (resultObject == null)
            return false;

        // The placement result becomes the tap's result.
        return station.TryPlaceObject(resultObject);
    }

    /// <summary>
    /// Uses the same base-offset arithmetic as TryPlateFrontGameplaySupport: the old item's
    /// counterLocalPosition is removed on x and z, and recipe.result's offset is added.
    /// </summary>
    private bool TryCombineWithFrontGameplaySupport(Vector2Int cell, KitchenItemData carriedData)
    {
        if (!gridManager.TryGetPlacedObjectAtCell(
                cell,
                PlacementSurfaceType.Floor,
                out PlaceableObject frontObject))
        {
            return false;
        }

        if (frontObject == null)
            return false;

        KitchenGameplaySupport support = frontObject.GetComponent<KitchenGameplaySupport>();

        if (support == null || !support.HasObject || support.CurrentObject == null)
            return false;

        GameObject frontItem = support.CurrentObject;
        KitchenItemData frontData = GetKitchenItemData(frontItem);

        if (frontData == null)
            return false;

        KitchenCombinationRecipeData recipe = combinationDatabase.GetRecipe(carriedData, frontData);

        if (recipe == null || recipe.result == null || recipe.result.prefab == null)
            return false;

        Vector3 oldLocalPosition = frontItem.transform.localPosition;
        oldLocalPosition.x -= frontData.counterLocalPosition.x;
        oldLocalPosition.z -= frontData.counterLocalPosition.z;

        GameObject takenObj = support.TakeObject();

        if (takenObj == null)
            return false;

        // The held item is destroyed only after the front item has been taken.
        carryController.DestroyCarriedObject(true);
        Destroy(takenObj);

        GameObject result = Instantiate(recipe.result.prefab, support.transform);

        ApplyKitchenItemDataToObject(result, recipe.result);
        RemovePlaceableObjectIfExists(result);

        result.transform.localRotation = Quaternion.Euler(recipe.result.counterLocalRotation);

        Vector3 resultLocalPosition = oldLocalPosition;
        resultLocalPosition.x += recipe.result.counterLocalPosition.x;
        resultLocalPosition.z += recipe.result.counterLocalPosition.z;
        result.transform.localPosition = resultLocalPosition;

        // A refused result is destroyed and the tap reports failure.
        if (!support.TryPlaceObject(result))
        {
            Destroy(result);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Counter storage takes the result through TrySetObject rather than TryPlaceObject, and the
    /// result is parented to the holder the old item sat under.
    /// </summary>
    private bool TryCombineWithFrontCounterStorage(Vector2Int cell, KitchenItemData carriedData)
    {
        if (!gridManager.TryGetPlacedObjectAtCell(
                cell,
                PlacementSurfaceType.Floor,
                out PlaceableObject frontObject))
        {
            return false;
        }

        if (frontObject == null)
            return false;

        CounterRuntimeStorage storage = frontObject.GetComponent<CounterRuntimeStorage>();

        if (storage == null || !storage.HasObject)
            return false;

        GameObject frontItem = storage.CurrentObject;

        KitchenItemData frontData = GetKitchenItemData(frontItem);

        if (frontData == null)
            return false;

        KitchenCombinationRecipeData recipe = combinationDatabase.GetRecipe(
            carriedData,
            frontData
        );

        if (recipe == null ||
            recipe.result == null ||
            recipe.result.prefab == null)
        {
            return false;
        }

        GameObject takenObj = storage.TakeObject();

        if (takenObj == null)
            return false;

        Transform holder = takenObj.transform.parent;

        carryController.DestroyCarriedObject(true);

        Destroy(takenObj);

        GameObject resultObject = CreateCounterStorageResultObject(
            recipe.result,
            holder,
            cell
        );

        if (resultObject == null)
            return false;

        return storage.TrySetObject(resultObject);
    }

    /// <summary>
    /// Spawns a result at the cell centre, at the grid's hold height, under parent. It then applies
    /// the item data, strips PlaceableObject, and adds the configured offsets in the parent's local
    /// space. Example: cell (3, 5) with hold height 1.1 starts at world (3.5, 1.1, 5.5). Returns
    /// null without a result prefab or a grid manager.
    /// </summary>
    private GameObject CreateProcessStationResultObject(
        KitchenItemData resultData,
        Transform parent,
        Vector2Int cell,
        float stationRotationY
    )
    {
        if (resultData == null || resultData.prefab == null || gridManager == null)
            return null;

        float holdHeight = gridManager.GetHoldHeightAtCell(cell);

        Vector3 startPosition = new Vector3(
            cell.x + 0.5f,
            holdHeight,
            cell.y + 0.5f
        );

        GameObject resultObject = Instantiate(
            resultData.prefab,
            startPosition,
            Quaternion.identity,
            parent
        );

        ApplyKitchenItemDataToObject(resultObject, resultData);
        RemovePlaceableObjectIfExists(resultObject);

        // The station's world yaw is added to the configured yaw. counterLocalRotation (0, 30, 0)
        // on a station at 90 degrees gives local euler angles (0, 120, 0).
        resultObject.transform.localRotation = Quaternion.Euler(
            resultData.counterLocalRotation.x,
            resultData.counterLocalRotation.y + stationRotationY,
            resultData.counterLocalRotation.z
        );

        // Offsets are added on x and z only, so y stays at the hold height set by Instantiate.
        Vector3 resultLocalPosition = resultObject.transform.localPosition;
        resultLocalPosition.x += resultData.counterLocalPosition.x;
        resultLocalPosition.z += resultData.counterLocalPosition.z;
        resultObject.transform.localPosition = resultLocalPosition;

        return resultObject;
    }

    /// <summary>
    /// Same as CreateProcessStationResultObject, except the configured rotation is used as is, with
    /// no station yaw added.
    /// </summary>
    private GameObject CreateCounterStorageResultObject(
        KitchenItemData resultData,
        Transform parent,
        Vector2Int cell
    )
    {
        if (resultData == null || resultData.prefab == null || gridManager == null)
            return null;

        float holdHeight = gridManager.GetHoldHeightAtCell(cell);

        Vector3 startPosition = new Vector3(
            cell.x + 0.5f,
            holdHeight,
            cell.y + 0.5f
        );

        GameObject resultObject = Instantiate(
            resultData.prefab,
            startPosition,
            Quaternion.identity,
            parent
        );

        ApplyKitchenItemDataToObject(resultObject, resultData);
        RemovePlaceableObjectIfExists(resultObject);

        resultObject.transform.localRotation = Quaternion.Euler(resultData.counterLocalRotation);

        Vector3 resultLocalPosition = resultObject.transform.localPosition;
        resultLocalPosition.x += resultData.counterLocalPosition.x;
        resultLocalPosition.z += resultData.counterLocalPosition.z;
        resultObject.transform.localPosition = resultLocalPosition;

        return resultObject;
    }

    /// <summary>
    /// Makes sure the object has a KitchenItemInstance holding the given data, adding the component
    /// when the prefab lacks one. This lets GetKitchenItemData identify the result later.
    /// </summary>
    private void ApplyKitchenItemDataToObject(GameObject obj, KitchenItemData itemData)
    {
        if (obj == null || itemData == null)
            return;

        KitchenItemInstance instance = obj.GetComponent<KitchenItemInstance>();

        if (instance == null)
        {
            instance = obj.AddComponent<KitchenItemInstance>();
        }

        instance.SetItemData(itemData);
    }

    /// <summary>
    /// Strips the grid placement component from items that stations hold. Destroy on a component
    /// removes only that component, and Unity does so at the end of the frame.
    /// </summary>
    private void RemovePlaceableObjectIfExists(GameObject obj)
    {
        if (obj == null)
            return;

        PlaceableObject placeable = obj.GetComponent<PlaceableObject>();

        if (placeable == null)
            return;

        Destroy(placeable);
    }

    /// <summary>
    /// Returns the data of the first front item found: support, then process station, then counter
    /// storage. The prompts use this, while the tap paths search each target themselves in the same
    /// order.
    /// </summary>
    private KitchenItemData GetFrontCombinableKitchenItem(Vector2Int cell)
    {
        KitchenItemData supportTopData = GetFrontKitchenItemFromGameplaySupport(cell);

        if (supportTopData != null)
            return supportTopData;

        KitchenItemData topData = GetFrontKitchenItemFromProcessStation(cell);

        if (topData != null)
            return topData;

        return GetFrontKitchenItemFromCounterStorage(cell);
    }

    private KitchenItemData GetFrontKitchenItemFromProcessStation(Vector2Int cell)
    {
        if (!gridManager.TryGetPlacedObjectAtCell(
                cell,
                PlacementSurfaceType.CounterTop,
                out PlaceableObject frontObject))
        {
            return null;
        }

        if (frontObject == null)
            return null;

        ProcessStation station = frontObject.GetComponent<ProcessStation>();

        if (station == null || !station.HasObject)
            return null;

        // CurrentObject is not null-checked here, but GetKitchenItemData returns null for a null
        // object.
        return GetKitchenItemData(station.CurrentObject);
    }

    private KitchenItemData GetFrontKitchenItemFromGameplaySupport(Vector2Int cell)
    {
        if (!gridManager.TryGetPlacedObjectAtCell(
                cell,
                PlacementSurfaceType.Floor,
                out PlaceableObject frontObject))
        {
            return null;
        }

        if (frontObject == null)
            return null;

        KitchenGameplaySupport support = frontObject.GetComponent<KitchenGameplaySupport>();

        if (support == null || !support.HasObject || support.CurrentObject == null)
            return null;

        return GetKitchenItemData(support.CurrentObject);
    }

    private KitchenItemData GetFrontKitchenItemFromCounterStorage(Vector2Int cell)
    {
        if (!gridManager.TryGetPlacedObjectAtCell(
                cell,
                PlacementSurfaceType.Floor,
                out PlaceableObject frontObject))
        {
            return null;
        }

        if (frontObject == null)
            return null;

        CounterRuntimeStorage storage = frontObject.GetComponent<CounterRuntimeStorage>();

        if (storage == null || !storage.HasObject)
            return null;

        return GetKitchenItemData(storage.CurrentObject);
    }

    /// <summary>
    /// A null object or a missing KitchenItemInstance yields null, which every caller treats as "no
    /// usable item" and skips.
    /// </summary>
    private KitchenItemData GetKitchenItemData(GameObject obj)
    {
        if (obj == null)
            return null;

        KitchenItemInstance instance = obj.GetComponent<KitchenItemInstance>();

        if (instance == null)
            return null;

        return instance.ItemData;
    }

    /// <summary>
    /// Process station on the counter top. A held item goes into an empty station, and an
    /// empty-handed player picks up the station's item. Any other combination does nothing.
    /// </summary>
    private bool TryInteractWithFrontTop(Vector2Int cell)
    {
        if (!gridManager.TryGetPlacedObjectAtCell(
            cell,
            PlacementSurfaceType.CounterTop,
            out PlaceableObject topObject))
        {
            return false;
        }

        if (topObject == null)
            return false;

        ProcessStation station = topObject.GetComponent<ProcessStation>();

        if (station == null)
            return false;

        if (carryController.IsCarrying && !station.HasObject)
        {
            // The drop point is the cell centre at the grid's hold height. Cell (2, 4) with hold
            // height 0.9 gives world (2.5, 0.9, 4.5).
            float holdHeight = gridManager.GetHoldHeightAtCell(cell);

            Vector3 holdPosition = new Vector3(
                cell.x + 0.5f,
                holdHeight,
                cell.y + 0.5f
            );

            GameObject droppedObject = carryController.DropCurrentToPosition(
                holdPosition,
                Quaternion.identity,
                topObject.transform
            );

            if (droppedObject == null)
                return false;

            KitchenItemInstance itemInstance =
                droppedObject.GetComponent<KitchenItemInstance>();

            // Items without data keep the identity rotation and centred position from the drop.
            if (itemInstance != null && itemInstance.ItemData != null)
            {
                Vector3 localRot = itemInstance.ItemData.counterLocalRotation;
                // As in CreateProcessStationResultObject, the station's world yaw is added to the
                // item's configured yaw.
                float stationRotationY = topObject.transform.eulerAngles.y;

                droppedObject.transform.localRotation = Quaternion.Euler(
                    localRot.x,
                    localRot.y + stationRotationY,
                    localRot.z
                );

                Vector3 localPos = droppedObject.transform.localPosition;
                localPos.x += itemInstance.ItemData.counterLocalPosition.x;
                localPos.z += itemInstance.ItemData.counterLocalPosition.z;
                droppedObject.transform.localPosition = localPos;
            }

            RemovePlaceableObjectIfExists(droppedObject);

            // If the station refuses, the dropped item is carried again, so the player keeps it.
            if (!station.TryPlaceObject(droppedObject, true))
            {
                carryController.TryCarryExistingObject(droppedObject);
                return false;
            }

            return true;
        }

        if (!carryController.IsCarrying && station.HasObject)
        {
            GameObject takenObject = station.TakeObject();

            if (takenObject == null)
                return false;

            // The station is passed along with the item. If carrying fails, the item goes back
            // through TryPlaceObject.
            if (!carryController.TryCarryExistingObject(takenObject, station))
            {
                station.TryPlaceObject(takenObject);
                return false;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Gameplay support on the floor. A held item goes into an empty support that accepts it, and
    /// an empty-handed player picks up its item. Unlike the process station, only the position
    /// offset is applied; rotation stays identity.
    /// </summary>
    private bool TryInteractWithFrontGameplaySupport(Vector2Int cell)
    {
        if (!gridManager.TryGetPlacedObjectAtCell(
            cell,
            PlacementSurfaceType.Floor,
            out PlaceableObject frontObject))
        {
            return false;
        }

        if (frontObject == null)
            return false;

        KitchenGameplaySupport support = frontObject.GetComponent<KitchenGameplaySupport>();

        if (support == null)
            return false;

        if (carryController.IsCarrying)
        {
            if (support.HasObject)
                return false;

            if (!support.CanPlaceObject(carryController.CarriedObject))
                return false;

            // Same centre-of-cell drop point as the process station: cell (2, 4) at hold height
            // 0.9 gives (2.5, 0.9, 4.5).
            float holdHeight = gridManager.GetHoldHeightAtCell(cell);

            Vector3 holdPosition = new Vector3(
                cell.x + 0.5f,
                holdHeight,
                cell.y + 0.5f
            );

            GameObject droppedObject = carryController.DropCurrentToPosition(
                holdPosition,
                Quaternion.identity,
                frontObject.transform
            );

            if (droppedObject == null)
                return false;

            KitchenItemInstance itemInstance =
                droppedObject.GetComponent<KitchenItemInstance>();

            if (itemInstance != null && itemInstance.ItemData != null)
            {
                Vector3 localPos = droppedObject.transform.localPosition;
                localPos.x += itemInstance.ItemData.counterLocalPosition.x;
                localPos.z += itemInstance.ItemData.counterLocalPosition.z;
                droppedObject.transform.localPosition = localPos;
            }

            RemovePlaceableObjectIfExists(droppedObject);

            if (!support.TryPlaceObject(droppedObject))
            {
                carryController.TryCarryExistingObject(droppedObject);
                return false;
            }

            return true;
        }

        if (!carryController.IsCarrying && support.HasObject)
        {
            GameObject takenObject = support.TakeObject();

            if (takenObject == null)
                return false;

            if (!carryController.TryCarryExistingObject(takenObject, support))
            {
                // Rollback here uses SetCurrentObject rather than TryPlaceObject.
                support.SetCurrentObject(takenObject);
                return false;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// The station decides everything from the carry controller, including whether anything
    /// happened.
    /// </summary>
    private bool TryInteractWithIngredientStation(Vector2Int cell)
    {
        IngredientStation station = GetIngredientStationAtCell(cell);

        if (station == null)
            return false;

        return station.TryInteract(carryController);
    }

    /// <summary>
    /// Floor first, then counter top. A floor object without an IngredientStation falls through to
    /// the top.
    /// </summary>
    private IngredientStation GetIngredientStationAtCell(Vector2Int cell)
    {
        if (gridManager.TryGetPlacedObjectAtCell(
                cell,
                PlacementSurfaceType.Floor,
                out PlaceableObject frontObject))
        {
            if (frontObject != null)
            {
                IngredientStation station = frontObject.GetComponent<IngredientStation>();

                if (station != null)
                    return station;
            }
        }

        if (gridManager.TryGetPlacedObjectAtCell(
                cell,
                PlacementSurfaceType.CounterTop,
                out PlaceableObject topObject))
        {
            if (topObject != null)
            {
                IngredientStation station = topObject.GetComponent<IngredientStation>();

                if (station != null)
                    return station;
            }
        }

        return null;
    }

    private bool TryInteractWithDishRackStation(Vector2Int cell)
    {
        DishRackStation station = GetDishRackStationAtCell(cell);

        if (station == null)
            return false;

        return station.TryInteract(carryController);
    }

    /// <summary>
    /// The counter top takes precedence, and the floor is checked only when the top lookup fails.
    /// So a top object without a DishRackStation returns null even if the floor has one.
    /// </summary>
    private DishRackStation GetDishRackStationAtCell(Vector2Int cell)
    {
        if (!gridManager.TryGetPlacedObjectAtCell(
                cell,
                PlacementSurfaceType.CounterTop,
                out PlaceableObject topObject))
        {
            if (!gridManager.TryGetPlacedObjectAtCell(
                    cell,
                    PlacementSurfaceType.Floor,
                    out PlaceableObject floorObject))
            {
                return null;
            }

            if (floorObject == null)
                return null;

            return floorObject.GetComponent<DishRackStation>();
        }

        if (topObject == null)
            return null;

        return topObject.GetComponent<DishRackStation>();
    }

    /// <summary>
    /// Floor-only lookup. TrashStation.TryTrash decides from the carry controller.
    /// </summary>
    private bool TryInteractWithTrashStation(Vector2Int cell)
    {
        if (!gridManager.TryGetPlacedObjectAtCell(
            cell,
            PlacementSurfaceType.Floor,
            out PlaceableObject frontObject))
        {
            return false;
        }

        if (frontObject == null)
            return false;

        TrashStation station = frontObject.GetComponent<TrashStation>();

        if (station == null)
            return false;

        return station.TryTrash(carryController);
    }

    /// <summary>
    /// Counter fallback: the counter and the drop position come from GridManager's front-counter
    /// query, not from the cell. A drop parents the item under the counter and applies its x and z
    /// offset. A take hands the item to the carry controller with the storage passed along, and
    /// restores it with TrySetObject if carrying fails.
    /// </summary>
    private bool TryUseFrontCounter()
    {
        if (!gridManager.TryGetFrontCounterDropPosition(
                transform.position,
                transform.forward,
                out _,
                out PlaceableObject counter,
                out Vector3 dropPosition))
        {
            return false;
        }

        CounterRuntimeStorage storage = counter.GetComponent<CounterRuntimeStorage>();

        if (storage == null)
            return false;

        if (carryController.IsCarrying && !storage.HasObject)
        {
            GameObject droppedObject = carryController.DropCurrentToPosition(
                dropPosition,
                Quaternion.identity,
                counter.transform
            );

            if (droppedObject != null)
            {
                KitchenItemInstance itemInstance =
                    droppedObject.GetComponent<KitchenItemInstance>();

                if (itemInstance != null && itemInstance.ItemData != null)
                {
                    Vector3 localPos = droppedObject.transform.localPosition;
                    localPos.x += itemInstance.ItemData.counterLocalPosition.x;
                    localPos.z += itemInstance.ItemData.counterLocalPosition.z;
                    droppedObject.transform.localPosition = localPos;
                }

                RemovePlaceableObjectIfExists(droppedObject);

                storage.TrySetObject(droppedObject, true);
                return true;
            }

            return false;
        }

        if (!carryController.IsCarrying && storage.HasObject)
        {
            GameObject takenObject = storage.TakeObject();

            if (takenObject == null)
                return false;

            if (!carryController.TryCarryExistingObject(takenObject, storage))
            {
                storage.TrySetObject(takenObject);
                return false;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Casts a level ray from the player at wallCheckHeight to the same height above the target
    /// cell's centre. It reports blocked if any non-trigger collider on the way has an
    /// InteractionBlocker on itself or a parent. Example: a player at (2.5, 0, 5.5) facing cell (3,
    /// 5) with height 0.8 casts from (2.5, 0.8, 5.5) to (3.5, 0.8, 5.5), a distance of 1.
    /// </summary>
    private bool IsInteractionBlockedByWall(Vector2Int targetCell)
    {
        if (!blockInteractionThroughWalls)
            return false;

        Vector3 playerPosition = transform.position + Vector3.up * wallCheckHeight;

        // The target uses the player's own y, not the cell's, so the ray is horizontal.
        Vector3 targetPosition = new Vector3(
            targetCell.x + 0.5f,
            transform.position.y,
            targetCell.y + 0.5f
        ) + Vector3.up * wallCheckHeight;

        Vector3 direction = targetPosition - playerPosition;
        float distance = direction.magnitude;

        // A target at the player's own position leaves nothing to block, and a near-zero direction
        // could not be normalised.
        if (distance <= 0.01f)
            return false;

        // ~0 includes every layer. RaycastAll returns all hits in no guaranteed order, so the
        // whole array is scanned instead of taking the first hit.
        RaycastHit[] hits = Physics.RaycastAll(
            playerPosition,
            direction.normalized,
            distance,
            ~0,
            QueryTriggerInteraction.Ignore
        );

        for (int i = 0; i < hits.Length; i++)
        {
            Collider hitCollider = hits[i].collider;

            if (hitCollider == null)
                continue;

            // Skips the player's own colliders; IsChildOf is also true for the transform itself.
            if (hitCollider.transform.IsChildOf(transform))
                continue;

            // GetComponentInParent checks the hit object and its ancestors, so a blocker on a
            // wall's root covers all of its child colliders.
            InteractionBlocker blocker =
                hitCollider.GetComponentInParent<InteractionBlocker>();

            if (blocker != null)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Plays only while the tap prompt is shown, so an action that succeeds without a visible tap
    /// prompt, such as one shown with the hold prompt, gives no tap feedback.
    /// </summary>
    private void PlayTapFeedback()
    {
        if (tapPromptUI != null &&
            tapPromptObject != null &&
            tapPromptObject.activeInHierarchy)
        {
            tapPromptUI.PlayTapFeedback();
        }
    }
}
