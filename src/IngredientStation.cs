using UnityEngine;

/// <summary>
/// Estación de coger ingredientes.
/// Al pulsar E con la mano vacía instancia un ingrediente del prefab asignado
/// y cobra el coste si hay dinero suficiente.
/// </summary>
public class IngredientStation : MonoBehaviour
{
    [Header("Producto")]
    [SerializeField] private GameObject ingredientPrefab;
    /// <summary>
    /// Charged on take and refunded in full on return.
    /// </summary>
    [SerializeField] private int ingredientCost = 10;

    [Header("Recetas con objeto en mano")]
    [SerializeField] private HeldItemRecipe[] heldItemRecipes;

    [Header("Debug")]
    [SerializeField] private bool debugLogs;

    /// <summary>
    /// Maps a held item to the item that replaces it. Matching compares KitchenItemData references.
    /// </summary>
    [System.Serializable]
    private class HeldItemRecipe
    {
        public KitchenItemData inputItem;
        public KitchenItemData resultItem;
    }

    /// <summary>
    /// Permite coger el ingrediente si el player no está llevando nada...
    /// o devolverlo si lo estás llevando ahora mismo.
    /// </summary>
    public bool CanInteract(PlayerCarryController carryController)
    {
        if (GameModeManager.Instance != null && !GameModeManager.Instance.IsServiceMode)
        {
            return false;
        }

        if (carryController == null)
            return false;

        if (carryController.IsCarrying)
        {
            // A transform takes priority over a return, so an item that is both returnable and a
            // recipe input is transformed.
            if (CanTransformHeldItem(carryController))
                return true;

            return CanReturnIngredient(carryController);
        }

        return ingredientPrefab != null;
    }

    /// <summary>
    /// Pulsa E sobre la estación de ingredientes.
    /// </summary>
    public bool TryInteract(PlayerCarryController carryController)
    {
        // Unlike CanInteract, this has no service-mode check. TryTakeIngredient and
        // CanReturnIngredient check it themselves, but transforming does not.
        if (carryController == null)
            return false;

        if (carryController.IsCarrying)
        {
            if (TryTransformHeldItem(carryController))
                return true;

            return TryReturnIngredient(carryController);
        }

        return TryTakeIngredient(carryController);
    }

    /// <summary>
    /// Intenta coger el ingrediente y cobra el precio.
    /// Si falla, no cambia el dinero.
    /// </summary>
    public bool TryTakeIngredient(PlayerCarryController carryController)
    {
        if (GameModeManager.Instance != null && !GameModeManager.Instance.IsServiceMode)
        {
            return false;
        }

        if (ingredientPrefab == null)
        {
            Debug.LogWarning($"[IngredientStation] ingredientPrefab no asignado en {gameObject.name}");
            return false;
        }

        if (CurrencyManager.Instance == null)
        {
            Debug.LogWarning("[IngredientStation] CurrencyManager.Instance es null");
            return false;
        }

        if (carryController == null || carryController.IsCarrying)
            return false;

        // 1. Cobrar primero: si el player no tiene dinero, no coge nada
        if (!CurrencyManager.Instance.Spend(ingredientCost))
            return false;

        // 2. Intentar carrying
        if (!carryController.TryCarry(ingredientPrefab))
        {
            // Seguridad por si luego CanPickUp cambia la lógica
            CurrencyManager.Instance.RefundSpend(ingredientCost);
            return false;
        }

        // 3. Marcar el item como nacido de esta estación
        AddIngredientInstanceToCarriedObject(carryController);

        return true;
    }

    /// <summary>
    /// Devuelve el ingrediente original a la estación y reembolsa su precio.
    /// </summary>
    public bool TryReturnIngredient(PlayerCarryController carryController)
    {
        if (!CanReturnIngredient(carryController))
            return false;

        // The object is destroyed before the refund. CanReturnIngredient has already confirmed
        // that CurrencyManager exists.
        carryController.DestroyCarriedObject(true);

        if (CurrencyManager.Instance != null)
        {
            CurrencyManager.Instance.RefundSpend(ingredientCost);
        }

        return true;
    }

    /// <summary>
    /// Permite transformar el objeto que lleves en mano usando heldItemRecipes.
    /// Ejemplo:
    /// Nata + FreshCreamStation = FreshCream.
    /// </summary>
    private bool CanTransformHeldItem(PlayerCarryController carryController)
    {
        if (carryController == null || !carryController.IsCarrying)
            return false;

        KitchenItemData inputItem = GetKitchenItemData(carryController.CarriedObject);

        if (inputItem == null)
            return false;

        HeldItemRecipe recipe = GetHeldItemRecipe(inputItem);

        return recipe != null &&
               recipe.resultItem != null &&
               recipe.resultItem.prefab != null;
    }

    private bool TryTransformHeldItem(PlayerCarryController carryController)
    {
        if (carryController == null || !carryController.IsCarrying)
            return false;

        KitchenItemData inputItem = GetKitchenItemData(carryController.CarriedObject);

        if (inputItem == null)
            return false;

        HeldItemRecipe recipe = GetHeldItemRecipe(inputItem);

        if (recipe == null)
            return false;

        if (recipe.resultItem == null)
            return false;

        if (recipe.resultItem.prefab == null)
            return false;

        // The input is destroyed first. If TryCarry fails the player ends up empty-handed and the
        // method returns false.
        carryController.DestroyCarriedObject(true);

        bool carried = carryController.TryCarry(recipe.resultItem.prefab);

        // An item produced by a transform carries no IngredientInstance from this station, so it
        // cannot be returned here for a refund.
        Log($"Transformado {inputItem.id} -> {recipe.resultItem.id} | carried={carried}");

        return carried;
    }

    private HeldItemRecipe GetHeldItemRecipe(KitchenItemData inputItem)
    {
        if (inputItem == null || heldItemRecipes == null)
            return null;

        // The first valid entry for an input wins; later duplicates are ignored.
        for (int i = 0; i < heldItemRecipes.Length; i++)
        {
            HeldItemRecipe recipe = heldItemRecipes[i];

            if (recipe == null)
                continue;

            if (recipe.inputItem == null)
                continue;

            if (recipe.resultItem == null)
                continue;

            if (recipe.inputItem == inputItem)
                return recipe;
        }

        return null;
    }

    /// <summary>
    /// Solo permite devolver si el objeto que llevas nació de esta estación.
    /// No mira item final; mira procedencia del prefab original.
    /// </summary>
    private bool CanReturnIngredient(PlayerCarryController carryController)
    {
        if (GameModeManager.Instance != null && !GameModeManager.Instance.IsServiceMode)
        {
            return false;
        }

        if (ingredientPrefab == null || carryController == null || !carryController.IsCarrying)
            return false;

        GameObject carried = carryController.CarriedObject;
        if (carried == null)
            return false;

        IngredientInstance ingredientInstance = carried.GetComponent<IngredientInstance>();
        if (ingredientInstance == null)
            return false;

        // Provenance is checked by reference to this station's prefab, so another station with the
        // same prefab accepts it too.
        if (ingredientInstance.SourcePrefab != ingredientPrefab)
            return false;

        // Returning is refused when there is no CurrencyManager to refund through.
        if (CurrencyManager.Instance == null)
        {
            Debug.LogWarning("[IngredientStation] CurrencyManager.Instance es null");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Marca el objeto en mano con la procedencia de esta estación.
    /// </summary>
    private void AddIngredientInstanceToCarriedObject(PlayerCarryController carryController)
    {
        if (carryController == null || carryController.CarriedObject == null)
            return;

        IngredientInstance instance = carryController.CarriedObject.GetComponent<IngredientInstance>();

        // An existing component is reused, so picking up again never stacks duplicates.
        if (instance == null)
            instance = carryController.CarriedObject.AddComponent<IngredientInstance>();

        instance.SetSourcePrefab(ingredientPrefab);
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

    private void Log(string message)
    {
        if (!debugLogs)
            return;

        Debug.Log($"[IngredientStation:{name}] {message}", this);
    }
}
