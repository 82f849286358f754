/*
 * Cooks whatever item sits on the attached KitchenGameplaySupport, frame by frame, using the
 * recipe that StoveCookingRecipeDatabase returns for the item's KitchenItemData. Elapsed time is
 * stored on the item itself in a StoveCookingProgress component, tagged with the recipe input id
 * it belongs to. Update walks a chain of checks, and any missing link hides the bar, warning,
 * particles and sound; otherwise it draws visuals, drives the loop sound, adds deltaTime, and at
 * the recipe time CompleteCooking swaps the item for the result prefab through TakeObject and
 * TryPlaceObject. The recipe's visual mode chooses between a progress bar with frying particles
 * and a warning with smoke particles.
 */
using UnityEngine;

/// <summary>
/// Added to an item by StoveCookingStation; recipeInputId tells which recipe currentTime was
/// counted for, so a mismatch restarts it at 0.
/// </summary>
public class StoveCookingProgress : MonoBehaviour
{
    public string recipeInputId;
    public float currentTime;
}

/// <summary>
/// Guarantees the support component that Awake falls back to with GetComponent.
/// </summary>
[RequireComponent(typeof(KitchenGameplaySupport))]
public class StoveCookingStation : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private KitchenGameplaySupport gameplaySupport;
    [SerializeField] private StoveCookingRecipeDatabase recipeDatabase;
    [SerializeField] private WorldProgressBar progressBar;
    [SerializeField] private GameObject warningVisual;

    [Header("Particles")]
    [SerializeField] private Transform particleSpawnPoint;

    [Header("Audio")]
    [SerializeField] private AudioSource cookingLoopSource;
    [SerializeField] private bool createAudioSourceIfMissing = true;
    [Range(0f, 1f)]
    [SerializeField] private float cookingLoopVolumeMultiplier = 1f;
    [Range(0f, 1f)]
    [SerializeField] private float cookingLoopSpatialBlend = 1f;
    [SerializeField] private float cookingLoopMinDistance = 1.5f;
    [SerializeField] private float cookingLoopMaxDistance = 8f;

    [Header("Debug")]
    [SerializeField] private bool debugLogs = false;

    /// <summary>
    /// Remembers the clip being played so a recipe with a different sound restarts playback;
    /// StopCookingLoop clears it so the next update plays again.
    /// </summary>
    private AudioClip currentCookingLoopClip;
    /// <summary>
    /// Update runs every frame, so LogState compares against this to log each distinct message once
    /// in a row.
    /// </summary>
    private string lastDebugState = string.Empty;

    /// <summary>
    /// Particle instances are reused while their recipe prefab stays the same, and are replaced
    /// when it changes.
    /// </summary>
    private GameObject fryingParticlesInstance;
    private GameObject smokeParticlesInstance;
    private GameObject currentFryingParticlesPrefab;
    private GameObject currentSmokeParticlesPrefab;

    /// <summary>
    /// True whenever the held item has a recipe; it does not read elapsed time or check the
    /// recipe's result item.
    /// </summary>
    public bool IsCooking
    {
        get
        {
            if (gameplaySupport == null || !gameplaySupport.HasObject || gameplaySupport.CurrentObject == null)
                return false;

            KitchenItemData itemData = GetKitchenItemData(gameplaySupport.CurrentObject);
            if (itemData == null || recipeDatabase == null)
                return false;

            return recipeDatabase.GetRecipe(itemData) != null;
        }
    }

    /// <summary>
    /// Returns 0 until Update has added StoveCookingProgress; for example currentTime 3 of
    /// cookingTime 6 gives 0.5.
    /// </summary>
    public float Progress01
    {
        get
        {
            if (gameplaySupport == null || !gameplaySupport.HasObject || gameplaySupport.CurrentObject == null)
                return 0f;

            KitchenItemData itemData = GetKitchenItemData(gameplaySupport.CurrentObject);
            if (itemData == null || recipeDatabase == null)
                return 0f;

            StoveCookingRecipeData recipe = recipeDatabase.GetRecipe(itemData);
            if (recipe == null || recipe.cookingTime <= 0f)
                return 0f;

            StoveCookingProgress progress = gameplaySupport.CurrentObject.GetComponent<StoveCookingProgress>();
            if (progress == null)
                return 0f;

            return Mathf.Clamp01(progress.currentTime / recipe.cookingTime);
        }
    }

    private void Awake()
    {
        if (gameplaySupport == null)
            gameplaySupport = GetComponent<KitchenGameplaySupport>();

        // Searches inactive children too, since the bar may start hidden.
        if (progressBar == null)
            progressBar = GetComponentInChildren<WorldProgressBar>(true);

        EnsureCookingAudioSource();
        HideAllVisuals();
    }

    private void OnDisable()
    {
        StopCookingLoop();
        StopAllParticles();
    }

    /// <summary>
    /// Each failed check hides all visuals and stops sound before returning, so nothing stays on
    /// once the item is removed or has no recipe.
    /// </summary>
    private void Update()
    {
        if (gameplaySupport == null)
        {
            HideAllVisuals();
            LogState("gameplaySupport = null");
            return;
        }

        if (recipeDatabase == null)
        {
            HideAllVisuals();
            LogState("recipeDatabase = null");
            return;
        }

        if (!gameplaySupport.HasObject || gameplaySupport.CurrentObject == null)
        {
            HideAllVisuals();
            LogState("support sin objeto actual");
            return;
        }

        GameObject currentObject = gameplaySupport.CurrentObject;

        KitchenItemData itemData = GetKitchenItemData(currentObject);
        if (itemData == null)
        {
            HideAllVisuals();
            LogState("CurrentObject sin KitchenItemData: " + currentObject.name);
            return;
        }

        StoveCookingRecipeData recipe = recipeDatabase.GetRecipe(itemData);
        if (recipe == null ||
            recipe.inputItem == null ||
            recipe.resultItem == null ||
            recipe.resultItem.prefab == null)
        {
            HideAllVisuals();
            LogState("sin receta para item " + itemData.id);
            return;
        }

        StoveCookingProgress progress = currentObject.GetComponent<StoveCookingProgress>();
        if (progress == null)
        {
            // Added on the item's first frame on the stove, with recipeInputId still empty so the
            // check below resets the time.
            progress = currentObject.AddComponent<StoveCookingProgress>();
            LogState("añadido StoveCookingProgress a " + currentObject.name + " [" + itemData.id + "]");
        }

        // The comparison ignores case; an item last cooked under another recipe input starts again
        // from 0 here.
        if (!string.Equals(progress.recipeInputId, recipe.inputItem.id, System.StringComparison.OrdinalIgnoreCase))
        {
            progress.recipeInputId = recipe.inputItem.id;
            progress.currentTime = 0f;

            LogState($"inicio cocción | obj={currentObject.name} [{itemData.id}] -> result={recipe.resultItem.id} | time={recipe.cookingTime} | visual={recipe.visualMode}");
        }

        // Visuals show the time before this frame's increment, and completion can happen in this
        // same frame.
        UpdateVisuals(recipe, progress);
        UpdateCookingLoop(recipe);

        progress.currentTime += Time.deltaTime;

        if (progress.currentTime >= recipe.cookingTime)
        {
            LogState("fin cocción | obj=" + currentObject.name + " [" + itemData.id + "] -> result=" + recipe.resultItem.id);
            CompleteCooking(currentObject, itemData, recipe);
        }
    }

    /// <summary>
    /// Keeps the item's spot on the support: the old item's counter offset is removed in X and Z
    /// and the result's offset added. Example: localPosition.x 0.2, old offset 0.05, new offset 0.1
    /// give 0.25; Y keeps the old object's value.
    /// </summary>
    private void CompleteCooking(GameObject oldObject, KitchenItemData oldItemData, StoveCookingRecipeData recipe)
    {
        if (oldObject == null || oldItemData == null || recipe == null || recipe.resultItem == null || recipe.resultItem.prefab == null)
        {
            HideAllVisuals();
            LogState("CompleteCooking abortado por refs nulas");
            return;
        }

        Vector3 originalLocalPosition = oldObject.transform.localPosition;
        originalLocalPosition.x -= oldItemData.counterLocalPosition.x;
        originalLocalPosition.z -= oldItemData.counterLocalPosition.z;

        // The old item is taken off the support before the result is placed, so the support is
        // empty for TryPlaceObject.
        GameObject taken = gameplaySupport.TakeObject();
        if (taken == null)
        {
            HideAllVisuals();
            LogState("CompleteCooking abortado porque TakeObject devolvió null");
            return;
        }

        Destroy(taken);

        // Parented to the support so the local position and rotation below are relative to it.
        GameObject newObject = Instantiate(recipe.resultItem.prefab, gameplaySupport.transform);
        ApplyKitchenItemDataToObject(newObject, recipe.resultItem);

        newObject.transform.localRotation = Quaternion.Euler(recipe.resultItem.counterLocalRotation);

        Vector3 newLocalPosition = originalLocalPosition;
        newLocalPosition.x += recipe.resultItem.counterLocalPosition.x;
        newLocalPosition.z += recipe.resultItem.counterLocalPosition.z;
        newObject.transform.localPosition = newLocalPosition;

        // A progress component on the prefab is removed, so if the result has its own recipe, the
        // next Update adds a fresh one.
        StoveCookingProgress newProgress = newObject.GetComponent<StoveCookingProgress>();
        if (newProgress != null)
            Destroy(newProgress);

        bool placed = gameplaySupport.TryPlaceObject(newObject);
        HideAllVisuals();

        LogState($"CompleteCooking resultado | newObject={newObject.name} [{recipe.resultItem.id}] | placed={placed}");

        // When the support refuses the result, the new object is destroyed and the stove is left
        // empty.
        if (!placed)
            Destroy(newObject);
    }

    private void UpdateVisuals(StoveCookingRecipeData recipe, StoveCookingProgress progress)
    {
        if (recipe == null || progress == null)
        {
            HideAllVisuals();
            return;
        }

        if (recipe.visualMode == StoveRecipeVisualMode.ProgressBar)
        {
            // Max keeps a zero cookingTime from dividing by zero; 2 seconds of 4 shows 0.5, and
            // ShowProgressBar clamps above 1.
            ShowProgressBar(progress.currentTime / Mathf.Max(0.0001f, recipe.cookingTime));
            HideWarning();

            PlayFryingParticles(recipe);
            StopSmokeParticles();
        }
        else if (recipe.visualMode == StoveRecipeVisualMode.WarningOnly)
        {
            HideProgressBar();
            ShowWarning();

            StopFryingParticles();
            PlaySmokeParticles(recipe);
        }
        else
        {
            // Any other visual mode shows nothing but cooking still advances.
            HideAllVisuals();
        }
    }

    private void ShowProgressBar(float progress01)
    {
        if (progressBar == null)
            return;

        progressBar.SetVisible(true);
        progressBar.SetProgress(Mathf.Clamp01(progress01));
    }

    private void HideProgressBar()
    {
        if (progressBar != null)
            progressBar.SetVisible(false);
    }

    private void ShowWarning()
    {
        if (warningVisual != null)
            warningVisual.SetActive(true);
    }

    private void HideWarning()
    {
        if (warningVisual != null)
            warningVisual.SetActive(false);
    }

    private void HideAllVisuals()
    {
        HideProgressBar();
        HideWarning();
        StopCookingLoop();
        StopAllParticles();
    }

    private void PlayFryingParticles(StoveCookingRecipeData recipe)
    {
        if (recipe == null)
        {
            StopFryingParticles();
            return;
        }

        PlayParticles(
            ref fryingParticlesInstance,
            ref currentFryingParticlesPrefab,
            recipe.fryingParticlesPrefab
        );
    }

    private void PlaySmokeParticles(StoveCookingRecipeData recipe)
    {
        if (recipe == null)
        {
            StopSmokeParticles();
            return;
        }

        PlayParticles(
            ref smokeParticlesInstance,
            ref currentSmokeParticlesPrefab,
            recipe.smokeParticlesPrefab
        );
    }

    /// <summary>
    /// Works on the frying or smoke fields through ref, so one routine serves both. A null prefab
    /// stops and hides the current instance; a new or changed prefab destroys the old instance and
    /// spawns one at the spawn point, or at the stove when none is set.
    /// </summary>
    private void PlayParticles(
        ref GameObject instance,
        ref GameObject currentPrefab,
        GameObject prefab)
    {
        if (prefab == null)
        {
            StopParticles(instance);
            return;
        }

        if (instance == null || currentPrefab != prefab)
        {
            if (instance != null)
                Destroy(instance);

            Transform spawnPoint = particleSpawnPoint != null ? particleSpawnPoint : transform;
            instance = Instantiate(prefab, spawnPoint);
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localRotation = Quaternion.identity;

            currentPrefab = prefab;
        }

        if (!instance.activeSelf)
            instance.SetActive(true);

        // Includes inactive children and switches them back on, because StopParticles deactivates
        // the instance rather than destroying it.
        ParticleSystem[] systems = instance.GetComponentsInChildren<ParticleSystem>(true);
        foreach (ParticleSystem ps in systems)
        {
            if (!ps.gameObject.activeSelf)
                ps.gameObject.SetActive(true);

            // Only stopped systems are started, so calling this every frame does not restart
            // running effects.
            if (!ps.isPlaying)
                ps.Play(true);
        }
    }

    private void StopFryingParticles()
    {
        StopParticles(fryingParticlesInstance);
    }

    private void StopSmokeParticles()
    {
        StopParticles(smokeParticlesInstance);
    }

    private void StopAllParticles()
    {
        StopFryingParticles();
        StopSmokeParticles();
    }

    /// <summary>
    /// Clears emitted particles and deactivates the object, keeping it for PlayParticles to reuse.
    /// </summary>
    private void StopParticles(GameObject instance)
    {
        if (instance == null)
            return;

        ParticleSystem[] systems = instance.GetComponentsInChildren<ParticleSystem>(true);
        foreach (ParticleSystem ps in systems)
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        instance.SetActive(false);
    }

    private void EnsureCookingAudioSource()
    {
        if (cookingLoopSource == null && createAudioSourceIfMissing)
            cookingLoopSource = gameObject.AddComponent<AudioSource>();

        if (cookingLoopSource == null)
            return;

        cookingLoopSource.playOnAwake = false;
        cookingLoopSource.loop = true;
        cookingLoopSource.spatialBlend = cookingLoopSpatialBlend;
        cookingLoopSource.minDistance = cookingLoopMinDistance;
        cookingLoopSource.maxDistance = cookingLoopMaxDistance;
        cookingLoopSource.rolloffMode = AudioRolloffMode.Linear;
    }

    /// <summary>
    /// Called every frame while cooking; a recipe without a sound stops the loop.
    /// </summary>
    private void UpdateCookingLoop(StoveCookingRecipeData recipe)
    {
        if (recipe == null || recipe.cookingLoopSound == null)
        {
            StopCookingLoop();
            return;
        }

        EnsureCookingAudioSource();

        if (cookingLoopSource == null)
            return;

        // Volume is reapplied each frame so AudioManager SFX changes are heard while cooking.
        cookingLoopSource.volume = GetCurrentSfxVolume() * cookingLoopVolumeMultiplier;
        cookingLoopSource.spatialBlend = cookingLoopSpatialBlend;
        cookingLoopSource.minDistance = cookingLoopMinDistance;
        cookingLoopSource.maxDistance = cookingLoopMaxDistance;

        if (currentCookingLoopClip != recipe.cookingLoopSound)
        {
            currentCookingLoopClip = recipe.cookingLoopSound;
            cookingLoopSource.clip = currentCookingLoopClip;
            cookingLoopSource.Play();
            return;
        }

        // Restarts the same clip if it stopped.
        if (!cookingLoopSource.isPlaying)
            cookingLoopSource.Play();
    }

    private void StopCookingLoop()
    {
        currentCookingLoopClip = null;

        if (cookingLoopSource == null)
            return;

        cookingLoopSource.Stop();
        cookingLoopSource.clip = null;
    }

    /// <summary>
    /// Gives 1 when no AudioManager exists, leaving the multiplier alone to set volume.
    /// </summary>
    private float GetCurrentSfxVolume()
    {
        if (AudioManager.Instance == null)
            return 1f;

        return AudioManager.Instance.GetSfxVolume();
    }

    /// <summary>
    /// Null when the object or its KitchenItemInstance is missing, which Update treats as nothing
    /// to cook.
    /// </summary>
    private KitchenItemData GetKitchenItemData(GameObject obj)
    {
        if (obj == null)
            return null;

        KitchenItemInstance instance = obj.GetComponent<KitchenItemInstance>();
        return instance == null ? null : instance.ItemData;
    }

    /// <summary>
    /// Ensures the spawned result carries the recipe's result data even when its prefab lacks the
    /// component.
    /// </summary>
    private void ApplyKitchenItemDataToObject(GameObject obj, KitchenItemData itemData)
    {
        if (obj == null || itemData == null)
            return;

        KitchenItemInstance instance = obj.GetComponent<KitchenItemInstance>();
        if (instance == null)
            instance = obj.AddComponent<KitchenItemInstance>();

        instance.SetItemData(itemData);
    }

    /// <summary>
    /// Logs only when debugLogs is on and the message differs from the last one logged, so
    /// per-frame states appear once until the state changes.
    /// </summary>
    private void LogState(string message)
    {
        if (!debugLogs)
            return;

        if (lastDebugState == message)
            return;

        lastDebugState = message;
        Debug.Log("[StoveCookingStation:" + name + "] " + message, this);
    }
}
