using UnityEngine;

/// <summary>
/// Elemento físico de cocina que puede contener un objeto:
/// mesa, suelo, frigorífico, caja, encimera, etc.
/// 
/// No depende de ProcessStation.
/// Cada componente decide qué hace con el objeto que está encima.
/// </summary>
public class KitchenGameplaySupport : MonoBehaviour
{
    public KitchenGameplaySupportType supportType;

    [Header("Debug")]
    [SerializeField] private bool debugLogs;

    private GameObject currentObject;

    public bool HasObject => currentObject != null;
    public GameObject CurrentObject => currentObject;

    /// <summary>
    /// Comprueba si el soporte puede recibir el objeto indicado.
    /// </summary>
    public bool CanPlaceObject(GameObject obj)
    {
        if (obj == null)
            return false;

        if (currentObject != null)
            return false;

        KitchenItemInstance instance = obj.GetComponent<KitchenItemInstance>();

        if (instance == null)
            return false;

        if (instance.ItemData == null)
            return false;

        // An item with no support list is never placeable anywhere.
        return KitchenItemSupportUtility.CanPlaceOnSupport(instance.ItemData, supportType);
    }

    /// <summary>
    /// Intenta colocar un objeto en el soporte.
    /// Si es válido, lo coloca visualmente y lo guarda como currentObject.
    /// </summary>
    public bool TryPlaceObject(GameObject obj)
    {
        if (!CanPlaceObject(obj))
        {
            if (debugLogs)
            {
                Debug.Log(
                $"[KitchenGameplaySupport:{name}] TryPlaceObject FAIL | " +
                $"obj={GetObjectDebugName(obj)} | current={GetObjectDebugName(currentObject)} | supportType={supportType}",
                this);
            }

            return false;
        }

        // The object is parented and positioned before being recorded as the current object.
        ApplySupportTransform(obj);
        currentObject = obj;

        if (debugLogs)
        {
            Debug.Log(
                $"[KitchenGameplaySupport:{name}] TryPlaceObject OK | " +
                $"current={GetObjectDebugName(currentObject)} | supportType={supportType}",
                this);
        }
        
        return true;
    }

    /// <summary>
    /// Fuerza el objeto actual sin comprobar compatibilidad.
    /// </summary>
    public void SetCurrentObject(GameObject obj)
    {
        // Replaces any current object without releasing it and skips the compatibility check;
        // passing null empties the slot.
        currentObject = obj;

        if (currentObject != null)
        {
            ApplySupportTransform(currentObject);
        }

        if (debugLogs)
        {
            Debug.Log(
                $"[KitchenGameplaySupport:{name}] SetCurrentObject | current={GetObjectDebugName(currentObject)} | supportType={supportType}",
                this);
        }
    }

    public bool CanTakeObject()
    {
        return currentObject != null;
    }

    public GameObject TakeObject()
    {
        if (currentObject == null)
        {
            if (debugLogs)
            {
                Debug.Log(
                    $"[KitchenGameplaySupport:{name}] TakeObject FAIL | current=null | supportType={supportType}",
                    this);
            }

            return null;
        }

        GameObject obj = currentObject;
        // Only the reference is released; the object stays parented here until the caller moves
        // it.
        currentObject = null;

        if (debugLogs)
        {
            Debug.Log(
                $"[KitchenGameplaySupport:{name}] TakeObject OK | taken={GetObjectDebugName(obj)} | supportType={supportType}",
                this);
        }

        return obj;
    }

    /// <summary>
    /// Limpia el soporte sin destruir el objeto.
    /// Se usa cuando el objeto ya cambia desde fuera del soporte.
    /// </summary>
    public void ClearObject()
    {
        if (debugLogs)
        {
            Debug.Log(
                $"[KitchenGameplaySupport:{name}] ClearObject | previous={GetObjectDebugName(currentObject)} | supportType={supportType}",
                this);
        }

        currentObject = null;
    }

    /// <summary>
    /// Coloca el objeto visualmente sobre este soporte.
    /// Usa la posición relativa que tengas configurada en KitchenItemData para este tipo de soporte.
    /// </summary>
    private void ApplySupportTransform(GameObject obj)
    {
        if (obj == null)
            return;

        // Passing false keeps the local transform values, which are then overwritten from the item
        // data. An item without data keeps its old local pose under this parent.
        obj.transform.SetParent(transform, false);

        KitchenItemInstance instance = obj.GetComponent<KitchenItemInstance>();

        if (instance == null || instance.ItemData == null)
            return;

        KitchenItemData itemData = instance.ItemData;

        obj.transform.localPosition = itemData.GetLocalPositionForSupport(supportType);
        obj.transform.localRotation = Quaternion.Euler(
            itemData.GetLocalRotationForSupport(supportType)
        );
    }

    private string GetObjectDebugName(GameObject obj)
    {
        if (obj == null)
            return "null";
        
        KitchenItemInstance instance = obj.GetComponent<KitchenItemInstance>();
        string itemId = instance != null && instance.ItemData != null
            ? instance.ItemData.id
            : "no-item-data";
        return obj.name + " [" + itemId + "]";
    }
}
