using UnityEngine;

/// <summary>
/// What a stove turns an item into, how long it takes, and how the cooking looks and sounds.
/// </summary>
[CreateAssetMenu(fileName = "StoveCookingRecipe", menuName = "Dish Dash/Kitchen/Stove Cooking Recipe")]
public class StoveCookingRecipeData : ScriptableObject
{
    [Header("Items")]
    public KitchenItemData inputItem;
    public KitchenItemData resultItem;

    [Header("Cooking")]
    public float cookingTime = 5f;
    public StoveRecipeVisualMode visualMode = StoveRecipeVisualMode.ProgressBar;

    [Header("Effects")]
    public GameObject fryingParticlesPrefab;
    public GameObject smokeParticlesPrefab;
    public AudioClip cookingLoopSound;
}
