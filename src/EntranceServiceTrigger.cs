/*
 * Starts the service phase when the player stands in this trigger and holds interact for
 * holdDuration seconds during preparation. Interact-start and interact-cancel events from the
 * input reader set and clear isHolding, while Update adds to holdTimer and drives the prompt.
 * Reaching the duration runs a coroutine that slides both doors open, hides the listed renderers
 * and then switches GameModeManager to service. serviceStarted blocks any repeat until
 * ResetForPreparationDay stops the coroutines, closes the doors and shows the renderers again.
 * When no GameModeManager exists, the preparation checks are skipped and service can still start.
 */
using System.Collections;
using UnityEngine;

public class EntranceServiceTrigger : MonoBehaviour
{
    [SerializeField] private InputReader inputReader;
    [Header("Detection")]
    [SerializeField] private string playerTag = "Player";

    [Header("Hold")]
    [SerializeField] private float holdDuration = 1.5f;

    [Header("Prompt")]
    [SerializeField] private HoldPromptUI holdPromptUI;
    [SerializeField] private Sprite promptIcon;

    [Header("Sliding Doors")]
    [SerializeField] private Transform leftDoor;
    [SerializeField] private Transform rightDoor;
    [SerializeField] private float slideDistance = 1.2f;
    [SerializeField] private float openDuration = 0.4f;

    [Header("Audio")]
    [SerializeField] private AudioSource doorSfxSource;
    [SerializeField] private AudioClip doorOpenSound;
    [SerializeField] private bool createDoorAudioSourceIfMissing = true;

    [Range(0f, 3f)]
    [SerializeField] private float doorOpenVolumeMultiplier = 1f;

    [Range(0f, 1f)]
    [SerializeField] private float doorOpenSpatialBlend = 0.9f;

    [SerializeField] private float doorOpenMinDistance = 1.5f;
    [SerializeField] private float doorOpenMaxDistance = 20f;

    [Header("Hide Mesh On Service")]
    [SerializeField] private GameObject[] objectsToHideOnService;

    [Header("Debug")]
    [SerializeField] private bool debugLogs = false;

    /// <summary>
    /// playerInside is set by the trigger and isHolding by input events, and holdTimer only
    /// advances while both are true.
    /// </summary>
    private bool playerInside = false;
    private bool isHolding = false;
    /// <summary>
    /// Stays true from the start of the service sequence until ResetForPreparationDay.
    /// </summary>
    private bool serviceStarted = false;

    private float holdTimer = 0f;

    private Vector3 leftClosedPosition;
    private Vector3 rightClosedPosition;
    private Vector3 leftOpenPosition;
    private Vector3 rightOpenPosition;

    private void Awake()
    {
        if (leftDoor != null)
        {
            // Closed positions are captured from the local positions at Awake, so the doors must
            // be placed closed in the scene.
            leftClosedPosition = leftDoor.localPosition;
        }
        else
        {
            LogWarning("leftDoor no asignada");
        }

        if (rightDoor != null)
        {
            rightClosedPosition = rightDoor.localPosition;
        }
        else
        {
            LogWarning("rightDoor no asignada");
        }

        if (leftDoor != null)
        {
            // Open positions are offsets in the parent's local space. With slideDistance 1.2 the
            // left door ends 1.2 units along -X and the right door 1.2 units along +X from where
            // each started.
            leftOpenPosition = leftClosedPosition + Vector3.left * slideDistance;
        }

        if (rightDoor != null)
        {
            rightOpenPosition = rightClosedPosition + Vector3.right * slideDistance;
        }

        EnsureDoorSfxSource();

        // The prompt starts hidden with empty progress and is shown only when the player enters
        // the trigger.
        if (holdPromptUI != null)
        {
            holdPromptUI.gameObject.SetActive(false);
            holdPromptUI.SetProgress(0f);
            holdPromptUI.SetIcon(promptIcon);
        }
        else
        {
            LogWarning("holdPromptUI no asignado");
        }

        // Without an input reader no events are subscribed, so a hold can never begin.
        if (inputReader == null)
        {
            LogWarning("inputReader no asignado");
        }
    }

    private void OnEnable()
    {
        if (inputReader == null)
        {
            return;
        }

        inputReader.InteractStartedEvent += HandleInteractStarted;
        inputReader.InteractCanceledEvent += HandleInteractCanceled;
    }

    private void OnDisable()
    {
        if (inputReader == null)
        {
            return;
        }

        inputReader.InteractStartedEvent -= HandleInteractStarted;
        inputReader.InteractCanceledEvent -= HandleInteractCanceled;
    }

    private void Update()
    {
        if (serviceStarted)
        {
            return;
        }

        // Progress freezes if the game leaves preparation mode during a hold, although isHolding
        // and holdTimer keep their values.
        if (GameModeManager.Instance != null &&
            !GameModeManager.Instance.IsPreparationMode)
        {
            return;
        }

        if (!playerInside || !isHolding)
        {
            return;
        }

        holdTimer += Time.deltaTime;

        if (holdPromptUI != null)
        {
            // Progress is the fraction held so far, so 0.75 seconds into a 1.5-second hold gives
            // 0.5.
            holdPromptUI.SetProgress(holdTimer / holdDuration);
        }

        // Crossing the duration starts service once. StartService resets the timer and sets
        // serviceStarted, so later frames return early above.
        if (holdTimer >= holdDuration)
        {
            StartService();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Entries are ignored after service starts or outside preparation, so the prompt only
        // appears when a hold could succeed.
        if (!other.CompareTag(playerTag) ||
            serviceStarted)
        {
            return;
        }

        if (GameModeManager.Instance != null &&
            !GameModeManager.Instance.IsPreparationMode)
        {
            return;
        }

        playerInside = true;

        if (holdPromptUI != null)
        {
            holdPromptUI.gameObject.SetActive(true);
            holdPromptUI.SetProgress(0f);
            holdPromptUI.SetIcon(promptIcon);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag(playerTag))
        {
            return;
        }

        // Leaving the trigger cancels any hold in progress, even during service.
        playerInside = false;

        ResetHold();

        if (holdPromptUI != null)
        {
            holdPromptUI.gameObject.SetActive(false);
        }
    }

    private void HandleInteractStarted()
    {
        if (!playerInside || serviceStarted)
        {
            return;
        }

        // Repeated start events while already holding are ignored so the door sound doesn't
        // replay.
        if (isHolding)
        {
            return;
        }

        if (GameModeManager.Instance != null &&
            !GameModeManager.Instance.IsPreparationMode)
        {
            return;
        }

        isHolding = true;

        // The door sound plays when the hold begins, not when the doors actually open, and it
        // plays again on each new attempt.
        PlayDoorOpenSound();
    }

    private void HandleInteractCanceled()
    {
        ResetHold();
    }

    private void ResetHold()
    {
        isHolding = false;
        holdTimer = 0f;

        if (holdPromptUI != null)
        {
            holdPromptUI.SetProgress(0f);
        }
    }

    private void StartService()
    {
        if (serviceStarted)
        {
            return;
        }

        // Set first so that Update, trigger entries and input events all stop reacting during the
        // sequence.
        serviceStarted = true;
        ResetHold();

        if (holdPromptUI != null)
        {
            holdPromptUI.gameObject.SetActive(false);
        }

        StartCoroutine(ServiceRoutine());
    }

    private IEnumerator ServiceRoutine()
    {
        // Waits for the doors to finish opening before hiding objects and changing mode.
        yield return StartCoroutine(OpenDoorsRoutine());

        HideServiceVisualObjects();

        if (GameModeManager.Instance != null)
        {
            GameModeManager.Instance.SetServiceMode();
        }
        else
        {
            LogWarning("GameModeManager.Instance es null");
        }
    }

    private IEnumerator OpenDoorsRoutine()
    {
        float elapsed = 0f;

        while (elapsed < openDuration)
        {
            elapsed += Time.deltaTime;
            // With openDuration 0.4, a frame at elapsed 0.1 gives t = 0.25 and places each door a
            // quarter of the way open. The clamp keeps the final frame from overshooting.
            float t = Mathf.Clamp01(elapsed / openDuration);

            if (leftDoor != null)
            {
                leftDoor.localPosition = Vector3.Lerp(
                    leftClosedPosition,
                    leftOpenPosition,
                    t
                );
            }

            if (rightDoor != null)
            {
                rightDoor.localPosition = Vector3.Lerp(
                    rightClosedPosition,
                    rightOpenPosition,
                    t
                );
            }

            yield return null;
        }

        // Snaps to the exact open positions after the loop. This also covers an openDuration of
        // zero or less, where the loop never runs.
        if (leftDoor != null)
        {
            leftDoor.localPosition = leftOpenPosition;
        }

        if (rightDoor != null)
        {
            rightDoor.localPosition = rightOpenPosition;
        }
    }

    private void HideServiceVisualObjects()
    {
        if (objectsToHideOnService == null)
        {
            return;
        }

        for (int i = 0; i < objectsToHideOnService.Length; i++)
        {
            GameObject targetObject = objectsToHideOnService[i];

            if (targetObject == null)
            {
                continue;
            }

            // Includes inactive children. Only renderers are disabled, so the objects' colliders
            // and scripts stay active.
            Renderer[] renderers =
                targetObject.GetComponentsInChildren<Renderer>(true);

            for (int j = 0; j < renderers.Length; j++)
            {
                if (renderers[j] != null)
                {
                    renderers[j].enabled = false;
                }
            }

            Log("Renderers ocultos en: " + targetObject.name);
        }
    }


    private void EnsureDoorSfxSource()
    {
        // A created source is added to this object. Linear rolloff makes the sound fade between
        // doorOpenMinDistance and doorOpenMaxDistance.
        if (doorSfxSource == null && createDoorAudioSourceIfMissing)
        {
            doorSfxSource = gameObject.AddComponent<AudioSource>();
        }

        if (doorSfxSource == null)
        {
            return;
        }

        doorSfxSource.playOnAwake = false;
        doorSfxSource.loop = false;
        doorSfxSource.spatialBlend = doorOpenSpatialBlend;
        doorSfxSource.minDistance = doorOpenMinDistance;
        doorSfxSource.maxDistance = doorOpenMaxDistance;
        doorSfxSource.rolloffMode = AudioRolloffMode.Linear;
    }

    private void PlayDoorOpenSound()
    {
        if (doorOpenSound == null)
        {
            return;
        }

        EnsureDoorSfxSource();

        if (doorSfxSource == null)
        {
            return;
        }

        // Scales the shared effect volume, so 0.8 × 1 gives 0.8. With no AudioManager the base is
        // 1.
        doorSfxSource.volume = GetCurrentSfxVolume() * doorOpenVolumeMultiplier;
        // Spatial settings are reapplied before each play so they follow any change to the fields.
        doorSfxSource.spatialBlend = doorOpenSpatialBlend;
        doorSfxSource.minDistance = doorOpenMinDistance;
        doorSfxSource.maxDistance = doorOpenMaxDistance;

        doorSfxSource.PlayOneShot(doorOpenSound);
    }

    private float GetCurrentSfxVolume()
    {
        if (AudioManager.Instance == null)
        {
            return 1f;
        }

        return AudioManager.Instance.GetSfxVolume();
    }
    
    public void ResetForPreparationDay()
    {
        // Stops any door-opening or service sequence still running, so it cannot switch to service
        // mode after the reset.
        StopAllCoroutines();

        serviceStarted = false;
        // The player counts as outside until the next trigger entry, so the prompt reappears only
        // after re-entering.
        playerInside = false;
        isHolding = false;
        holdTimer = 0f;

        CloseDoorsInstantly();
        ShowServiceVisualObjects();

        if (holdPromptUI != null)
        {
            holdPromptUI.SetProgress(0f);
            holdPromptUI.gameObject.SetActive(false);
        }

        Log("Entrada reseteada para nuevo día.");
    }

    private void CloseDoorsInstantly()
    {
        if (leftDoor != null)
        {
            leftDoor.localPosition = leftClosedPosition;
        }

        if (rightDoor != null)
        {
            rightDoor.localPosition = rightClosedPosition;
        }
    }

    private void ShowServiceVisualObjects()
    {
        if (objectsToHideOnService == null)
        {
            return;
        }

        for (int i = 0; i < objectsToHideOnService.Length; i++)
        {
            GameObject targetObject = objectsToHideOnService[i];

            if (targetObject == null)
            {
                continue;
            }

            Renderer[] renderers =
                targetObject.GetComponentsInChildren<Renderer>(true);

            for (int j = 0; j < renderers.Length; j++)
            {
                if (renderers[j] != null)
                {
                    renderers[j].enabled = true;
                }
            }

            Log("Renderers restaurados en: " + targetObject.name);
        }
    }

    /// <summary>
    /// Info messages print only with debugLogs on, while LogWarning always prints.
    /// </summary>
    private void Log(string message)
    {
        if (!debugLogs)
        {
            return;
        }

        Debug.Log("[EntranceServiceTrigger] " + message, this);
    }

    private void LogWarning(string message)
    {
        Debug.LogWarning("[EntranceServiceTrigger] " + message, this);
    }
}
