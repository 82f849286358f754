/*
 * Keeps up to three dirty dishes handed in by a player and, through a timed wash, turns them one
 * at a time into a clean dish placed in that player's empty hands. Storing goes through
 * CanStoreDirtyDish and TryStoreDirtyDish, which destroy the carried dish and raise the count.
 * Washing needs BeginWash and then TickWash every frame with the same carry controller; each tick
 * re-runs CanWash and cancels if it fails. After every count change ClampStorage runs before
 * RefreshVisuals, and two AudioSources play the store one-shot and the washing loop.
 */
using System;
using UnityEngine;

public class SinkStation : MonoBehaviour
{
    [Header("Items")]
    [SerializeField] private KitchenItemData dirtyDishItemData;
    [SerializeField] private KitchenItemData cleanDishItemData;
    /// <summary>
    /// Kept in 0..maxDirtyDishCount by ClampStorage, including values typed into the inspector.
    /// </summary>
    [SerializeField] private int currentDirtyDishCount = 0;

    [Header("Storage")]
    [SerializeField] private int maxDirtyDishCount = 3;

    [Header("Washing")]
    [SerializeField] private float washDuration = 1.5f;

    [Header("Visuals")]
    [SerializeField] private GameObject waterVisual;
    /// <summary>
    /// Entry i is shown only while i &lt; currentDirtyDishCount, so entries past index 2 never show
    /// once storage is clamped to 3.
    /// </summary>
    [SerializeField] private GameObject[] dirtyDishVisuals;

    [Header("Audio - Store Dirty Dish")]
    [SerializeField] private AudioSource sinkSfxSource;
    [SerializeField] private AudioClip storeDirtyDishSound;
    [Range(0f, 1f)]
    [SerializeField] private float storeDirtyDishVolumeMultiplier = 1f;

    [Header("Audio - Washing Loop")]
    [SerializeField] private AudioSource washingLoopSource;
    [SerializeField] private AudioClip washingLoopSound;
    [Range(0f, 1f)]
    [SerializeField] private float washingLoopVolumeMultiplier = 1f;
    [Range(0f, 1f)]
    [SerializeField] private float washingLoopSpatialBlend = 0.9f;
    [SerializeField] private float washingLoopMinDistance = 1.5f;
    [SerializeField] private float washingLoopMaxDistance = 20f;
    /// <summary>
    /// When both source references are empty, two separate AudioSources are added to this
    /// GameObject, one looping and one not.
    /// </summary>
    [SerializeField] private bool createAudioSourceIfMissing = true;

    [Header("Debug")]
    [SerializeField] private bool debugLogs = false;

    /// <summary>
    /// Grows by deltaTime only inside TickWash, and is set back to 0 on begin, cancel, completion
    /// and new day.
    /// </summary>
    private float currentWashTime = 0f;
    private bool isWashing = false;

    public int CurrentDirtyDishCount => currentDirtyDishCount;
    public int MaxDirtyDishCount => maxDirtyDishCount;
    public bool HasDirtyDishes => currentDirtyDishCount > 0;
    public bool IsFull => currentDirtyDishCount >= maxDirtyDishCount;
    public bool IsWashing => isWashing;
    /// <summary>
    /// For example, washDuration 1.5 and currentWashTime 0.75 give 0.5.
    /// </summary>
    public float Progress01 => washDuration <= 0f ? 0f : Mathf.Clamp01(currentWashTime / washDuration);

    private void Awake()
    {
        // Sources are configured before anything can play, and the count is clamped before visuals
        // are drawn from it.
        EnsureAudioSources();
        ClampStorage();
        RefreshVisuals();
    }

    /// <summary>
    /// Runs in the editor when inspector values change, so clamping and dish visuals update at
    /// once; audio setup is left to Awake.
    /// </summary>
    private void OnValidate()
    {
        ClampStorage();
        RefreshVisuals();
    }

    private void OnDisable()
    {
        // Only the sound stops here; isWashing and currentWashTime keep their values.
        StopWashingLoop();
    }

    /// <summary>
    /// The mode check is skipped when no GameModeManager exists, so storing is allowed outside
    /// service mode only in that case.
    /// </summary>
    public bool CanStoreDirtyDish(PlayerCarryController carryController)
    {
        if (GameModeManager.Instance != null && !GameModeManager.Instance.IsServiceMode)
            return false;

        if (carryController == null || !carryController.IsCarrying)
            return false;

        if (IsFull)
            return false;

        return IsDirtyDish(carryController.CarriedObject);
    }

    public bool TryStoreDirtyDish(PlayerCarryController carryController)
    {
        if (!CanStoreDirtyDish(carryController))
            return false;

        // The carried dish is destroyed before the count rises; CanStoreDirtyDish has already
        // ruled out a full sink.
        carryController.DestroyCarriedObject(true);
        currentDirtyDishCount++;
        ClampStorage();
        RefreshVisuals();
        PlayStoreDirtyDishSound();
        Log($"DirtyDish añadido al fregadero: {currentDirtyDishCount}/{maxDirtyDishCount}");
        return true;
    }

    /// <summary>
    /// Hands must be empty because CompleteWash puts the clean dish into them, and a missing clean
    /// prefab blocks washing before it starts.
    /// </summary>
    public bool CanWash(PlayerCarryController carryController)
    {
        if (GameModeManager.Instance != null && !GameModeManager.Instance.IsServiceMode)
            return false;

        if (carryController == null)
            return false;

        if (carryController.IsCarrying)
            return false;

        if (!HasDirtyDishes)
            return false;

        if (cleanDishItemData == null || cleanDishItemData.prefab == null)
            return false;

        return true;
    }

    public void BeginWash(PlayerCarryController carryController)
    {
        if (!CanWash(carryController))
            return;

        // Calling BeginWash while already washing restarts the timer from 0.
        isWashing = true;
        currentWashTime = 0f;
        StartWashingLoop();
    }

    /// <summary>
    /// Also ends a successful wash, so every finish and every abort leave the same state.
    /// </summary>
    public void CancelWash()
    {
        isWashing = false;
        currentWashTime = 0f;
        StopWashingLoop();
    }

    /// <summary>
    /// Example with washDuration 1.5 and deltaTime 0.5: ticks reach 0.5 and 1.0 and return, and the
    /// third reaches 1.5 and completes; time past the duration is not carried over.
    /// </summary>
    public void TickWash(PlayerCarryController carryController, float deltaTime)
    {
        if (!isWashing)
            return;

        // Re-checked every tick, so picking something up, emptying the sink or leaving service
        // mode mid-wash cancels it.
        if (!CanWash(carryController))
        {
            CancelWash();
            return;
        }

        // Volume and spatial settings are reapplied each tick, so a change of the AudioManager SFX
        // volume is heard during the wash.
        UpdateWashingLoop();

        currentWashTime += deltaTime;

        if (currentWashTime < washDuration)
            return;

        CompleteWash(carryController);
    }

    public void ResetForNewDay()
    {
        isWashing = false;
        currentWashTime = 0f;
        // Empties the sink without producing clean dishes, even if a wash was in progress.
        currentDirtyDishCount = 0;
        StopWashingLoop();
        ClampStorage();
        RefreshVisuals();
        Log("Fregadero reseteado para nuevo día.");
    }

    /// <summary>
    /// The dirty count drops only after TryCarry succeeds, so any failed step keeps the dish in the
    /// sink; every path ends in CancelWash.
    /// </summary>
    private void CompleteWash(PlayerCarryController carryController)
    {
        StopWashingLoop();

        if (carryController == null)
        {
            CancelWash();
            return;
        }

        if (cleanDishItemData == null || cleanDishItemData.prefab == null)
        {
            CancelWash();
            return;
        }

        if (!carryController.TryCarry(cleanDishItemData.prefab))
        {
            CancelWash();
            return;
        }

        // Gives the spawned dish cleanDishItemData even when the prefab has no
        // KitchenItemInstance.
        ApplyKitchenItemDataToCarriedObject(carryController.CarriedObject, cleanDishItemData);

        currentDirtyDishCount--;
        ClampStorage();
        RefreshVisuals();

        Log($"Plato lavado. Restantes: {currentDirtyDishCount}/{maxDirtyDishCount}");
        CancelWash();
    }

    private void ApplyKitchenItemDataToCarriedObject(GameObject obj, KitchenItemData itemData)
    {
        if (obj == null || itemData == null)
            return;

        KitchenItemInstance instance = obj.GetComponent<KitchenItemInstance>();
        if (instance == null)
            instance = obj.AddComponent<KitchenItemInstance>();

        instance.SetItemData(itemData);
    }

    private void EnsureAudioSources()
    {
        EnsureSinkSfxSource();
        EnsureWashingAudioSource();
    }

    private void EnsureSinkSfxSource()
    {
        if (sinkSfxSource == null && createAudioSourceIfMissing)
            sinkSfxSource = gameObject.AddComponent<AudioSource>();

        if (sinkSfxSource == null)
            return;

        sinkSfxSource.playOnAwake = false;
        sinkSfxSource.loop = false;
        // Uses the washing-loop spatial values, but with looping off for one-shots.
        sinkSfxSource.spatialBlend = washingLoopSpatialBlend;
        sinkSfxSource.minDistance = washingLoopMinDistance;
        sinkSfxSource.maxDistance = washingLoopMaxDistance;
        sinkSfxSource.rolloffMode = AudioRolloffMode.Linear;
    }

    private void EnsureWashingAudioSource()
    {
        if (washingLoopSource == null && createAudioSourceIfMissing)
            washingLoopSource = gameObject.AddComponent<AudioSource>();

        if (washingLoopSource == null)
            return;

        washingLoopSource.playOnAwake = false;
        washingLoopSource.loop = true;
        washingLoopSource.spatialBlend = washingLoopSpatialBlend;
        washingLoopSource.minDistance = washingLoopMinDistance;
        washingLoopSource.maxDistance = washingLoopMaxDistance;
        washingLoopSource.rolloffMode = AudioRolloffMode.Linear;
    }

    private void PlayStoreDirtyDishSound()
    {
        if (storeDirtyDishSound == null)
            return;

        EnsureSinkSfxSource();

        if (sinkSfxSource == null)
            return;

        // PlayOneShot is scaled by the source volume, so an SFX volume of 0.8 and a multiplier of
        // 0.5 play at 0.4.
        sinkSfxSource.volume = GetCurrentSfxVolume() * storeDirtyDishVolumeMultiplier;
        sinkSfxSource.PlayOneShot(storeDirtyDishSound);
    }

    private void StartWashingLoop()
    {
        if (washingLoopSound == null)
            return;

        EnsureWashingAudioSource();

        if (washingLoopSource == null)
            return;

        washingLoopSource.clip = washingLoopSound;
        UpdateWashingLoop();

        // Play is skipped if the source is already playing, so calling this twice does not restart
        // the loop.
        if (!washingLoopSource.isPlaying)
            washingLoopSource.Play();
    }

    private void UpdateWashingLoop()
    {
        if (washingLoopSource == null)
            return;

        washingLoopSource.volume = GetCurrentSfxVolume() * washingLoopVolumeMultiplier;
        washingLoopSource.spatialBlend = washingLoopSpatialBlend;
        washingLoopSource.minDistance = washingLoopMinDistance;
        washingLoopSource.maxDistance = washingLoopMaxDistance;
    }

    private void StopWashingLoop()
    {
        if (washingLoopSource == null)
            return;

        washingLoopSource.Stop();
        // Clearing the clip makes StartWashingLoop assign it again before the next play.
        washingLoopSource.clip = null;
    }

    /// <summary>
    /// With no AudioManager the volume is 1, so the multipliers alone set the loudness.
    /// </summary>
    private float GetCurrentSfxVolume()
    {
        if (AudioManager.Instance == null)
            return 1f;

        return AudioManager.Instance.GetSfxVolume();
    }

    /// <summary>
    /// Matches by asset reference when dirtyDishItemData is assigned; only when it is empty does
    /// the id string "dirtyDish" decide.
    /// </summary>
    private bool IsDirtyDish(GameObject obj)
    {
        if (obj == null)
            return false;

        KitchenItemInstance instance = obj.GetComponent<KitchenItemInstance>();
        if (instance == null || instance.ItemData == null)
            return false;

        if (dirtyDishItemData != null)
            return instance.ItemData == dirtyDishItemData;

        return instance.ItemData.id == "dirtyDish";
    }

    /// <summary>
    /// Example with 2 dishes and 3 visuals: entries 0 and 1 show, entry 2 hides, and the water
    /// shows while any dish is stored.
    /// </summary>
    private void RefreshVisuals()
    {
        if (waterVisual != null)
            waterVisual.SetActive(currentDirtyDishCount > 0);

        if (dirtyDishVisuals == null)
            return;

        for (int i = 0; i < dirtyDishVisuals.Length; i++)
        {
            if (dirtyDishVisuals[i] == null)
                continue;

            dirtyDishVisuals[i].SetActive(i < currentDirtyDishCount);
        }
    }

    private void ClampStorage()
    {
        // The maximum is clamped first so the count is checked against the corrected maximum.
        maxDirtyDishCount = Mathf.Clamp(maxDirtyDishCount, 1, 3);
        currentDirtyDishCount = Mathf.Clamp(currentDirtyDishCount, 0, maxDirtyDishCount);
    }

    /// <summary>
    /// Only logs when debugLogs is on, with this station as context.
    /// </summary>
    private void Log(string message)
    {
        if (!debugLogs)
            return;

        Debug.Log($"[SinkStation] {message}", this);
    }
}
