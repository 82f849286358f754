/*
 * Keeps a stock count of clean dishes and lets a player take one, return an empty one or swap a
 * held item for a plated result. CanInteract checks the game mode and what the player carries, and
 * TryInteract follows the same branch order to pick the take, return or plate path. Every stock
 * change runs ClampStock and then RefreshVisuals, so the count stays between 0 and maxDishCount
 * and the shown dish objects match it. Taking, returning and adding dishes play the rack sound.
 * Plating plays no sound.
 */
using UnityEngine;

public class DishRackStation : MonoBehaviour
{
    [Header("Dish")]
    [SerializeField] private GameObject dishPrefab;
    [SerializeField] private KitchenItemData dishItemData;

    [Header("Stock")]
    [SerializeField] private int maxDishCount = 5;
    /// <summary>
    /// Starting stock is clamped in Awake and OnValidate, so a value of 7 with a maximum of 5
    /// becomes 5.
    /// </summary>
    [SerializeField] private int currentDishCount = 5;

    [Header("Held Item Recipes")]
    [SerializeField] private DishRackHeldItemRecipe[] heldItemRecipes;

    /// <summary>
    /// Element i is shown only while i is below currentDishCount. With a count of 3, elements 0 to
    /// 2 are active and the rest are hidden.
    /// </summary>
    [SerializeField] private GameObject[] dishVisuals;

    [Header("Audio")]
    [SerializeField] private AudioSource dishRackSfxSource;
    [SerializeField] private AudioClip dishRackDishSound;
    [SerializeField] private bool createAudioSourceIfMissing = true;
    [Range(0.0f, 3.0f)]
    [SerializeField] private float dishRackVolumeMultiplier = 1.0f;
    [Range(0.0f, 1.0f)]
    [SerializeField] private float dishRackSpatialBlend = 0.9f;
    [SerializeField] private float dishRackMinDistance = 1.5f;
    [SerializeField] private float dishRackMaxDistance = 20.0f;

    [Header("Debug")]
    [SerializeField] private bool debugLogs;

    public int CurrentDishCount => currentDishCount;
    public int MaxDishCount => maxDishCount;
    public bool HasAvailableDish => currentDishCount > 0;
    public bool IsFull => currentDishCount >= maxDishCount;

    private void Awake()
    {
        EnsureDishRackSfxSource();
        ClampStock();
        RefreshVisuals();
    }

    /// <summary>
    /// Runs in the editor when inspector values change, so the clamp and the visuals also stay
    /// consistent outside play mode.
    /// </summary>
    private void OnValidate()
    {
        ClampStock();
        RefreshVisuals();
    }

    /// <summary>
    /// Permite interactuar con la estación del fregadero.
    /// </summary>
    public bool CanInteract(PlayerCarryController carryController)
    {
        // Without a GameModeManager this check is skipped and interaction is allowed. Only a
        // manager that reports it is not in service mode blocks it.
        if (GameModeManager.Instance != null && !GameModeManager.Instance.IsServiceMode)
        {
            return false;
        }

        if (carryController == null)
            return false;

        if (!carryController.IsCarrying)
        {
            return HasAvailableDish;
        }

        GameObject carriedObject = carryController.CarriedObject;

        // The empty-dish check comes before the recipe lookup, so a held empty dish is always
        // treated as a return, even if a recipe lists the dish data as its input.
        if (IsEmptyDish(carriedObject))
        {
            return !IsFull;
        }

        return HasAvailableDish && GetHeldItemRecipe(carriedObject) != null;
    }

    /// <summary>
    /// Interacción principal:
    /// - sin mano: coger plato del rack
    /// - con plato vacío: devolver plato al rack
    /// - con comida válida: emplatar en plato del inventario del rack
    /// </summary>
    public bool TryInteract(PlayerCarryController carryController)
    {
        // CanInteract guarantees a non-null controller here. The branch order below matches
        // CanInteract, so the chosen path is the one that was approved.
        if (!CanInteract(carryController))
            return false;

        if (!carryController.IsCarrying)
        {
            return TryTakeDish(carryController);
        }

        if (IsEmptyDish(carryController.CarriedObject))
        {
            return TryReturnDish(carryController);
        }

        return TryPlateHeldItem(carryController);
    }

    /// <summary>
    /// Intenta coger un plato limpio del inventario del fregadero.
    /// </summary>
    public bool TryTakeDish(PlayerCarryController carryController)
    {
        if (carryController == null || carryController.IsCarrying)
            return false;

        if (dishPrefab == null)
        {
            Debug.LogWarning($"[DishRackStation] dishPrefab no asignado en {gameObject.name}");
            return false;
        }

        if (currentDishCount <= 0)
        {
            Log("No quedan platos disponibles");
            return false;
        }

        // Stock is only consumed after TryCarry succeeds, so a failed pickup leaves the count and
        // visuals unchanged.
        if (!carryController.TryCarry(dishPrefab))
            return false;

        ConsumeDish();
        PlayDishRackDishSound();
        Log($"Plato cogido. Stock actual: {currentDishCount}/{maxDishCount}");
        return true;
    }

    /// <summary>
    /// Intenta devolver un plato vacío al inventario del fregadero.
    /// </summary>
    public bool TryReturnDish(PlayerCarryController carryController)
    {
        if (carryController == null || !carryController.IsCarrying)
            return false;

        if (IsFull)
        {
            Log("DishRack lleno");
            return false;
        }

        GameObject carriedObject = carryController.CarriedObject;

        if (!IsEmptyDish(carriedObject))
            return false;

        // The IsFull check above keeps this increment within maxDishCount. ClampStock keeps the
        // count in range in any case.
        carryController.DestroyCarriedObject(true);
        currentDishCount++;
        ClampStock();
        RefreshVisuals();
        PlayDishRackDishSound();
        Log($"Plato devuelto. Stock actual: {currentDishCount}/{maxDishCount}");
        return true;
    }

    /// <summary>
    /// Intenta emplatar el objeto que lleves en mano sobre un plato del inventario.
    /// Si el objeto en mano está en heldItemRecipes, lo sustituye por un plato emplatado.
    /// Comida normal de corte/fría → ItemState.Plated.
    /// Helado → ItemState.Finished.
    /// </summary>
    public bool TryPlateHeldItem(PlayerCarryController carryController)
    {
        if (carryController == null || !carryController.IsCarrying)
            return false;

        if (!HasAvailableDish)
        {
            Log("No quedan platos disponibles para emplatar");
            return false;
        }

        GameObject carriedObject = carryController.CarriedObject;

        DishRackHeldItemRecipe recipe = GetHeldItemRecipe(carriedObject);

        if (recipe == null)
            return false;

        if (recipe.resultItem == null || recipe.resultItem.prefab == null)
            return false;

        // The hand is emptied before TryCarry so the result prefab can be carried. Stock is
        // consumed only if that carry succeeds.
        carryController.DestroyCarriedObject(true);

        if (!carryController.TryCarry(recipe.resultItem.prefab))
            return false;

        ConsumeDish();
        Log($"Ingrediente emplatado: {recipe.resultItem.itemName}. Stock actual: {currentDishCount}/{maxDishCount}");
        return true;
    }

    /// <summary>
    /// Añade un plato limpio al inventario si hay hueco.
    /// </summary>
    public bool TryAddCleanDish()
    {
        // Needs no player. It fills one free slot, for example raising a count of 4 to 5 when the
        // maximum is 5, and refuses when the rack is full.
        if (IsFull)
        {
            Log("DishRack lleno");
            return false;
        }

        currentDishCount++;
        ClampStock();
        RefreshVisuals();
        PlayDishRackDishSound();
        Log($"Plato limpio añadido. Stock actual: {currentDishCount}/{maxDishCount}");
        return true;
    }

    /// <summary>
    /// Resetea el inventario del fregadero para el siguiente día.
    /// </summary>
    public void ResetForNewDay()
    {
        // Refills to the maximum. The clamp keeps this at 0 when the maximum was set to a negative
        // value.
        currentDishCount = maxDishCount;
        ClampStock();
        RefreshVisuals();
        Log($"DishRack reseteado para nuevo día: {currentDishCount}/{maxDishCount}");
    }

    private void EnsureDishRackSfxSource()
    {
        // Adds an AudioSource only when none is assigned and creation is allowed. After that the
        // field is set, so later calls reuse the same source. Settings give a non-looping source
        // with linear rolloff between the min and max distances.
        if (dishRackSfxSource == null && createAudioSourceIfMissing)
        {
            dishRackSfxSource = gameObject.AddComponent<AudioSource>();
        }

        if (dishRackSfxSource == null)
            return;

        dishRackSfxSource.playOnAwake = false;
        dishRackSfxSource.loop = false;
        dishRackSfxSource.spatialBlend = dishRackSpatialBlend;
        dishRackSfxSource.minDistance = dishRackMinDistance;
        dishRackSfxSource.maxDistance = dishRackMaxDistance;
        dishRackSfxSource.rolloffMode = AudioRolloffMode.Linear;
    }

    private void PlayDishRackDishSound()
    {
        if (dishRackDishSound == null)
            return;

        EnsureDishRackSfxSource();

        if (dishRackSfxSource == null)
            return;

        // Settings are reapplied on every play, so inspector changes made at runtime take effect.
        // Volume is the global SFX volume times the multiplier, for example 0.8 × 0.5 = 0.4.
        dishRackSfxSource.volume = GetCurrentSfxVolume() * dishRackVolumeMultiplier;
        dishRackSfxSource.spatialBlend = dishRackSpatialBlend;
        dishRackSfxSource.minDistance = dishRackMinDistance;
        dishRackSfxSource.maxDistance = dishRackMaxDistance;
        dishRackSfxSource.PlayOneShot(dishRackDishSound);
    }

    private float GetCurrentSfxVolume()
    {
        // With no AudioManager, full volume 1 is used, so the multiplier alone sets the level.
        if (AudioManager.Instance == null)
            return 1f;

        return AudioManager.Instance.GetSfxVolume();
    }

    private DishRackHeldItemRecipe GetHeldItemRecipe(GameObject carriedObject)
    {
        KitchenItemData inputItem = GetKitchenItemData(carriedObject);

        if (inputItem == null)
            return null;

        if (heldItemRecipes == null)
            return null;

        // The first matching recipe wins. Entries with a null recipe, required item or result are
        // skipped, and items are matched by reference to the same KitchenItemData asset.
        for (int i = 0; i < heldItemRecipes.Length; i++)
        {
            DishRackHeldItemRecipe recipe = heldItemRecipes[i];

            if (recipe == null)
                continue;

            if (recipe.requiredHandItem == null)
                continue;

            if (recipe.resultItem == null)
                continue;

            if (recipe.requiredHandItem == inputItem)
                return recipe;
        }

        return null;
    }

    private KitchenItemData GetKitchenItemData(GameObject obj)
    {
        if (obj == null)
            return null;

        KitchenItemInstance instance = obj.GetComponent<KitchenItemInstance>();

        if (instance == null)
            return null;

        return instance.ItemData;
    }

    private bool IsEmptyDish(GameObject obj)
    {
        KitchenItemData itemData = GetKitchenItemData(obj);

        if (itemData == null)
            return false;

        // When dishItemData is assigned, only that exact data asset counts as an empty dish.
        // Otherwise an item counts as an empty dish when its data's prefab has the same name as
        // dishPrefab.
        if (dishItemData != null)
            return itemData == dishItemData;

        return dishPrefab != null &&
               itemData.prefab != null &&
               itemData.prefab.name == dishPrefab.name;
    }

    private void ConsumeDish()
    {
        currentDishCount--;
        ClampStock();
        RefreshVisuals();
    }

    private void RefreshVisuals()
    {
        if (dishVisuals == null)
            return;

        for (int i = 0; i < dishVisuals.Length; i++)
        {
            if (dishVisuals[i] == null)
                continue;

            // Visuals beyond maxDishCount are never active, because the count cannot exceed the
            // maximum.
            dishVisuals[i].SetActive(i < currentDishCount);
        }
    }

    private void ClampStock()
    {
        // The maximum is clamped first so the current count has a valid range. For example, a
        // maximum of -2 becomes 0, the count becomes 0, IsFull is true and HasAvailableDish is
        // false.
        maxDishCount = Mathf.Max(0, maxDishCount);
        currentDishCount = Mathf.Clamp(currentDishCount, 0, maxDishCount);
    }

    private void Log(string message)
    {
        // Messages are written only when debugLogs is enabled, and they pass this component as
        // context so the log entry points to the station.
        if (!debugLogs)
            return;

        Debug.Log($"[DishRackStation] {message}", this);
    }
}
