using UnityEngine;

/// <summary>
/// Cutting board: holds one item like a counter and chops it while the player holds interact. When
/// the chopping time is reached the item is replaced by its recipe's cut result. Letting go or
/// losing the item resets progress.
/// </summary>
public class CuttingStation : ProcessStation
{
    [Header("Cutting")]
    [SerializeField] private CuttingRecipe[] recipes;
    [SerializeField] private float cuttingDuration = 2f;

    [Header("Debug")]
    [SerializeField] private bool debugLogs;

    private float currentCutTime;
    private bool isProcessing;

    /// <summary>
    /// Zero or negative cuttingDuration reports 0 instead of dividing by zero.
    /// </summary>
    public float Progress01 => cuttingDuration <= 0f ? 0f : Mathf.Clamp01(currentCutTime / cuttingDuration);

    /// <summary>
    /// True while the station holds an item with a usable cutting recipe.
    /// </summary>
    public override bool CanProcess()
    {
        if (currentObject == null)
            return false;

        CuttingRecipe recipe = GetRecipe(GetKitchenItemData(currentObject));

        return recipe != null && recipe.resultItem.prefab != null;
    }

    public void BeginProcess()
    {
        if (!CanProcess())
            return;

        isProcessing = true;
        currentCutTime = 0f;
    }

    public void CancelProcess()
    {
        isProcessing = false;
        currentCutTime = 0f;
    }

    /// <summary>
    /// Call every frame while interact is held. Does nothing until BeginProcess, and conditions are
    /// rechecked each tick so a removed or changed item cancels the cut.
    /// </summary>
    public void TickProcess(float deltaTime)
    {
        if (!isProcessing)
            return;

        if (!CanProcess())
        {
            CancelProcess();
            return;
        }

        currentCutTime += deltaTime;

        if (currentCutTime < cuttingDuration)
            return;

        CompleteProcess();
    }

    /// <summary>
    /// Taking the item off stops any cut in progress.
    /// </summary>
    public override GameObject TakeObject()
    {
        CancelProcess();
        return base.TakeObject();
    }

    /// <summary>
    /// Ends with CancelProcess on every path, so the next cut needs a new BeginProcess.
    /// </summary>
    private void CompleteProcess()
    {
        KitchenItemData inputData = GetKitchenItemData(currentObject);
        CuttingRecipe recipe = GetRecipe(inputData);

        if (recipe == null || recipe.resultItem.prefab == null)
        {
            CancelProcess();
            return;
        }

        GameObject taken = TakeObject();
        Destroy(taken);

        GameObject result = Instantiate(recipe.resultItem.prefab, transform);
        ApplyKitchenItemDataToObject(result, recipe.resultItem);

        // The result is a loose kitchen item, never a grid placeable.
        PlaceableObject placeable = result.GetComponent<PlaceableObject>();
        if (placeable != null)
            Destroy(placeable);

        if (!TryPlaceObject(result))
        {
            Destroy(result);
            Log($"No se pudo colocar el resultado {recipe.resultItem.id}");
        }
        else
        {
            Log($"Cortado {inputData.id} -> {recipe.resultItem.id}");
        }

        CancelProcess();
    }

    /// <summary>
    /// The first recipe whose input matches wins; entries missing an input or a result are skipped.
    /// </summary>
    private CuttingRecipe GetRecipe(KitchenItemData inputItem)
    {
        if (inputItem == null || recipes == null)
            return null;

        for (int i = 0; i < recipes.Length; i++)
        {
            CuttingRecipe recipe = recipes[i];

            if (recipe == null || recipe.inputItem == null || recipe.resultItem == null)
                continue;

            if (recipe.inputItem == inputItem)
                return recipe;
        }

        return null;
    }

    private KitchenItemData GetKitchenItemData(GameObject obj)
    {
        if (obj == null)
            return null;

        KitchenItemInstance instance = obj.GetComponent<KitchenItemInstance>();
        return instance == null ? null : instance.ItemData;
    }

    private void ApplyKitchenItemDataToObject(GameObject obj, KitchenItemData itemData)
    {
        if (obj == null || itemData == null)
            return;

        KitchenItemInstance instance = obj.GetComponent<KitchenItemInstance>();
        if (instance == null)
            instance = obj.AddComponent<KitchenItemInstance>();

        instance.SetItemData(itemData);
    }

    private void Log(string message)
    {
        if (!debugLogs)
            return;

        Debug.Log($"[CuttingStation] {message}", this);
    }
}
