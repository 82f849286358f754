/*
 * Lets a player discard what they carry. Trashing is allowed when the carried object has no
 * KitchenItemInstance or no item data, and otherwise only when that data's canBeTrashed is set.
 * TryTrash destroys the carried object. When the item data names a trashResultItem with a prefab,
 * a new object from that prefab is then put in the player's hands.
 */
using UnityEngine;

public class TrashStation : MonoBehaviour
{
    public bool CanTrash(PlayerCarryController carryController)
    {
        if (carryController == null)
        {
            return false;
        }

        if (!carryController.IsCarrying)
        {
            return false;
        }

        GameObject carriedObject = carryController.CarriedObject;

        if (carriedObject == null)
        {
            return false;
        }

        KitchenItemInstance instance = carriedObject.GetComponent<KitchenItemInstance>();

        if (instance == null)
        {
            // Objects without kitchen data count as trashable.
            return true;
        }

        if (instance.ItemData == null)
        {
            return true;
        }

        return instance.ItemData.canBeTrashed;
    }

    public bool TryTrash(PlayerCarryController carryController)
    {
        if (!CanTrash(carryController))
        {
            return false;
        }

        GameObject carriedObject = carryController.CarriedObject;

        if (carriedObject == null)
        {
            return false;
        }

        KitchenItemInstance instance = carriedObject.GetComponent<KitchenItemInstance>();

        if (instance == null || instance.ItemData == null)
        {
            // Untyped objects are simply destroyed, and success is reported.
            carryController.DestroyCarriedObject(true);
            return true;
        }

        KitchenItemData trashResultItem = instance.ItemData.trashResultItem;

        // A result item without a prefab is treated like no result: the object is just destroyed.
        if (trashResultItem == null || trashResultItem.prefab == null)
        {
            carryController.DestroyCarriedObject(true);
            return true;
        }

        // The hands are emptied before TryCarry. The return value is TryCarry's, and the original
        // object is destroyed either way.
        carryController.DestroyCarriedObject(true);

        return carryController.TryCarry(trashResultItem.prefab);
    }
}
