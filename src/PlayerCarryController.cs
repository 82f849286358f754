/*
 * Holds at most one item at a hold point, either a fresh instance of a prefab or an existing scene
 * object, and remembers where an existing object came from so it can be put back. Picking up
 * parents the object to holdPoint, applies the item's hold pose, makes its body kinematic and
 * turns its colliders off; dropping or returning reverses this. An origin is one of three holder
 * kinds plus the object's former parent and local pose. It is stored before pickup and cleared on
 * drop, on destroy by default and on a successful return. Snapshots copy these origin fields out
 * and back in.
 */
using UnityEngine;

public class PlayerCarryController : MonoBehaviour
{
    /// <summary>
    /// A value copy of all origin fields. hasOrigin records HasCarryOrigin at capture time, and a
    /// snapshot whose hasOrigin is false restores as a cleared origin.
    /// </summary>
    public struct CarryOriginSnapshot
    {
        public bool hasOrigin;
        public CarryOriginType originType;
        public KitchenGameplaySupport gameplaySupportOrigin;
        public ProcessStation processStationOrigin;
        public CounterRuntimeStorage counterStorageOrigin;
        public Transform originParent;
        public Vector3 originLocalPosition;
        public Quaternion originLocalRotation;
    }

    /// <summary>
    /// Chooses which of the three origin references counts. None means there is nothing to return
    /// to.
    /// </summary>
    public enum CarryOriginType
    {
        None,
        KitchenGameplaySupport,
        ProcessStation,
        CounterRuntimeStorage
    }

    /// <summary>
    /// The parent of the carried object. When it is unassigned, every pickup fails.
    /// </summary>
    [SerializeField] private Transform holdPoint;
    /// <summary>
    /// Used to find item data by prefab for new instances and by id for callers. When it is null,
    /// both lookups return null.
    /// </summary>
    [SerializeField] private KitchenDatabase kitchenDatabase;

    /// <summary>
    /// The one carried object. While it is non-null, every pickup is refused.
    /// </summary>
    private GameObject carriedObject;

    private CarryOriginType carryOriginType = CarryOriginType.None;
    /// <summary>
    /// Only the reference that matches carryOriginType is set; StoreCarryOrigin leaves the other
    /// two null.
    /// </summary>
    private KitchenGameplaySupport gameplaySupportOrigin;
    private ProcessStation processStationOrigin;
    private CounterRuntimeStorage counterStorageOrigin;
    /// <summary>
    /// The former parent and local pose. They are reapplied as local values when the object goes
    /// back.
    /// </summary>
    private Transform originParent;
    private Vector3 originLocalPosition;
    private Quaternion originLocalRotation = Quaternion.identity;

    public bool IsCarrying => carriedObject != null;
    public GameObject CarriedObject => carriedObject;
    public bool HasCarryOrigin => carryOriginType != CarryOriginType.None;

    /// <summary>
    /// Any earlier origin is cleared even when the carry fails, because a freshly made item has no
    /// place to return to. A hand that already holds an item keeps that item's origin.
    /// </summary>
    public bool TryCarry(GameObject itemPrefab)
    {
        if (IsCarrying)
        {
            return false;
        }

        ClearCarryOrigin();

        if (itemPrefab == null || holdPoint == null)
        {
            return false;
        }

        carriedObject = Instantiate(itemPrefab);
        carriedObject.transform.SetParent(holdPoint, false);
        // Item data must be in place before ApplyHoldTransform, which reads the hold offset from
        // it.
        EnsureKitchenItemData(carriedObject, itemPrefab);
        ApplyHoldTransform(carriedObject);
        PrepareAsCarriedObject(carriedObject);

        return true;
    }

    public bool TryCarryExistingObject(GameObject existingObject)
    {
        if (IsCarrying)
        {
            return false;
        }

        // Because the origin is cleared here, an object picked up without a holder has no origin,
        // and returning it fails.
        ClearCarryOrigin();
        return TryCarryExistingObjectInternal(existingObject);
    }

    /// <summary>
    /// The origin is stored before picking up so that the item's parent and local pose are read
    /// before it is moved to the hold point. If the pickup fails, the origin is cleared again. A hand
    /// that already holds an item goes to the plain overload, which refuses with its origin kept.
    /// </summary>
    public bool TryCarryExistingObject(GameObject existingObject, KitchenGameplaySupport origin)
    {
        if (origin == null || IsCarrying)
        {
            return TryCarryExistingObject(existingObject);
        }

        StoreCarryOrigin(CarryOriginType.KitchenGameplaySupport, origin, null, null, existingObject);

        bool carried = TryCarryExistingObjectInternal(existingObject);
        if (!carried)
        {
            ClearCarryOrigin();
        }

        return carried;
    }

    /// <summary>
    /// Works the same way as the KitchenGameplaySupport overload, with the process station stored
    /// as the origin.
    /// </summary>
    public bool TryCarryExistingObject(GameObject existingObject, ProcessStation origin)
    {
        if (origin == null || IsCarrying)
        {
            return TryCarryExistingObject(existingObject);
        }

        StoreCarryOrigin(CarryOriginType.ProcessStation, null, origin, null, existingObject);

        bool carried = TryCarryExistingObjectInternal(existingObject);
        if (!carried)
        {
            ClearCarryOrigin();
        }

        return carried;
    }

    /// <summary>
    /// Works the same way as the KitchenGameplaySupport overload, with the counter storage stored
    /// as the origin.
    /// </summary>
    public bool TryCarryExistingObject(GameObject existingObject, CounterRuntimeStorage origin)
    {
        if (origin == null || IsCarrying)
        {
            return TryCarryExistingObject(existingObject);
        }

        StoreCarryOrigin(CarryOriginType.CounterRuntimeStorage, null, null, origin, existingObject);

        bool carried = TryCarryExistingObjectInternal(existingObject);
        if (!carried)
        {
            ClearCarryOrigin();
        }

        return carried;
    }

    public GameObject DropCurrent()
    {
        if (carriedObject == null)
        {
            return null;
        }

        GameObject droppedObject = carriedObject;
        // Detached with its world pose kept, so the object stays where the hand was and then falls
        // under physics.
        droppedObject.transform.SetParent(null, true);
        PrepareAsWorldObject(droppedObject);

        carriedObject = null;
        ClearCarryOrigin();
        return droppedObject;
    }

    public GameObject DropCurrentToPosition(Vector3 worldPosition, Quaternion worldRotation, Transform newParent = null)
    {
        if (carriedObject == null)
        {
            return null;
        }

        GameObject droppedObject = carriedObject;
        // The parent is set with the world pose kept, then the world position and rotation are
        // overwritten with the values passed in.
        droppedObject.transform.SetParent(newParent, true);
        droppedObject.transform.position = worldPosition;
        droppedObject.transform.rotation = worldRotation;

        // With a parent given, the rotation passed in is replaced by the item's
        // counterLocalRotation relative to that parent. An item without data keeps the rotation
        // passed in.
        if (newParent != null)
        {
            ApplyCounterRotation(droppedObject);
        }

        PrepareAsWorldObject(droppedObject);

        carriedObject = null;
        ClearCarryOrigin();
        return droppedObject;
    }

    /// <summary>
    /// Passing false keeps the stored origin after the object is gone. With nothing held, only the
    /// origin is affected.
    /// </summary>
    public void DestroyCarriedObject(bool clearOrigin = true)
    {
        if (carriedObject == null)
        {
            if (clearOrigin)
            {
                ClearCarryOrigin();
            }

            return;
        }

        Destroy(carriedObject);
        carriedObject = null;

        if (clearOrigin)
        {
            ClearCarryOrigin();
        }
    }

    public void ClearCarriedObject()
    {
        // Only drops the reference. The object keeps its parent, its kinematic body and its
        // disabled colliders, so the caller that takes it must reset them.
        carriedObject = null;
        ClearCarryOrigin();
    }

    public KitchenItemData GetKitchenItemDataById(string id)
    {
        if (kitchenDatabase == null || string.IsNullOrEmpty(id))
        {
            return null;
        }

        return kitchenDatabase.GetById(id);
    }

    public CarryOriginSnapshot GetCarryOriginSnapshot()
    {
        return new CarryOriginSnapshot
        {
            hasOrigin = HasCarryOrigin,
            originType = carryOriginType,
            gameplaySupportOrigin = gameplaySupportOrigin,
            processStationOrigin = processStationOrigin,
            counterStorageOrigin = counterStorageOrigin,
            originParent = originParent,
            originLocalPosition = originLocalPosition,
            originLocalRotation = originLocalRotation
        };
    }

    public void RestoreCarryOriginSnapshot(CarryOriginSnapshot snapshot)
    {
        if (!snapshot.hasOrigin)
        {
            ClearCarryOrigin();
            return;
        }

        // carriedObject is not touched, so a restored origin applies to whatever is held now, or
        // to nothing.
        carryOriginType = snapshot.originType;
        gameplaySupportOrigin = snapshot.gameplaySupportOrigin;
        processStationOrigin = snapshot.processStationOrigin;
        counterStorageOrigin = snapshot.counterStorageOrigin;
        originParent = snapshot.originParent;
        originLocalPosition = snapshot.originLocalPosition;
        originLocalRotation = snapshot.originLocalRotation;
    }

    public void ClearCarryOrigin()
    {
        carryOriginType = CarryOriginType.None;
        gameplaySupportOrigin = null;
        processStationOrigin = null;
        counterStorageOrigin = null;
        originParent = null;
        originLocalPosition = Vector3.zero;
        originLocalRotation = Quaternion.identity;
    }

    public bool TryReturnCarriedObjectToLastOrigin()
    {
        if (carriedObject == null)
        {
            return false;
        }

        GameObject objectToReturn = carriedObject;
        // Cleared during the attempt, so IsCarrying reads false while the origin takes the object.
        carriedObject = null;

        if (TryPlaceObjectAtLastOrigin(objectToReturn))
        {
            ClearCarryOrigin();
            return true;
        }

        // The return helpers may already have moved the object and turned physics back on before
        // failing, so it is taken back into the hand and prepared again; the origin is kept for
        // another try. With no holdPoint, the object still counts as carried but stays where the
        // attempt left it.
        carriedObject = objectToReturn;
        if (holdPoint != null)
        {
            carriedObject.transform.SetParent(holdPoint, false);
            ApplyHoldTransform(carriedObject);
            PrepareAsCarriedObject(carriedObject);
        }

        return false;
    }

    /// <summary>
    /// Returns an object that is not in the hand, such as one released with ClearCarriedObject.
    /// carriedObject is not changed, and the origin is cleared only on success.
    /// </summary>
    public bool TryReturnExternalObjectToLastOrigin(GameObject objectToReturn)
    {
        if (objectToReturn == null)
        {
            return false;
        }

        bool success = TryPlaceObjectAtLastOrigin(objectToReturn);
        if (success)
        {
            ClearCarryOrigin();
        }

        return success;
    }

    private void EnsureKitchenItemData(GameObject obj, GameObject sourcePrefab)
    {
        if (obj == null)
        {
            return;
        }

        KitchenItemInstance instance = obj.GetComponent<KitchenItemInstance>();
        if (instance == null)
        {
            instance = obj.AddComponent<KitchenItemInstance>();
        }

        // Data already on the instance wins. After it come the prefab's own component, then the
        // database lookup by prefab. When none has data, the item is held at zero offset.
        if (instance.ItemData != null)
        {
            return;
        }

        KitchenItemData sourceData = GetItemDataFromSourcePrefab(sourcePrefab);
        if (sourceData == null)
        {
            sourceData = GetItemDataFromDatabase(sourcePrefab);
        }

        if (sourceData == null)
        {
            return;
        }

        instance.SetItemData(sourceData);
    }

    private KitchenItemData GetItemDataFromSourcePrefab(GameObject sourcePrefab)
    {
        if (sourcePrefab == null)
        {
            return null;
        }

        KitchenItemInstance instance = sourcePrefab.GetComponent<KitchenItemInstance>();
        if (instance == null)
        {
            return null;
        }

        return instance.ItemData;
    }

    private KitchenItemData GetItemDataFromDatabase(GameObject sourcePrefab)
    {
        if (kitchenDatabase == null || sourcePrefab == null)
        {
            return null;
        }

        return kitchenDatabase.GetByPrefab(sourcePrefab);
    }

    private bool TryCarryExistingObjectInternal(GameObject existingObject)
    {
        if (existingObject == null || holdPoint == null || IsCarrying)
        {
            return false;
        }

        carriedObject = existingObject;
        // worldPositionStays is false, and the local pose is then overwritten by
        // ApplyHoldTransform.
        carriedObject.transform.SetParent(holdPoint, false);
        ApplyHoldTransform(carriedObject);
        PrepareAsCarriedObject(carriedObject);

        return true;
    }

    private void StoreCarryOrigin(
        CarryOriginType originType,
        KitchenGameplaySupport supportOrigin,
        ProcessStation stationOrigin,
        CounterRuntimeStorage storageOrigin,
        GameObject originObject)
    {
        carryOriginType = originType;
        gameplaySupportOrigin = supportOrigin;
        processStationOrigin = stationOrigin;
        counterStorageOrigin = storageOrigin;

        // With no object, the pose falls back to zero and the parent to null, so a return would
        // use the holder's own transform.
        if (originObject == null)
        {
            originParent = null;
            originLocalPosition = Vector3.zero;
            originLocalRotation = Quaternion.identity;
            return;
        }

        originParent = originObject.transform.parent;
        originLocalPosition = originObject.transform.localPosition;
        originLocalRotation = originObject.transform.localRotation;
    }

    private bool TryPlaceObjectAtLastOrigin(GameObject objectToReturn)
    {
        if (objectToReturn == null || !HasCarryOrigin)
        {
            return false;
        }

        // The stored parent may be null, for example when the object sat at the scene root, or it
        // may have been destroyed; the holder's transform is then used. The return fails only when
        // both are missing.
        Transform targetParent = originParent != null ? originParent : GetFallbackOriginParent();
        if (targetParent == null)
        {
            return false;
        }

        switch (carryOriginType)
        {
            case CarryOriginType.KitchenGameplaySupport:
                return TryReturnToGameplaySupport(objectToReturn, targetParent);

            case CarryOriginType.ProcessStation:
                return TryReturnToProcessStation(objectToReturn, targetParent);

            case CarryOriginType.CounterRuntimeStorage:
                return TryReturnToCounterStorage(objectToReturn, targetParent);

            default:
                return false;
        }
    }

    private bool TryReturnToGameplaySupport(GameObject objectToReturn, Transform targetParent)
    {
        // An occupied holder refuses, and CanPlaceObject must accept the object. The object is
        // then moved and given physics before TryPlaceObject, whose result is the final answer.
        if (gameplaySupportOrigin == null || gameplaySupportOrigin.HasObject)
        {
            return false;
        }

        if (!gameplaySupportOrigin.CanPlaceObject(objectToReturn))
        {
            return false;
        }

        ApplyOriginTransform(objectToReturn, targetParent);
        PrepareAsWorldObject(objectToReturn);

        return gameplaySupportOrigin.TryPlaceObject(objectToReturn);
    }

    private bool TryReturnToProcessStation(GameObject objectToReturn, Transform targetParent)
    {
        if (processStationOrigin == null || processStationOrigin.HasObject)
        {
            return false;
        }

        if (!processStationOrigin.CanPlaceObject(objectToReturn))
        {
            return false;
        }

        ApplyOriginTransform(objectToReturn, targetParent);
        PrepareAsWorldObject(objectToReturn);

        return processStationOrigin.TryPlaceObject(objectToReturn);
    }

    private bool TryReturnToCounterStorage(GameObject objectToReturn, Transform targetParent)
    {
        if (counterStorageOrigin == null || counterStorageOrigin.HasObject)
        {
            return false;
        }

        // Unlike the other two holders, counter storage is checked only for occupancy, with no
        // CanPlaceObject call.
        ApplyOriginTransform(objectToReturn, targetParent);
        PrepareAsWorldObject(objectToReturn);

        return counterStorageOrigin.TrySetObject(objectToReturn);
    }

    private Transform GetFallbackOriginParent()
    {
        switch (carryOriginType)
        {
            case CarryOriginType.KitchenGameplaySupport:
                return gameplaySupportOrigin != null ? gameplaySupportOrigin.transform : null;

            case CarryOriginType.ProcessStation:
                return processStationOrigin != null ? processStationOrigin.transform : null;

            case CarryOriginType.CounterRuntimeStorage:
                return counterStorageOrigin != null ? counterStorageOrigin.transform : null;

            default:
                return null;
        }
    }

    private void ApplyOriginTransform(GameObject objectToReturn, Transform targetParent)
    {
        if (objectToReturn == null)
        {
            return;
        }

        // The saved local values are reapplied under the target parent. For example, a local
        // offset of (0, 0.5, 0) under a counter gives the same offset again.
        objectToReturn.transform.SetParent(targetParent, false);
        objectToReturn.transform.localPosition = originLocalPosition;
        objectToReturn.transform.localRotation = originLocalRotation;
    }

    private void ApplyHoldTransform(GameObject obj)
    {
        if (obj == null || holdPoint == null)
        {
            return;
        }

        // Reset first, so an item without data sits exactly at the hold point with no tilt.
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localRotation = Quaternion.identity;

        KitchenItemInstance instance = obj.GetComponent<KitchenItemInstance>();
        if (instance == null || instance.ItemData == null)
        {
            return;
        }

        obj.transform.localPosition = instance.ItemData.holdLocalPosition;
        obj.transform.localRotation = Quaternion.Euler(instance.ItemData.holdLocalRotation);
    }

    private void ApplyCounterRotation(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }

        KitchenItemInstance instance = obj.GetComponent<KitchenItemInstance>();
        if (instance == null || instance.ItemData == null)
        {
            return;
        }

        // The Euler angles from item data are applied as a local rotation, so they are relative to
        // the new parent.
        obj.transform.localRotation = Quaternion.Euler(instance.ItemData.counterLocalRotation);
    }

    private void PrepareAsCarriedObject(GameObject obj)
    {
        Rigidbody rb = obj.GetComponent<Rigidbody>();
        if (rb != null)
        {
            // Velocities are zeroed before the body turns kinematic. Colliders are disabled on the
            // object and its active children, the default for GetComponentsInChildren, so the held
            // item takes no part in collisions.
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.isKinematic = true;
        }

        Collider[] colliders = obj.GetComponentsInChildren<Collider>();
        foreach (Collider col in colliders)
        {
            col.enabled = false;
        }
    }

    private void PrepareAsWorldObject(GameObject obj)
    {
        Rigidbody rb = obj.GetComponent<Rigidbody>();
        if (rb != null)
        {
            // Velocities are zeroed so the object starts at rest under physics. Only the Rigidbody
            // on the root object is changed.
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.isKinematic = false;
        }

        Collider[] colliders = obj.GetComponentsInChildren<Collider>();
        foreach (Collider col in colliders)
        {
            col.enabled = true;
        }
    }
}
