/*
 * Runs the end-of-day flow for a kitchen game: it tallies the day's sales, spending and customers,
 * shows them on a summary panel while freezing time, and then either moves on to the next day,
 * reloads the scene, or exits. Other code feeds the tallies through the Register methods.
 * ShowSummary pauses the game and fills the texts. Continue and save-and-exit first clean up held
 * and placed kitchen items, keeping only reusable tools such as pans and pots, and then save once.
 * BeginDayStats re-arms that save and clears the tallies. Time scale is saved on pause and
 * restored on every exit path and on destroy.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class DaySummaryManager : MonoBehaviour
{
    /// <summary>
    /// Single live instance; a second copy destroys its own GameObject in Awake, and OnDestroy
    /// clears this only if it still points at the destroyed object.
    /// </summary>
    public static DaySummaryManager Instance { get; private set; }

    [Header("Panel")]
    [SerializeField] private GameObject summaryRoot;
    /// <summary>
    /// Inner content of the summary, hidden while the exit confirmation is open and re-shown on
    /// cancel only while summaryRoot is still active.
    /// </summary>
    [SerializeField] private GameObject panelRoot;

    [Header("Exit Confirmation")]
    [SerializeField] private GameObject exitConfirmRoot;
    [SerializeField] private Button saveAndExitButton;
    [SerializeField] private Button exitWithoutSaveButton;
    [SerializeField] private Button cancelExitButton;

    [Header("UI To Hide")]
    [SerializeField] private GameObject gameplayUI;

    [Header("Texts")]
    [SerializeField] private TMP_Text soldText;
    [SerializeField] private TMP_Text bonusText;
    [SerializeField] private TMP_Text spentText;
    [SerializeField] private TMP_Text netText;
    [SerializeField] private TMP_Text servedCustomersText;
    [SerializeField] private TMP_Text lostCustomersText;

    [Header("Buttons")]
    [SerializeField] private Button continueButton;
    [SerializeField] private Button resetButton;
    [SerializeField] private Button exitButton;

    [Header("Managers")]
    [SerializeField] private SaveGameManager saveGameManager;
    [SerializeField] private DayProgressManager dayProgressManager;
    [SerializeField] private PlayerSpawnManager playerSpawnManager;
    [SerializeField] private GridManager gridManager;
    [SerializeField] private ShopDatabase shopDatabase;

    [Header("Next Day Reset")]
    [SerializeField] private EntranceServiceTrigger entranceServiceTrigger;
    [Header("Player Carry")]
    [SerializeField] private PlayerCarryController[] playerCarryControllers;

    [SerializeField] private bool resetPlayersOnContinue = true;
    [SerializeField] private bool resetPlayerCarriedObjectsOnContinue = true;

    [SerializeField] private bool resetTablesOnContinue = true;
    [SerializeField] private bool resetSinksOnContinue = true;
    [SerializeField] private bool resetDishRacksOnContinue = true;
    [SerializeField] private bool resetKitchenRuntimeItemsOnContinue = true;

    [Header("Debug")]
    [SerializeField] private bool debugLogs;

    [Header("Reusable Kitchen Tools")]
    [SerializeField] private string[] keepKitchenItemIds =
    {
        "pan",
        "pot"
    };

    [Header("Exit")]
    [SerializeField] private bool loadMenuSceneOnExit = true;
    [SerializeField] private string menuSceneName = "MainMenu";

    private int soldBaseMoney;
    private int soldBonusMoney;
    private int spentMoney;
    private int servedCustomers;
    private int lostCustomers;
    /// <summary>
    /// Guards SaveCompletedDayProgress so the day is advanced and saved at most once until
    /// BeginDayStats clears it; without it, continuing after a save-and-exit path could advance the
    /// day twice.
    /// </summary>
    private bool progressAlreadySaved;

    /// <summary>
    /// True only between PauseGameForSummary and ResumeGameFromSummary, so resume calls from Awake,
    /// HideSummary or OnDestroy do nothing unless this class actually froze time.
    /// </summary>
    private bool summaryPausedGame;
    private float previousTimeScale = 1f;

    private void Awake()
    {
        // A duplicate is destroyed before it touches the panel, so it can never hide UI that the
        // live instance is showing.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        AutoFindReferences();

        // HideSummary also calls ResumeGameFromSummary, which does nothing here because
        // summaryPausedGame starts false.
        HideSummary();
        HideExitConfirmationWithoutRestoringSummary();
        ResetDayStats();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            // Time.timeScale is global and survives scene loads, so a manager destroyed while its
            // summary is open would otherwise leave the next scene frozen at zero.
            ResumeGameFromSummary();
            Instance = null;
        }
    }

    public void BeginDayStats()
    {
        ResetDayStats();
        // Clearing the flag here is what lets the next finished day be saved again.
        progressAlreadySaved = false;
    }

    public void ResetDayStats()
    {
        soldBaseMoney = 0;
        soldBonusMoney = 0;
        spentMoney = 0;
        servedCustomers = 0;
        lostCustomers = 0;
    }

    public void RegisterSale(int baseMoney, int bonusMoney, int customersCount)
    {
        // Negative inputs count as zero, so a sale can only add to the tallies.
        soldBaseMoney += Mathf.Max(0, baseMoney);
        soldBonusMoney += Mathf.Max(0, bonusMoney);
        servedCustomers += Mathf.Max(0, customersCount);
    }

    public void RegisterSpend(int amount)
    {
        // Unlike RegisterSale, a negative amount is applied and can act as a refund, but the
        // running total is clamped at zero; for example, 30 spent followed by -50 leaves 0, not
        // -20.
        spentMoney += amount;
        spentMoney = Mathf.Max(0, spentMoney);
    }

    public void RegisterLostCustomers(int amount)
    {
        lostCustomers += Mathf.Max(0, amount);
    }

    public void ShowSummary()
    {
        // Pause comes first so no gameplay update runs between reading the tallies and the player
        // seeing them.
        PauseGameForSummary();

        int totalSold = soldBaseMoney + soldBonusMoney;
        // Net profit can be negative; for example, base 120 plus bonus 30 gives 150 sold, and 200
        // spent gives -50.
        int net = totalSold - spentMoney;

        if (soldText != null)
        {
            soldText.text = $"Vendido: {totalSold}";
        }

        if (bonusText != null)
        {
            bonusText.text = $"Bonus buen servicio: {soldBonusMoney}";
        }

        if (spentText != null)
        {
            spentText.text = $"Gastado: {spentMoney}";
        }

        if (netText != null)
        {
            netText.text = $"Beneficio: {net}";
        }

        if (servedCustomersText != null)
        {
            servedCustomersText.text = $"Clientes atendidos: {servedCustomers}";
        }

        if (lostCustomersText != null)
        {
            lostCustomersText.text = $"Clientes perdidos: {lostCustomers}";
        }

        if (gameplayUI != null)
        {
            gameplayUI.SetActive(false);
        }

        if (summaryRoot != null)
        {
            summaryRoot.SetActive(true);
        }

        if (panelRoot != null)
        {
            panelRoot.SetActive(true);
        }

        // Opening the summary always starts on the main panel, even if a previous exit
        // confirmation was left open.
        HideExitConfirmationWithoutRestoringSummary();

        Log("Panel resumen activado.");
    }

    public void HideSummary()
    {
        if (panelRoot != null)
        {
            panelRoot.SetActive(false);
        }

        if (summaryRoot != null)
        {
            summaryRoot.SetActive(false);
        }

        if (gameplayUI != null)
        {
            gameplayUI.SetActive(true);
        }

        HideExitConfirmationWithoutRestoringSummary();
        ResumeGameFromSummary();
    }

    public void ContinueToNextDay()
    {
        // Held and placed items are reset before saving, so the saved state contains cleaned tools
        // rather than dirty or half-cooked food.
        ResetPlayerCarriedObjectsForNextDay();
        ResetKitchenRuntimeItemsForNextDay();
        ResetTablesForNextDay();
        ResetSinksForNextDay();
        ResetDishRacksForNextDay();

        SaveCompletedDayProgress();

        // Hiding also restores time scale, so the timer reset and mode switch below run with the
        // game unpaused.
        HideSummary();

        if (DayTimerManager.Instance != null)
        {
            DayTimerManager.Instance.ResetDay();
        }

        if (GameModeManager.Instance != null)
        {
            GameModeManager.Instance.SetPreparationMode();
        }

        ResetEntranceForNextDay();
        ResetPlayersForNextDay();
        // Clears the tallies and re-arms saving for the new day; this must stay last so nothing
        // above counts toward the fresh day.
        BeginDayStats();

        Log("Siguiente día guardado y preparado.");
    }

    public void RestartDay()
    {
        // Time scale must be restored before LoadScene, because it persists into the reloaded
        // scene.
        ResumeGameFromSummary();
        ResetDayStats();
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void AskExitSave()
    {
        ShowExitConfirmation();
    }

    public void SaveAndExit()
    {
        // Time is resumed first so any scene load or next-day setup below runs at normal speed.
        ResumeGameFromSummary();
        ResetPlayerCarriedObjectsForNextDay();
        ResetKitchenRuntimeItemsForNextDay();
        ResetTablesForNextDay();
        ResetSinksForNextDay();
        ResetDishRacksForNextDay();
        SaveCompletedDayProgress();
        // Tallies are zeroed after saving; when staying in the scene, LoadExitDestination also
        // clears them again through BeginDayStats.
        ResetDayStats();
        LoadExitDestination();
    }

    public void ExitWithoutSaving()
    {
        // Nothing is cleaned or saved here; when the menu scene is loaded, the scene's state is
        // simply dropped.
        ResumeGameFromSummary();
        ResetDayStats();
        LoadExitDestination();
    }

    public void CancelExitConfirmation()
    {
        HideExitConfirmationAndRestoreSummary();
    }

    /// <summary>
    /// Advances the day counter and saves together, once per day. When no SaveGameManager is found,
    /// the day is still advanced and the flag is still set, so a later call will not try again.
    /// </summary>
    private void SaveCompletedDayProgress()
    {
        if (progressAlreadySaved)
        {
            return;
        }

        // References are re-resolved here because singletons may have been created after Awake
        // ran.
        AutoFindReferences();

        if (dayProgressManager != null)
        {
            dayProgressManager.AdvanceDay();
        }

        if (saveGameManager != null)
        {
            saveGameManager.SaveGame();
            progressAlreadySaved = true;

            Log("Progreso completo guardado al finalizar el día.");
        }
        else
        {
            Debug.LogWarning("[DaySummaryManager] No hay SaveGameManager en escena. No se ha guardado el progreso completo.", this);
            progressAlreadySaved = true;
        }
    }

    /// <summary>
    /// With menu loading off, the exit stays in this scene and prepares the next day in place, with
    /// a fresh day timer and saving re-armed. It still runs the kitchen and station resets that the
    /// exit-without-saving path skipped before reaching here.
    /// </summary>
    private void LoadExitDestination()
    {
        // With menu loading on, nothing after this runs; the scene change discards the current
        // scene's objects.
        if (loadMenuSceneOnExit)
        {
            SceneManager.LoadScene(menuSceneName);
            return;
        }

        HideSummary();

        if (DayTimerManager.Instance != null)
        {
            DayTimerManager.Instance.ResetDay();
        }

        if (GameModeManager.Instance != null)
        {
            GameModeManager.Instance.SetPreparationMode();
        }

        ResetEntranceForNextDay();

        ResetPlayerCarriedObjectsForNextDay();

        ResetKitchenRuntimeItemsForNextDay();
        ResetTablesForNextDay();
        ResetSinksForNextDay();
        ResetDishRacksForNextDay();

        ResetPlayersForNextDay();
        BeginDayStats();
    }

    /// <summary>
    /// Hides only the inner panel and leaves summaryRoot active; that active root is what
    /// HideExitConfirmationAndRestoreSummary checks to know it should bring the panel back.
    /// </summary>
    private void ShowExitConfirmation()
    {
        if (panelRoot != null)
        {
            panelRoot.SetActive(false);
        }

        if (exitConfirmRoot != null)
        {
            exitConfirmRoot.SetActive(true);
        }
    }

    private void HideExitConfirmationAndRestoreSummary()
    {
        if (exitConfirmRoot != null)
        {
            exitConfirmRoot.SetActive(false);
        }

        // The panel is brought back only if the summary itself is still showing, so cancelling a
        // confirmation opened outside the summary does not pop the panel up.
        if (summaryRoot != null && summaryRoot.activeInHierarchy && panelRoot != null)
        {
            panelRoot.SetActive(true);
        }
    }

    private void HideExitConfirmationWithoutRestoringSummary()
    {
        if (exitConfirmRoot != null)
        {
            exitConfirmRoot.SetActive(false);
        }
    }

    private void ResetEntranceForNextDay()
    {
        if (entranceServiceTrigger == null)
        {
            entranceServiceTrigger = FindFirstObjectByType<EntranceServiceTrigger>();
        }

        if (entranceServiceTrigger != null)
        {
            entranceServiceTrigger.ResetForPreparationDay();
        }
    }

    /// <summary>
    /// Each player's held object ends one of three ways: returned to where it was picked up,
    /// replaced by a clean tool that is returned there, or destroyed. For example, a held pan is
    /// returned, a dirty pan whose trashResultItem is the pan is swapped for a fresh pan, and a
    /// plate of food is destroyed.
    /// </summary>
    private void ResetPlayerCarriedObjectsForNextDay()
    {
        if (!resetPlayerCarriedObjectsOnContinue)
        {
            return;
        }

        RefreshPlayerCarryReferencesIfNeeded();

        if (playerCarryControllers == null)
        {
            return;
        }

        int returnedTools = 0;
        int destroyedObjects = 0;

        for (int i = 0; i < playerCarryControllers.Length; i++)
        {
            PlayerCarryController controller = playerCarryControllers[i];

            if (controller == null)
            {
                continue;
            }

            if (!controller.IsCarrying)
            {
                continue;
            }

            GameObject carriedObject = controller.CarriedObject;
            // An object with no KitchenItemInstance or item data cannot be classified, so it is
            // always destroyed.
            KitchenItemData carriedData = GetKitchenItemData(carriedObject);

            if (carriedData == null)
            {
                controller.DestroyCarriedObject(true);
                destroyedObjects++;
                continue;
            }

            if (ShouldKeepKitchenItem(carriedData))
            {
                // Any cooking progress is removed before the tool goes back, so it starts the next
                // day empty.
                ResetCookingProgress(carriedObject);

                if (controller.TryReturnCarriedObjectToLastOrigin())
                {
                    returnedTools++;
                    continue;
                }

                controller.DestroyCarriedObject(true);
                destroyedObjects++;
                continue;
            }

            // This covers a dirty or used item whose trash result is a kept tool; it is replaced
            // with a new clean tool instead of being returned as it is.
            if (carriedData.trashResultItem != null && ShouldKeepKitchenItem(carriedData.trashResultItem))
            {
                GameObject cleanReplacement = CreateCleanToolReplacementForCarry(carriedObject, carriedData.trashResultItem);

                if (cleanReplacement != null)
                {
                    // The pickup origin is captured before the old object is destroyed and put
                    // back afterwards, so the clean replacement can be returned to that same spot.
                    PlayerCarryController.CarryOriginSnapshot snapshot = controller.GetCarryOriginSnapshot();

                    controller.DestroyCarriedObject(false);
                    controller.RestoreCarryOriginSnapshot(snapshot);

                    if (controller.TryReturnExternalObjectToLastOrigin(cleanReplacement))
                    {
                        returnedTools++;
                        continue;
                    }

                    // If the replacement cannot be returned, it is destroyed and the origin is
                    // cleared, so the controller keeps no stale target.
                    Destroy(cleanReplacement);
                    controller.ClearCarryOrigin();
                    destroyedObjects++;
                    continue;
                }
            }

            controller.DestroyCarriedObject(true);
            destroyedObjects++;
        }

        Log($"Herramientas devueltas al origen: {returnedTools}. Objetos en mano destruidos: {destroyedObjects}");
    }

    /// <summary>
    /// Spawns the clean tool unparented, at the old object's world position and rotation, and ready
    /// to be handed back. It returns null when the old object, the data or its prefab is missing,
    /// which makes the caller fall through to plain destruction.
    /// </summary>
    private GameObject CreateCleanToolReplacementForCarry(GameObject oldObject, KitchenItemData replacementData)
    {
        if (oldObject == null)
        {
            return null;
        }

        if (replacementData == null)
        {
            return null;
        }

        if (replacementData.prefab == null)
        {
            return null;
        }

        GameObject replacementObject = Instantiate(replacementData.prefab);

        ApplyKitchenItemDataToObject(replacementObject, replacementData);
        // Replacements must not carry a PlaceableObject from the prefab, since they are not being
        // placed through the grid.
        RemovePlaceableObjectIfExists(replacementObject);

        replacementObject.transform.position = oldObject.transform.position;
        replacementObject.transform.rotation = oldObject.transform.rotation;

        ResetKitchenObjectPhysics(replacementObject);
        ResetCookingProgress(replacementObject);

        return replacementObject;
    }

    /// <summary>
    /// An assigned, non-empty array is kept as it is; a scene-wide search runs only when the array
    /// is null or empty.
    /// </summary>
    private void RefreshPlayerCarryReferencesIfNeeded()
    {
        if (playerCarryControllers != null && playerCarryControllers.Length > 0)
        {
            return;
        }

        playerCarryControllers = FindObjectsByType<PlayerCarryController>(FindObjectsSortMode.None);
    }

    private void ResetKitchenRuntimeItemsForNextDay()
    {
        if (!resetKitchenRuntimeItemsOnContinue)
        {
            return;
        }

        AutoFindReferences();

        // One set is shared by all three passes, so an object reachable from more than one holder
        // is cleaned only the first time. Later holders get null and are left empty.
        System.Collections.Generic.HashSet<GameObject> processedObjects =
            new System.Collections.Generic.HashSet<GameObject>();

        ResetKitchenGameplaySupports(processedObjects);
        ResetCounterRuntimeStorages(processedObjects);
        ResetProcessStations(processedObjects);
    }

    /// <summary>
    /// For each support holding an object, this takes it off, cleans or replaces it, and puts back
    /// whatever comes back non-null. The logged count is supports found, not objects cleaned.
    /// </summary>
    private void ResetKitchenGameplaySupports(System.Collections.Generic.HashSet<GameObject> processedObjects)
    {
        KitchenGameplaySupport[] supports = FindObjectsByType<KitchenGameplaySupport>(FindObjectsSortMode.None);

        for (int i = 0; i < supports.Length; i++)
        {
            KitchenGameplaySupport support = supports[i];

            if (support == null)
            {
                continue;
            }

            if (!support.HasObject)
            {
                continue;
            }

            if (support.CurrentObject == null)
            {
                continue;
            }

            // The object is taken off before cleaning, so the holder is empty whenever the cleaner
            // destroys it or moves the tool onto the grid.
            GameObject oldObject = support.TakeObject();

            if (oldObject == null)
            {
                continue;
            }

            GameObject replacement = CleanRuntimeKitchenObject(
                oldObject,
                support.transform,
                processedObjects);

            if (replacement != null)
            {
                support.TryPlaceObject(replacement);
            }
        }

        Log($"KitchenGameplaySupports limpiados: {supports.Length}");
    }

    /// <summary>
    /// Same take-clean-put-back pass as the supports, but for counter storages, which accept their
    /// object back through TrySetObject.
    /// </summary>
    private void ResetCounterRuntimeStorages(System.Collections.Generic.HashSet<GameObject> processedObjects)
    {
        CounterRuntimeStorage[] storages = FindObjectsByType<CounterRuntimeStorage>(FindObjectsSortMode.None);

        for (int i = 0; i < storages.Length; i++)
        {
            CounterRuntimeStorage storage = storages[i];

            if (storage == null)
            {
                continue;
            }

            if (!storage.HasObject)
            {
                continue;
            }

            if (storage.CurrentObject == null)
            {
                continue;
            }

            GameObject oldObject = storage.TakeObject();

            if (oldObject == null)
            {
                continue;
            }

            GameObject replacement = CleanRuntimeKitchenObject(
                oldObject,
                storage.transform,
                processedObjects);

            if (replacement != null)
            {
                storage.TrySetObject(replacement);
            }
        }

        Log($"CounterRuntimeStorages limpiados: {storages.Length}");
    }

    /// <summary>
    /// Same pass for process stations; it runs last, after supports and storages have added their
    /// objects to the shared set.
    /// </summary>
    private void ResetProcessStations(System.Collections.Generic.HashSet<GameObject> processedObjects)
    {
        ProcessStation[] stations = FindObjectsByType<ProcessStation>(FindObjectsSortMode.None);

        for (int i = 0; i < stations.Length; i++)
        {
            ProcessStation station = stations[i];

            if (station == null)
            {
                continue;
            }

            if (!station.HasObject)
            {
                continue;
            }

            if (station.CurrentObject == null)
            {
                continue;
            }

            GameObject oldObject = station.TakeObject();

            if (oldObject == null)
            {
                continue;
            }

            GameObject replacement = CleanRuntimeKitchenObject(
                oldObject,
                station.transform,
                processedObjects);

            if (replacement != null)
            {
                station.TryPlaceObject(replacement);
            }
        }

        Log($"ProcessStations limpiados: {stations.Length}");
    }

    /// <summary>
    /// Decides what goes back into a holder. It returns null when the object was destroyed, already
    /// handled, or turned into a grid-placed tool. It returns the same object when it already is a
    /// kept tool that could not go on the grid, or a new clean tool when the object was a dirty
    /// form of one. For example, a dirty pan that fails grid placement comes back as a fresh pan at
    /// the dirty pan's local position.
    /// </summary>
    private GameObject CleanRuntimeKitchenObject(
        GameObject oldObject,
        Transform parent,
        System.Collections.Generic.HashSet<GameObject> processedObjects)
    {
        if (oldObject == null)
        {
            return null;
        }

        if (processedObjects != null)
        {
            // A repeat visit returns null without touching the object, because it has already been
            // cleaned or destroyed.
            if (processedObjects.Contains(oldObject))
            {
                return null;
            }
        }

        if (processedObjects != null)
        {
            processedObjects.Add(oldObject);
        }

        KitchenItemData itemData = GetKitchenItemData(oldObject);

        if (itemData == null)
        {
            Destroy(oldObject);
            return null;
        }

        KitchenItemData reusableToolData = GetReusableToolData(itemData);

        if (reusableToolData != null)
        {
            if (TryRestoreReusableToolAsPlaceable(oldObject, reusableToolData, parent))
            {
                // The grid now owns a new placed copy and the old one is destroyed, so nothing is
                // handed back to the holder.
                return null;
            }

            // The object is already the kept tool itself, so it is reused in place rather than
            // re-spawned.
            if (itemData == reusableToolData)
            {
                // Passing true keeps its world position while it is re-attached to the holder.
                oldObject.transform.SetParent(parent, true);
                ResetKitchenObjectPhysics(oldObject);
                ResetCookingProgress(oldObject);
                return oldObject;
            }

            GameObject fallbackReplacement = CreateReusableToolReplacement(oldObject, reusableToolData, parent);
            Destroy(oldObject);
            return fallbackReplacement;
        }

        Destroy(oldObject);
        return null;
    }

    /// <summary>
    /// Maps an item to the tool it should become. A kept item maps to itself; an item whose
    /// trashResultItem is kept maps to that result; anything else maps to null. For example, data
    /// with id "pan" returns itself, and a dirty item whose trash result has id "pot" returns the
    /// pot data.
    /// </summary>
    private KitchenItemData GetReusableToolData(KitchenItemData itemData)
    {
        if (itemData == null)
        {
            return null;
        }

        if (ShouldKeepKitchenItem(itemData))
        {
            return itemData;
        }

        if (itemData.trashResultItem != null && ShouldKeepKitchenItem(itemData.trashResultItem))
        {
            return itemData.trashResultItem;
        }

        return null;
    }

    /// <summary>
    /// Tries to turn a loose tool back into a grid-placed object on the holder's cell. It needs a
    /// grid, a shop item with the same id and a known cell, and it returns false at the first
    /// missing piece, leaving the old object untouched for the fallback paths.
    /// </summary>
    private bool TryRestoreReusableToolAsPlaceable(
        GameObject oldObject,
        KitchenItemData reusableToolData,
        Transform parent)
    {
        if (oldObject == null)
        {
            return false;
        }

        if (reusableToolData == null)
        {
            return false;
        }

        if (parent == null)
        {
            return false;
        }

        AutoFindReferences();

        if (gridManager == null)
        {
            return false;
        }

        ShopItemData shopItem = GetShopItemFromKitchenItem(reusableToolData);

        if (shopItem == null)
        {
            Log($"No se pudo restaurar {reusableToolData.id}: no existe ShopItemData con ese id.");
            return false;
        }

        Vector2Int cell = GetRuntimeToolCell(oldObject, parent);

        if (!gridManager.cells.ContainsKey(cell))
        {
            Log($"No se pudo restaurar {reusableToolData.id}: celda no válida {cell}.");
            return false;
        }

        // The cell's top-layer record is cleared first, so the tool's own earlier occupancy does
        // not block placing it again.
        ClearTopGridCell(cell);

        bool placed = gridManager.PlaceObject(
            shopItem,
            cell,
            Quaternion.identity);

        if (!placed)
        {
            Log($"No se pudo convertir {reusableToolData.id} a objeto guardable en celda {cell}.");
            return false;
        }

        Destroy(oldObject);

        Log($"Herramienta reutilizable restaurada para guardado: {reusableToolData.id} en celda {cell}.");
        return true;
    }

    /// <summary>
    /// Prefers the grid position of a PlaceableObject on the holder or one of its ancestors, then
    /// the cell under the object's world position. Vector2Int.zero is returned only when there is
    /// neither a placeable nor a grid and object to convert from.
    /// </summary>
    private Vector2Int GetRuntimeToolCell(GameObject oldObject, Transform parent)
    {
        if (parent != null)
        {
            PlaceableObject parentPlaceable = parent.GetComponent<PlaceableObject>();

            if (parentPlaceable == null)
            {
                parentPlaceable = parent.GetComponentInParent<PlaceableObject>();
            }

            if (parentPlaceable != null)
            {
                return parentPlaceable.gridPosition;
            }
        }

        if (gridManager != null && oldObject != null)
        {
            return gridManager.WorldToCell(oldObject.transform.position);
        }

        return Vector2Int.zero;
    }

    /// <summary>
    /// Looks the item up by the same id in this class's database first and then in the grid's, so
    /// kitchen and shop data must share ids for a tool to be restored.
    /// </summary>
    private ShopItemData GetShopItemFromKitchenItem(KitchenItemData itemData)
    {
        if (itemData == null)
        {
            return null;
        }

        if (shopDatabase != null)
        {
            ShopItemData shopItem = shopDatabase.GetById(itemData.id);

            if (shopItem != null)
            {
                return shopItem;
            }
        }

        if (gridManager != null && gridManager.shopDatabase != null)
        {
            ShopItemData gridShopItem = gridManager.shopDatabase.GetById(itemData.id);

            if (gridShopItem != null)
            {
                return gridShopItem;
            }
        }

        return null;
    }

    /// <summary>
    /// Only the top layer of the cell is freed; whatever sits in the cell's base layer stays
    /// recorded.
    /// </summary>
    private void ClearTopGridCell(Vector2Int cell)
    {
        if (gridManager == null)
        {
            return;
        }

        if (!gridManager.cells.ContainsKey(cell))
        {
            return;
        }

        gridManager.cells[cell].topOccupied = false;
        gridManager.cells[cell].topItemId = null;
    }

    /// <summary>
    /// Spawns the clean tool as a child of the holder at the old object's local position, with the
    /// rotation given by the data's counterLocalRotation Euler angles. Prefab rotation is ignored.
    /// </summary>
    private GameObject CreateReusableToolReplacement(
        GameObject oldObject,
        KitchenItemData replacementData,
        Transform parent)
    {
        if (oldObject == null)
        {
            return null;
        }

        if (replacementData == null)
        {
            return null;
        }

        if (replacementData.prefab == null)
        {
            return null;
        }

        Vector3 oldLocalPosition = oldObject.transform.localPosition;

        GameObject replacementObject = Instantiate(replacementData.prefab, parent);

        ApplyKitchenItemDataToObject(replacementObject, replacementData);
        RemovePlaceableObjectIfExists(replacementObject);

        replacementObject.transform.localPosition = oldLocalPosition;
        replacementObject.transform.localRotation = Quaternion.Euler(replacementData.counterLocalRotation);

        ResetKitchenObjectPhysics(replacementObject);
        ResetCookingProgress(replacementObject);

        return replacementObject;
    }

    private bool ShouldKeepKitchenItem(KitchenItemData itemData)
    {
        if (itemData == null)
        {
            return false;
        }

        if (keepKitchenItemIds == null)
        {
            return false;
        }

        if (keepKitchenItemIds.Length == 0)
        {
            return false;
        }

        for (int i = 0; i < keepKitchenItemIds.Length; i++)
        {
            if (string.IsNullOrWhiteSpace(keepKitchenItemIds[i]))
            {
                continue;
            }

            // The match ignores case, so "Pan" in data matches the "pan" entry.
            if (string.Equals(itemData.id, keepKitchenItemIds[i], System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    private KitchenItemData GetKitchenItemData(GameObject obj)
    {
        if (obj == null)
        {
            return null;
        }

        KitchenItemInstance instance = obj.GetComponent<KitchenItemInstance>();

        if (instance == null)
        {
            return null;
        }

        return instance.ItemData;
    }

    /// <summary>
    /// Ensures the spawned object reports the given data, adding a KitchenItemInstance when the
    /// prefab has none, so later lookups through GetKitchenItemData classify it correctly.
    /// </summary>
    private void ApplyKitchenItemDataToObject(GameObject obj, KitchenItemData itemData)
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

        PlaceableObject placeable = obj.GetComponent<PlaceableObject>();

        if (placeable != null)
        {
            // Unity's Destroy takes effect at the end of the frame, so the component is still
            // found by GetComponent during the rest of this frame.
            Destroy(placeable);
        }
    }

    /// <summary>
    /// Freezes the object where it sits: velocities are zeroed, the body becomes kinematic, and
    /// every collider, including those on inactive children, is turned off so it cannot be pushed
    /// out of its holder.
    /// </summary>
    private void ResetKitchenObjectPhysics(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }

        Rigidbody rb = obj.GetComponent<Rigidbody>();

        if (rb != null)
        {
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.isKinematic = true;
        }

        Collider[] colliders = obj.GetComponentsInChildren<Collider>(true);

        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = false;
        }
    }

    private void ResetCookingProgress(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }

        StoveCookingProgress progress = obj.GetComponent<StoveCookingProgress>();

        if (progress != null)
        {
            // Removing the component drops all cooking state, so the next day starts cooking from
            // scratch.
            Destroy(progress);
        }
    }

    /// <summary>
    /// Each table resets itself; the logged count includes all tables found.
    /// </summary>
    private void ResetTablesForNextDay()
    {
        if (!resetTablesOnContinue)
        {
            return;
        }

        TableStation[] tables = FindObjectsByType<TableStation>(FindObjectsSortMode.None);

        for (int i = 0; i < tables.Length; i++)
        {
            if (tables[i] == null)
            {
                continue;
            }

            tables[i].ResetForNewDay();
        }

        Log($"Mesas reseteadas: {tables.Length}");
    }

    private void ResetSinksForNextDay()
    {
        if (!resetSinksOnContinue)
        {
            return;
        }

        SinkStation[] sinks = FindObjectsByType<SinkStation>(FindObjectsSortMode.None);

        for (int i = 0; i < sinks.Length; i++)
        {
            if (sinks[i] == null)
            {
                continue;
            }

            sinks[i].ResetForNewDay();
        }

        Log($"Fregaderos reseteados: {sinks.Length}");
    }

    private void ResetDishRacksForNextDay()
    {
        if (!resetDishRacksOnContinue)
        {
            return;
        }

        DishRackStation[] racks = FindObjectsByType<DishRackStation>(FindObjectsSortMode.None);

        for (int i = 0; i < racks.Length; i++)
        {
            if (racks[i] == null)
            {
                continue;
            }

            racks[i].ResetForNewDay();
        }

        Log($"DishRacks reseteados: {racks.Length}");
    }

    private void ResetPlayersForNextDay()
    {
        if (!resetPlayersOnContinue)
        {
            return;
        }

        if (playerSpawnManager == null)
        {
            playerSpawnManager = FindFirstObjectByType<PlayerSpawnManager>();
        }

        if (playerSpawnManager != null)
        {
            playerSpawnManager.ResetPlayersToSpawnCells();
        }
    }

    /// <summary>
    /// A second call while already paused returns early, so the saved scale is never overwritten
    /// with the zero set here.
    /// </summary>
    private void PauseGameForSummary()
    {
        if (summaryPausedGame)
        {
            return;
        }

        previousTimeScale = Time.timeScale;
        Time.timeScale = 0f;
        summaryPausedGame = true;
    }

    private void ResumeGameFromSummary()
    {
        if (!summaryPausedGame)
        {
            return;
        }

        // A saved scale of zero or less would leave the game frozen after closing, so it is
        // replaced with 1; for example, opening the summary while already paused at 0 resumes at
        // normal speed.
        Time.timeScale = previousTimeScale <= 0f ? 1f : previousTimeScale;
        summaryPausedGame = false;
    }

    /// <summary>
    /// Fills only references that are still null, preferring each manager's static Instance and
    /// then a scene search. The shop database is taken from the grid when none is assigned, and the
    /// player carry list is refreshed last.
    /// </summary>
    private void AutoFindReferences()
    {
        if (saveGameManager == null)
        {
            saveGameManager = SaveGameManager.Instance != null
                ? SaveGameManager.Instance
                : FindFirstObjectByType<SaveGameManager>();
        }

        if (dayProgressManager == null)
        {
            dayProgressManager = DayProgressManager.Instance != null
                ? DayProgressManager.Instance
                : FindFirstObjectByType<DayProgressManager>();
        }

        if (playerSpawnManager == null)
        {
            playerSpawnManager = FindFirstObjectByType<PlayerSpawnManager>();
        }

        if (entranceServiceTrigger == null)
        {
            entranceServiceTrigger = FindFirstObjectByType<EntranceServiceTrigger>();
        }

        if (gridManager == null)
        {
            gridManager = FindFirstObjectByType<GridManager>();
        }

        if (shopDatabase == null && gridManager != null && gridManager.shopDatabase != null)
        {
            shopDatabase = gridManager.shopDatabase;
        }

        RefreshPlayerCarryReferencesIfNeeded();
    }

    /// <summary>
    /// Debug output only; it logs nothing unless debugLogs is on, and it passes this object as the
    /// log context.
    /// </summary>
    private void Log(string message)
    {
        if (!debugLogs)
        {
            return;
        }

        Debug.Log("[DaySummaryManager] " + message, this);
    }
}
