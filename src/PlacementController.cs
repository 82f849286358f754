/*
 * Drives build-mode placement and pick-up of grid objects at the cell in front of the player. Each
 * frame, Update first runs the hold-to-pick-up logic. Then, while the inventory UI is open and an
 * item is selected, it resolves a target cell and asks the grid for the final rotation and whether
 * the item fits there. It then moves a ghost preview to that cell and tints it with the valid or
 * invalid material. Input events rotate the item in quarter turns, place it (consuming it from the
 * inventory) or start and cancel a pick-up hold. The preview is a copy of the item's prefab,
 * rebuilt whenever the selected item changes, with its physics removed and its scripts disabled.
 */
using UnityEngine;
using TMPro;

public class PlacementController : MonoBehaviour
{
    [Header("References")]
    public GridManager grid;
    public PlayerGridDetector playerGridDetector;
    public PlacementInventory inventory;
    public InventoryUIController inventoryUI;

    [SerializeField] private InputReader inputReader;

    [Header("Preview Materials")]
    public Material validMaterial;
    public Material invalidMaterial;

    [Header("Preview Arrow")]
    public GameObject defaultPreviewArrowPrefab;

    [Header("Large Object Placement")]
    [SerializeField] private int largeObjectMinSize = 3;
    [SerializeField] private int largeObjectExtraDistance = 1;

    [Header("Pick Up Prompt")]
    [SerializeField] private GameObject pickUpHoldPromptObject;
    [SerializeField] private HoldPromptUI pickUpHoldPromptUI;
    /// <summary>
    /// Seconds the interact input must be held. A value of 0 or less completes the pick-up on the
    /// first frame of the hold.
    /// </summary>
    [SerializeField] private float pickUpHoldDuration = 0.7f;

    private GameObject currentPreview;
    private GameObject currentPreviewArrow;
    private ShopItemData currentItem;
    private Renderer[] previewRenderers;
    /// <summary>
    /// Quarter turns from 0 to 3, multiplied by 90 to give the base Y rotation; it is reset to 0
    /// after each successful placement.
    /// </summary>
    private int rotationSteps;

    /// <summary>
    /// Hold state: activePickUpTarget is the object the hold started on, and the hold is cancelled
    /// if the object in front changes.
    /// </summary>
    private bool isHoldingPickUp;
    private float currentPickUpHoldTime;
    private PlaceableObject activePickUpTarget;

    [Header("Debug")]
    public bool enablePlacementDebug = true;

    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable keeps the handlers paired, so a disabled
        // controller ignores input.
        if (inputReader != null)
        {
            inputReader.RotateEvent += HandleRotateInput;
            inputReader.PlaceEvent += HandlePlaceInput;
            inputReader.InteractStartedEvent += HandlePickUpStarted;
            inputReader.InteractCanceledEvent += HandlePickUpCanceled;
        }
    }

    private void OnDisable()
    {
        if (inputReader != null)
        {
            inputReader.RotateEvent -= HandleRotateInput;
            inputReader.PlaceEvent -= HandlePlaceInput;
            inputReader.InteractStartedEvent -= HandlePickUpStarted;
            inputReader.InteractCanceledEvent -= HandlePickUpCanceled;
        }
    }

    private void Start()
    {
        // Forced, so the preview is built for whatever the inventory holds at startup; it then
        // stays hidden until the UI opens.
        UpdateCurrentItem(true);
        HidePreview();
        HidePickUpPrompt();
    }

    private void Update()
    {
        if (grid == null || playerGridDetector == null || inventory == null)
            return;

        // Runs before the UI check, so pick-up works even while the inventory UI is closed.
        UpdatePickUpPromptAndHold();

        if (inventoryUI == null || !inventoryUI.IsOpen)
        {
            HidePreview();
            return;
        }

        // Not forced: the preview is rebuilt only when the selected item actually changes.
        UpdateCurrentItem();

        if (currentItem == null)
        {
            HidePreview();
            return;
        }

        Vector2Int frontCell = playerGridDetector.currentFrontCell;
        Vector2Int targetCell = ResolveTargetCell(frontCell, currentItem);
        // The grid may adjust the base rotation per cell, so validity is checked against this
        // final rotation rather than the raw quarter turns.
        Quaternion finalRotation = GetFinalPlacementRotation(targetCell);

        bool isValid = grid.CanPlaceObject(currentItem, targetCell, finalRotation);

        if (enablePlacementDebug)
        {
            Debug.Log($"[Placement] Item={currentItem.itemName} | FrontCell={frontCell} | TargetCell={targetCell} | RotationY={finalRotation.eulerAngles.y} | Valid={isValid}");
        }

        UpdatePreview(targetCell, finalRotation, isValid);
    }

    private void HandleRotateInput()
    {
        if (inventoryUI == null || !inventoryUI.IsOpen)
            return;

        if (currentItem == null)
            return;

        // Wraps 3 back to 0, so four presses return to the starting orientation.
        rotationSteps = (rotationSteps + 1) % 4;
    }

    private void HandlePlaceInput()
    {
        if (grid == null || playerGridDetector == null || inventory == null || inventoryUI == null)
            return;

        if (!inventoryUI.IsOpen)
            return;

        UpdateCurrentItem();

        if (currentItem == null || currentItem.realPrefab == null)
            return;

        Vector2Int frontCell = playerGridDetector.currentFrontCell;
        Vector2Int targetCell = ResolveTargetCell(frontCell, currentItem);

        Quaternion baseRotation = Quaternion.Euler(0f, rotationSteps * 90f, 0f);
        Quaternion finalRotation = grid.GetPlacementRotation(currentItem, targetCell, baseRotation);

        if (!grid.CanPlaceObject(currentItem, targetCell, finalRotation))
            return;

        // Validity was checked with the grid-adjusted rotation, but PlaceObject receives the base
        // rotation.
        bool success = grid.PlaceObject(currentItem, targetCell, baseRotation);
        if (!success)
            return;

        // Consumed only after the grid reports success, so a failed placement costs nothing.
        inventory.ConsumeCurrentItem();

        // Forced, so the preview is rebuilt even when the same item stays selected after
        // consumption.
        UpdateCurrentItem(true);
        rotationSteps = 0;

        // Refreshes the preview right away instead of leaving it on the cell just filled until the
        // next Update.
        if (currentItem != null)
        {
            Vector2Int nextFrontCell = playerGridDetector.currentFrontCell;
            Vector2Int nextTargetCell = ResolveTargetCell(nextFrontCell, currentItem);
            Quaternion nextFinalRotation = GetFinalPlacementRotation(nextTargetCell);
            bool nextValid = grid.CanPlaceObject(currentItem, nextTargetCell, nextFinalRotation);

            UpdatePreview(nextTargetCell, nextFinalRotation, nextValid);
        }
        else
        {
            HidePreview();
        }
    }

    /// <summary>
    /// A press only arms the hold when a removable object is in front; progress then accumulates in
    /// UpdatePickUpPromptAndHold.
    /// </summary>
    private void HandlePickUpStarted()
    {
        if (!IsBuildModeActive())
            return;

        PlaceableObject target = GetFrontPickUpCandidate();
        if (target == null)
            return;

        if (!grid.CanPickUpPlacedObject(target))
            return;

        activePickUpTarget = target;
        isHoldingPickUp = true;
        currentPickUpHoldTime = 0f;

        ShowPickUpPrompt();

        if (pickUpHoldPromptUI != null)
            pickUpHoldPromptUI.SetProgress(0f);
    }

    private void HandlePickUpCanceled()
    {
        CancelPickUpHold();
    }

    /// <summary>
    /// Per frame, it shows the prompt only in build mode with a removable object in front, and
    /// advances the timer only while holding on that same object. For example, with a 0.7 s
    /// duration, 0.35 s of held frames gives progress 0.5.
    /// </summary>
    private void UpdatePickUpPromptAndHold()
    {
        if (!IsBuildModeActive())
        {
            CancelPickUpHold();
            HidePickUpPrompt();
            return;
        }

        PlaceableObject target = GetFrontPickUpCandidate();

        if (target == null || !grid.CanPickUpPlacedObject(target))
        {
            CancelPickUpHold();
            HidePickUpPrompt();
            return;
        }

        ShowPickUpPrompt();

        if (!isHoldingPickUp)
        {
            if (pickUpHoldPromptUI != null)
                pickUpHoldPromptUI.ResetProgress();

            return;
        }

        // If the player turns to another object mid-hold, the hold is dropped; the input must be
        // released and pressed again to restart it.
        if (activePickUpTarget != target)
        {
            CancelPickUpHold();
            return;
        }

        currentPickUpHoldTime += Time.deltaTime;

        // Guards against dividing by a zero or negative duration.
        float progress = pickUpHoldDuration <= 0f
            ? 1f
            : Mathf.Clamp01(currentPickUpHoldTime / pickUpHoldDuration);

        if (pickUpHoldPromptUI != null)
            pickUpHoldPromptUI.SetProgress(progress);

        if (progress >= 1f)
        {
            CompletePickUpHold();
        }
    }

    /// <summary>
    /// On success, the grid's recovered item goes back into the inventory as one unit, and the
    /// prompt, current item and preview are refreshed.
    /// </summary>
    private void CompletePickUpHold()
    {
        if (activePickUpTarget == null)
        {
            CancelPickUpHold();
            return;
        }

        ShopItemData recoveredItemData;
        bool success = grid.TryPickUpPlacedObject(activePickUpTarget, out recoveredItemData);

        if (!success)
        {
            CancelPickUpHold();
            return;
        }

        inventory.AddItem(recoveredItemData, 1);

        // Clears the hold so the next frame cannot complete the same pick-up again.
        CancelPickUpHold();
        HidePickUpPrompt();

        UpdateCurrentItem(true);

        if (inventoryUI != null && inventoryUI.IsOpen && currentItem != null)
        {
            Vector2Int frontCell = playerGridDetector.currentFrontCell;
            Vector2Int targetCell = ResolveTargetCell(frontCell, currentItem);
            Quaternion finalRotation = GetFinalPlacementRotation(targetCell);
            bool isValid = grid.CanPlaceObject(currentItem, targetCell, finalRotation);

            UpdatePreview(targetCell, finalRotation, isValid);
        }
        else
        {
            HidePreview();
        }
    }

    private void CancelPickUpHold()
    {
        isHoldingPickUp = false;
        currentPickUpHoldTime = 0f;
        activePickUpTarget = null;

        if (pickUpHoldPromptUI != null)
            pickUpHoldPromptUI.ResetProgress();
    }

    private void ShowPickUpPrompt()
    {
        if (pickUpHoldPromptObject != null)
            pickUpHoldPromptObject.SetActive(true);
    }

    private void HidePickUpPrompt()
    {
        if (pickUpHoldPromptObject != null)
            pickUpHoldPromptObject.SetActive(false);

        if (pickUpHoldPromptUI != null)
            pickUpHoldPromptUI.ResetProgress();
    }

    /// <summary>
    /// The counter-top layer is checked first, so an object standing on a counter wins over the
    /// floor object in the same cell.
    /// </summary>
    private PlaceableObject GetFrontPickUpCandidate()
    {
        if (grid == null || playerGridDetector == null)
            return null;

        Vector2Int frontCell = playerGridDetector.currentFrontCell;

        PlaceableObject onFrontCounter;
        if (grid.TryGetPlacedObjectAtCell(frontCell, PlacementSurfaceType.CounterTop, out onFrontCounter))
        {
            if (onFrontCounter != null)
                return onFrontCounter;
        }

        PlaceableObject onFloor;
        if (grid.TryGetPlacedObjectAtCell(frontCell, PlacementSurfaceType.Floor, out onFloor))
        {
            if (onFloor != null)
                return onFloor;
        }

        return null;
    }

    private bool IsBuildModeActive()
    {
        if (GameModeManager.Instance != null)
        {
            return !GameModeManager.Instance.IsServiceMode;
        }

        // Without a GameModeManager, build mode follows the grid's preparationMode flag; with no
        // grid at all it counts as active.
        return grid == null || grid.preparationMode;
    }

    private void UpdateCurrentItem(bool forceRefresh = false)
    {
        ShopItemData newItem = inventory.GetCurrentItem();

        // Reference comparison: the preview is left alone while the inventory returns the same
        // ShopItemData instance.
        if (!forceRefresh && newItem == currentItem)
            return;

        currentItem = newItem;
        RebuildPreview();
    }

    /// <summary>
    /// Floor items target the front cell, or a cell further ahead when large. Counter-top items
    /// take the first of six nearby cells where the grid accepts them, and fall back to the front
    /// cell if none fits. Any other surface uses the front cell.
    /// </summary>
    private Vector2Int ResolveTargetCell(Vector2Int frontCell, ShopItemData item)
    {
        if (item == null)
            return frontCell;

        Vector2Int forward = GetGridDirectionFromForward(playerGridDetector.transform.forward);

        if (item.allowedSurface == PlacementSurfaceType.Floor)
        {
            bool isLarge = Mathf.Max(item.gridSize.x, item.gridSize.y) >= largeObjectMinSize;
            int extraDistance = isLarge ? largeObjectExtraDistance : 0;
            // For example, front cell (2, 5) and forward (0, 1) for a large item give (2, 6).
            return frontCell + forward * extraDistance;
        }

        if (item.allowedSurface != PlacementSurfaceType.CounterTop)
            return frontCell;

        // Rotating forward (x, y) to (-y, x): for forward (0, 1), left is (-1, 0) and right is (1,
        // 0).
        Vector2Int left = new Vector2Int(-forward.y, forward.x);
        Vector2Int right = -left;

        // The order sets priority: the front cell, then one ahead, then the right and left sides,
        // then the forward diagonals.
        Vector2Int[] candidates = new Vector2Int[]
        {
            frontCell,
            frontCell + forward,
            frontCell + right,
            frontCell + left,
            frontCell + forward + right,
            frontCell + forward + left
        };

        for (int i = 0; i < candidates.Length; i++)
        {
            // Each candidate gets its own rotation, because the grid may adjust rotation per cell.
            Quaternion rot = GetFinalPlacementRotation(candidates[i]);
            bool isValid = grid.CanPlaceObject(item, candidates[i], rot);

            if (enablePlacementDebug)
            {
                Debug.Log($"[Placement Candidate] Item={item.itemName} | Candidate={candidates[i]} | RotationY={rot.eulerAngles.y} | Valid={isValid}");
            }

            if (isValid)
                return candidates[i];
        }

        return frontCell;
    }

    /// <summary>
    /// Snaps the flat forward vector to the nearest grid axis, mapping world x to grid x and world
    /// z to grid y. For example, (0.6, 0, 0.8) gives (0, 1). Ties go to the z axis, and a
    /// near-vertical forward defaults to up.
    /// </summary>
    private Vector2Int GetGridDirectionFromForward(Vector3 forward)
    {
        forward.y = 0f;

        if (forward.sqrMagnitude < 0.001f)
            return Vector2Int.up;

        forward.Normalize();

        if (Mathf.Abs(forward.x) > Mathf.Abs(forward.z))
            return forward.x > 0f ? Vector2Int.right : Vector2Int.left;

        return forward.z > 0f ? Vector2Int.up : Vector2Int.down;
    }

    private void RebuildPreview()
    {
        // The arrow is a child of the old preview, so it is destroyed with it and only its
        // reference needs clearing.
        if (currentPreview != null)
        {
            Destroy(currentPreview);
            currentPreview = null;
        }

        currentPreviewArrow = null;
        previewRenderers = null;

        if (currentItem == null || currentItem.realPrefab == null)
            return;

        currentPreview = Instantiate(currentItem.realPrefab);
        currentPreview.name = currentItem.realPrefab.name + "_RuntimePreview";

        // The preview copy must not collide or run gameplay, so its physics is stripped before the
        // arrow is added.
        RemovePreviewPhysicsAndGameplay(currentPreview);
        BuildPreviewArrow();

        // Collected after the arrow is added and including inactive children, which is why
        // ApplyPreviewMaterials must skip the arrow's renderers.
        previewRenderers = currentPreview.GetComponentsInChildren<Renderer>(true);
    }

    private void BuildPreviewArrow()
    {
        if (currentPreview == null || currentItem == null)
            return;

        if (!currentItem.usePreviewArrow || defaultPreviewArrowPrefab == null)
            return;

        // Parented to the preview, so it follows the preview's position and rotation and is
        // destroyed with it.
        currentPreviewArrow = Instantiate(defaultPreviewArrowPrefab, currentPreview.transform);
        currentPreviewArrow.name = defaultPreviewArrowPrefab.name + "_RuntimePreviewArrow";

        currentPreviewArrow.transform.localPosition = currentItem.previewArrowLocalPosition;
        currentPreviewArrow.transform.localRotation = Quaternion.Euler(currentItem.previewArrowLocalRotation);
        currentPreviewArrow.transform.localScale = currentItem.previewArrowLocalScale;
    }

    private void RemovePreviewPhysicsAndGameplay(GameObject preview)
    {
        Collider[] colliders = preview.GetComponentsInChildren<Collider>(true);
        for (int i = 0; i < colliders.Length; i++)
        {
            Destroy(colliders[i]);
        }

        Rigidbody[] rigidbodies = preview.GetComponentsInChildren<Rigidbody>(true);
        for (int i = 0; i < rigidbodies.Length; i++)
        {
            Destroy(rigidbodies[i]);
        }

        // Disabled rather than destroyed, so the copy keeps its components but their per-frame
        // callbacks do not run.
        MonoBehaviour[] behaviours = preview.GetComponentsInChildren<MonoBehaviour>(true);
        for (int i = 0; i < behaviours.Length; i++)
        {
            if (behaviours[i] == this)
                continue;

            behaviours[i].enabled = false;
        }
    }

    private void UpdatePreview(Vector2Int cell, Quaternion rotation, bool isValid)
    {
        if (currentPreview == null)
            return;

        currentPreview.SetActive(true);
        // The grid supplies the world position for this item and cell, which may differ from the
        // cell's own position.
        currentPreview.transform.position = grid.GetPlacementWorldPosition(currentItem, cell);
        currentPreview.transform.rotation = rotation;

        ApplyPreviewMaterials(isValid);
    }

    private void ApplyPreviewMaterials(bool isValid)
    {
        if (previewRenderers == null)
            return;

        Material targetMat = isValid ? validMaterial : invalidMaterial;

        if (targetMat == null)
            return;

        for (int i = 0; i < previewRenderers.Length; i++)
        {
            if (previewRenderers[i] == null)
                continue;

            // Arrow renderers keep their own materials so the arrow stays distinguishable from the
            // tint.
            if (IsArrowRenderer(previewRenderers[i]))
                continue;

            // Sized from sharedMaterials, so every material slot is replaced with the same tint
            // and the slot count stays unchanged.
            Material[] mats = new Material[previewRenderers[i].sharedMaterials.Length];

            for (int j = 0; j < mats.Length; j++)
            {
                mats[j] = targetMat;
            }

            previewRenderers[i].materials = mats;
        }
    }

    private bool IsArrowRenderer(Renderer renderer)
    {
        if (renderer == null || currentPreviewArrow == null)
            return false;

        return renderer.transform.IsChildOf(currentPreviewArrow.transform);
    }

    /// <summary>
    /// Hidden rather than destroyed, so the same preview is reused when the UI reopens.
    /// </summary>
    private void HidePreview()
    {
        if (currentPreview != null)
        {
            currentPreview.SetActive(false);
        }
    }

    private Quaternion GetFinalPlacementRotation(Vector2Int cell)
    {
        // Uses the same base-rotation rule as HandlePlaceInput, so the preview matches what
        // placement checks.
        Quaternion baseRotation = Quaternion.Euler(0f, rotationSteps * 90f, 0f);
        return grid.GetPlacementRotation(currentItem, cell, baseRotation);
    }
}
