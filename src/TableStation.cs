/*
 * Runs one table: it seats a customer group, passes order taking and serving to that group, and
 * shows an order or food-waiting status with a patience bar and a blinking icon. Served-dish and
 * dirty-dish visuals live in two arrays of equal length, indexed by the order slot the group
 * reports. ConvertServedDishesToDirtyDishes swaps one kind for the other, and removing the last
 * dirty dish makes the table clean. The table is available only while clean and unoccupied.
 * ClearGroup, SetClean and ResetForNewDay notify the CustomerQueue.
 */
using System.Collections.Generic;
using UnityEngine;

public class TableStation : MonoBehaviour
{
    [Header("Customer Points")]
    [SerializeField] private Transform[] seatPoints = new Transform[4];
    [SerializeField] private Transform leavePoint;

    [Header("Served Dishes")]
    [SerializeField] private Transform[] dishPoints = new Transform[4];
    [SerializeField] private float dishForwardOffset = 0.32f;
    [SerializeField] private float dishVerticalOffset = 0.78f;
    [SerializeField] private Vector3 dishRotationOffset = Vector3.zero;
    /// <summary>
    /// When false, placed dishes are unparented and keep their world pose.
    /// </summary>
    [SerializeField] private bool parentDishToTable = true;
    [SerializeField] private bool createAudioSourceIfMissing = true;
    [Header("Queue")]
    [SerializeField] private CustomerQueue customerQueue;

    [Header("Order Status UI")]
    [SerializeField] private GameObject orderStatusIndicator;
    [SerializeField] private GameObject orderIcon;
    [SerializeField] private GameObject foodIcon;
    [SerializeField] private PatienceBar patienceBar;

    [Header("Blink")]
    [SerializeField] private BlinkVisual orderIconBlink;
    [SerializeField] private BlinkVisual foodIconBlink;

    [Header("Dirty Dishes")]
    [SerializeField] private GameObject dirtyDishPrefab;
    [SerializeField] private KitchenItemData dirtyDishItemData;

    /// <summary>
    /// Multiplied by AudioManager's SFX volume, e.g. 0.5 × 1.5 gives 0.75.
    /// </summary>
    [SerializeField][Range(0f, 3f)] private float serveDishVolumeMultiplier = 1f;
    [Header("Audio")]
    [SerializeField] private AudioSource tableSfxSource;
    [SerializeField] private AudioClip serveDishSound;
    [SerializeField][Range(0f, 1f)] private float serveDishSpatialBlend = 0.9f;
    [SerializeField] private float serveDishMinDistance = 1.5f;
    [SerializeField] private float serveDishMaxDistance = 20f;

    /// <summary>
    /// Occupancy and cleanliness are tracked apart, so a table whose group has left stays
    /// unavailable until it is clean.
    /// </summary>
    [SerializeField] private bool isOccupied;
    [Header("State")]
    [SerializeField] private bool isClean = true;

    private CustomerGroup currentGroup;
    /// <summary>
    /// The blink that receives patience updates: orderIconBlink or foodIconBlink while a status
    /// shows, null once it is hidden.
    /// </summary>
    private BlinkVisual activeBlink;

    /// <summary>
    /// Both arrays are sized together in InitializeDishStorage, and a slot index is the order index
    /// returned by the group.
    /// </summary>
    private GameObject[] servedDishVisuals;
    private GameObject[] dirtyDishVisuals;

    public Transform[] SeatPoints => seatPoints;
    public Transform LeavePoint => leavePoint;
    public bool IsClean => isClean;
    public bool IsOccupied => isOccupied;
    public bool IsAvailable => isClean && !isOccupied;
    public CustomerGroup CurrentGroup => currentGroup;
    public bool HasDirtyDishes => GetDirtyDishCount() > 0;

    private void Awake()
    {
        if (customerQueue == null)
        {
            customerQueue = FindFirstObjectByType<CustomerQueue>();
        }

        // The audio source is set up and the dish arrays sized before any serve can happen.
        EnsureTableSfxSource();
        InitializeDishStorage();
        HideOrderStatus();
    }

    private void Start()
    {
        // Hides the status again after every object's Awake has run.
        HideOrderStatus();
    }

    public bool CanSeatGroup(CustomerGroup group)
    {
        if (group == null)
        {
            return false;
        }

        if (!IsAvailable)
        {
            return false;
        }

        // A group larger than the seat array is refused, e.g. five people at a four-seat table.
        if (seatPoints == null || seatPoints.Length < group.GroupSize)
        {
            return false;
        }

        for (int i = 0; i < group.GroupSize; i++)
        {
            if (seatPoints[i] == null)
            {
                return false;
            }
        }

        return true;
    }

    public bool TryAssignGroup(CustomerGroup group)
    {
        if (!CanSeatGroup(group))
        {
            return false;
        }

        currentGroup = group;
        isOccupied = true;
        // Seating shows no status; an indicator appears only when ShowOrderReadyIndicator or
        // ShowFoodWaitingIndicator is called.
        HideOrderStatus();

        return true;
    }

    public bool CanTakeOrder()
    {
        if (currentGroup == null)
        {
            return false;
        }

        return currentGroup.CanTakeOrder();
    }

    public bool TryTakeOrder()
    {
        if (currentGroup == null)
        {
            return false;
        }

        return currentGroup.TakeOrder();
    }

    public bool CanServeDish()
    {
        // The order itself is not checked here; the group decides in TryServeDish whether the item
        // matches.
        return currentGroup != null && isOccupied;
    }

    public bool TryServeDish(KitchenItemData deliveredItem, GameObject deliveredVisual)
    {
        if (currentGroup == null)
        {
            return false;
        }

        if (deliveredItem == null)
        {
            return false;
        }

        int servedOrderIndex;

        // The group picks which order the item fulfils and returns that order's index, which
        // becomes the dish slot.
        if (!currentGroup.TryServeDish(deliveredItem, out servedOrderIndex))
        {
            return false;
        }

        // The table turns dirty as soon as any dish is served, before any dirty dish exists.
        SetDirty();
        // If the visual is null, the index is out of range or no pose is found, the delivered
        // object is neither moved nor tracked.
        PlaceDeliveredVisual(servedOrderIndex, deliveredVisual);
        PlayServeDishSound();

        return true;
    }

    public bool CanTakeDirtyDish(PlayerCarryController carryController)
    {
        if (carryController == null)
        {
            return false;
        }

        if (carryController.IsCarrying)
        {
            return false;
        }

        return HasDirtyDishes;
    }

    public bool TryTakeDirtyDish(PlayerCarryController carryController)
    {
        if (!CanTakeDirtyDish(carryController))
        {
            return false;
        }

        if (dirtyDishPrefab == null)
        {
            return false;
        }

        // Dirty dishes leave in slot order, lowest index first.
        int dirtyDishIndex = GetFirstDirtyDishIndex();

        if (dirtyDishIndex < 0)
        {
            return false;
        }

        // The player receives a fresh object from the prefab. The table's own visual is destroyed
        // only after carrying succeeds, so a failed carry leaves the table unchanged.
        bool carried = carryController.TryCarry(dirtyDishPrefab);

        if (!carried)
        {
            return false;
        }

        // Tags the carried object with the dirty-dish item data, adding a KitchenItemInstance if
        // needed. Nothing is tagged when that data is unset.
        ApplyKitchenItemDataToObject(carryController.CarriedObject, dirtyDishItemData);

        if (dirtyDishVisuals[dirtyDishIndex] != null)
        {
            Destroy(dirtyDishVisuals[dirtyDishIndex]);
            dirtyDishVisuals[dirtyDishIndex] = null;
        }

        // Taking the last dirty dish, e.g. the third of three, calls SetClean, which also clears
        // visuals and notifies the queue.
        if (!HasDirtyDishes)
        {
            SetClean();
        }

        return true;
    }

    /// <summary>
    /// Each served dish is swapped for a dirty one at the same pose and parent, keeping the same
    /// slot index. If the dirty prefab is unset, the served dish is still removed and nothing
    /// replaces it, and with no dirty dish left the table turns clean.
    /// </summary>
    public void ConvertServedDishesToDirtyDishes()
    {
        if (servedDishVisuals == null)
        {
            return;
        }

        for (int i = 0; i < servedDishVisuals.Length; i++)
        {
            if (servedDishVisuals[i] == null)
            {
                continue;
            }

            Vector3 dishPosition = servedDishVisuals[i].transform.position;
            Quaternion dishRotation = servedDishVisuals[i].transform.rotation;
            Transform dishParent = servedDishVisuals[i].transform.parent;

            Destroy(servedDishVisuals[i]);
            servedDishVisuals[i] = null;

            GameObject dirtyVisual = CreateDirtyDishVisual(dishPosition, dishRotation, dishParent);

            // dirtyVisual is null when no dirty prefab is set, so the slot stays empty.
            if (dirtyDishVisuals != null && i < dirtyDishVisuals.Length)
            {
                dirtyDishVisuals[i] = dirtyVisual;
            }
        }

        if (HasDirtyDishes)
        {
            SetDirty();
        }
        else
        {
            SetClean();
        }
    }

    public void ShowOrderReadyIndicator()
    {
        ShowOrderStatus(true);
    }

    public void ShowFoodWaitingIndicator()
    {
        ShowOrderStatus(false);
    }

    public void HideOrderReadyIndicator()
    {
        HideOrderStatus();
    }

    public void SetOrderPatienceProgress(float value01)
    {
        // The same clamped value drives the blink. With a blink threshold of 0.3, the active icon
        // starts flashing once patience falls to 0.3 and speeds up toward 0.
        float clampedValue = Mathf.Clamp01(value01);

        if (patienceBar != null)
        {
            patienceBar.SetProgress(clampedValue);
        }

        if (activeBlink != null)
        {
            activeBlink.UpdateBlink(clampedValue);
        }
    }

    public void SetOrderPatienceGreen()
    {
        if (patienceBar != null)
        {
            patienceBar.SetGreen();
        }
    }

    public void SetOrderPatienceOrange()
    {
        if (patienceBar != null)
        {
            patienceBar.SetOrange();
        }
    }

    public void ClearGroup()
    {
        // Leaving frees the seats but keeps isClean, so a table with dirty dishes stays
        // unavailable even though the queue is notified.
        currentGroup = null;
        isOccupied = false;
        HideOrderStatus();

        if (customerQueue != null)
        {
            customerQueue.NotifyTableAvailable();
        }
    }

    public void SetDirty()
    {
        // Only clears the flag; no visuals change and the queue is not notified.
        isClean = false;
    }

    public void SetClean()
    {
        isClean = true;
        // Destroys every served and dirty dish visual before notifying the queue.
        ClearDishVisuals();

        if (customerQueue != null)
        {
            customerQueue.NotifyTableAvailable();
        }
    }

    public void ResetForNewDay()
    {
        currentGroup = null;
        isOccupied = false;
        isClean = true;

        HideOrderStatus();
        ClearDishVisuals();

        // Looks up the queue again in case Awake found none.
        if (customerQueue == null)
        {
            customerQueue = FindFirstObjectByType<CustomerQueue>();
        }

        // A single notification covers the whole reset, since ClearGroup and SetClean are not
        // called here.
        if (customerQueue != null)
        {
            customerQueue.NotifyTableAvailable();
        }
    }

    public Transform GetSeatPoint(int index)
    {
        if (seatPoints == null)
        {
            return null;
        }

        if (index < 0 || index >= seatPoints.Length)
        {
            return null;
        }

        return seatPoints[index];
    }

    private void EnsureTableSfxSource()
    {
        // An AudioSource is added only when none is assigned and createAudioSourceIfMissing allows
        // it.
        if (tableSfxSource == null && createAudioSourceIfMissing)
        {
            tableSfxSource = gameObject.AddComponent<AudioSource>();
        }

        if (tableSfxSource == null)
        {
            return;
        }

        tableSfxSource.playOnAwake = false;
        tableSfxSource.loop = false;

        tableSfxSource.spatialBlend = serveDishSpatialBlend;
        tableSfxSource.minDistance = serveDishMinDistance;
        tableSfxSource.maxDistance = serveDishMaxDistance;
        // With linear rolloff, sound is full volume inside minDistance and fades to silence at
        // maxDistance.
        tableSfxSource.rolloffMode = AudioRolloffMode.Linear;
    }

    private void PlayServeDishSound()
    {
        if (serveDishSound == null)
        {
            return;
        }

        // Runs again so a missing source can be created on demand before playing.
        EnsureTableSfxSource();

        if (tableSfxSource == null)
        {
            return;
        }

        // Volume and 3D settings are applied again on every serve, so changes to the serialized
        // fields take effect.
        tableSfxSource.volume = GetCurrentSfxVolume() * serveDishVolumeMultiplier;
        tableSfxSource.spatialBlend = serveDishSpatialBlend;
        tableSfxSource.minDistance = serveDishMinDistance;
        tableSfxSource.maxDistance = serveDishMaxDistance;
        tableSfxSource.PlayOneShot(serveDishSound);
    }

    private float GetCurrentSfxVolume()
    {
        if (AudioManager.Instance == null)
        {
            // Without an AudioManager, full SFX volume is assumed.
            return 1f;
        }

        return AudioManager.Instance.GetSfxVolume();
    }

    private void ShowOrderStatus(bool showOrderIcon)
    {
        if (orderStatusIndicator != null)
        {
            orderStatusIndicator.SetActive(true);
        }

        if (orderIcon != null)
        {
            orderIcon.SetActive(showOrderIcon);
        }

        if (foodIcon != null)
        {
            foodIcon.SetActive(!showOrderIcon);
        }

        // Both blinks are stopped, which shows their images, before the active one is chosen.
        // Switching from the order icon to the food icon therefore never leaves the old one
        // blinking.
        if (orderIconBlink != null)
        {
            orderIconBlink.StopBlink();
        }

        if (foodIconBlink != null)
        {
            foodIconBlink.StopBlink();
        }

        activeBlink = showOrderIcon ? orderIconBlink : foodIconBlink;

        if (patienceBar != null)
        {
            patienceBar.SetVisible(true);
            patienceBar.SetProgress(1f);
        }

        if (activeBlink != null)
        {
            // Progress 1 stops blinking for any threshold below 1. A threshold of 1 would make the
            // icon blink at once at minimum speed.
            activeBlink.UpdateBlink(1f);
        }
    }

    private void HideOrderStatus()
    {
        if (orderIconBlink != null)
        {
            orderIconBlink.StopBlink();
        }

        if (foodIconBlink != null)
        {
            foodIconBlink.StopBlink();
        }

        activeBlink = null;

        if (orderStatusIndicator != null)
        {
            orderStatusIndicator.SetActive(false);
        }

        if (orderIcon != null)
        {
            orderIcon.SetActive(false);
        }

        if (foodIcon != null)
        {
            foodIcon.SetActive(false);
        }

        if (patienceBar != null)
        {
            patienceBar.SetVisible(false);
        }
    }

    private void InitializeDishStorage()
    {
        // At least 4 slots, raised to the longer of seatPoints and dishPoints, e.g. 6 seats and 5
        // dish points give 6 slots.
        int requiredSlots = 4;

        if (seatPoints != null && seatPoints.Length > requiredSlots)
        {
            requiredSlots = seatPoints.Length;
        }

        if (dishPoints != null && dishPoints.Length > requiredSlots)
        {
            requiredSlots = dishPoints.Length;
        }

        servedDishVisuals = new GameObject[requiredSlots];
        dirtyDishVisuals = new GameObject[requiredSlots];
    }

    private void PlaceDeliveredVisual(int orderIndex, GameObject deliveredVisual)
    {
        if (deliveredVisual == null)
        {
            return;
        }

        // Rebuilds the arrays if this runs before Awake sized them.
        if (servedDishVisuals == null || servedDishVisuals.Length == 0)
        {
            InitializeDishStorage();
        }

        if (orderIndex < 0 || orderIndex >= servedDishVisuals.Length)
        {
            return;
        }

        Vector3 position;
        Quaternion rotation;

        if (!TryGetDishPose(orderIndex, out position, out rotation))
        {
            return;
        }

        // The dish is tracked only once a pose was found.
        servedDishVisuals[orderIndex] = deliveredVisual;

        deliveredVisual.SetActive(true);

        Rigidbody rb = deliveredVisual.GetComponent<Rigidbody>();

        if (rb != null)
        {
            // Velocity is cleared, the body made kinematic and every collider disabled, so the
            // dish stays where it is placed.
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.isKinematic = true;
        }

        Collider[] colliders = deliveredVisual.GetComponentsInChildren<Collider>(true);

        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = false;
        }

        Transform parent = parentDishToTable ? transform : null;

        // The object is parented while keeping its world pose, then given the slot's pose.
        // dishRotationOffset is applied in the slot's local frame.
        deliveredVisual.transform.SetParent(parent, true);
        deliveredVisual.transform.position = position;
        deliveredVisual.transform.rotation = rotation * Quaternion.Euler(dishRotationOffset);
    }

    private GameObject CreateDirtyDishVisual(Vector3 position, Quaternion rotation, Transform parent)
    {
        if (dirtyDishPrefab == null)
        {
            return null;
        }

        // Spawned at the served dish's world pose, then parented without moving, so it sits
        // exactly where that dish was.
        GameObject dirtyVisual = Instantiate(dirtyDishPrefab, position, rotation);

        dirtyVisual.transform.SetParent(parent, true);

        ApplyKitchenItemDataToObject(dirtyVisual, dirtyDishItemData);

        Rigidbody rb = dirtyVisual.GetComponent<Rigidbody>();

        if (rb != null)
        {
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.isKinematic = true;
        }

        Collider[] colliders = dirtyVisual.GetComponentsInChildren<Collider>(true);

        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = false;
        }

        return dirtyVisual;
    }

    private bool TryGetDishPose(int index, out Vector3 position, out Quaternion rotation)
    {
        position = Vector3.zero;
        rotation = Quaternion.identity;

        // A dish point wins. Otherwise a seat at the origin facing +z with default offsets gives
        // (0, 0.78, 0.32).
        if (dishPoints != null && index >= 0 && index < dishPoints.Length && dishPoints[index] != null)
        {
            position = dishPoints[index].position;
            rotation = dishPoints[index].rotation;
            return true;
        }

        Transform seatPoint = GetSeatPoint(index);

        if (seatPoint == null)
        {
            // With neither a dish point nor a seat point the slot has no pose, and the delivered
            // visual is not placed.
            return false;
        }

        position =
            seatPoint.position +
            seatPoint.forward * dishForwardOffset +
            Vector3.up * dishVerticalOffset;

        rotation = seatPoint.rotation;

        return true;
    }

    private void ClearDishVisuals()
    {
        if (servedDishVisuals != null)
        {
            for (int i = 0; i < servedDishVisuals.Length; i++)
            {
                if (servedDishVisuals[i] != null)
                {
                    Destroy(servedDishVisuals[i]);
                    servedDishVisuals[i] = null;
                }
            }
        }

        if (dirtyDishVisuals != null)
        {
            for (int i = 0; i < dirtyDishVisuals.Length; i++)
            {
                if (dirtyDishVisuals[i] != null)
                {
                    Destroy(dirtyDishVisuals[i]);
                    dirtyDishVisuals[i] = null;
                }
            }
        }
    }

    private int GetDirtyDishCount()
    {
        if (dirtyDishVisuals == null)
        {
            return 0;
        }

        int count = 0;

        for (int i = 0; i < dirtyDishVisuals.Length; i++)
        {
            if (dirtyDishVisuals[i] != null)
            {
                count += 1;
            }
        }

        return count;
    }

    private int GetFirstDirtyDishIndex()
    {
        if (dirtyDishVisuals == null)
        {
            return -1;
        }

        for (int i = 0; i < dirtyDishVisuals.Length; i++)
        {
            if (dirtyDishVisuals[i] != null)
            {
                // Returns the first filled slot, or -1 when every slot is empty.
                return i;
            }
        }

        return -1;
    }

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
            // Adds a KitchenItemInstance when the object lacks one, so the data can always be set.
            instance = obj.AddComponent<KitchenItemInstance>();
        }

        instance.SetItemData(itemData);
    }
}
