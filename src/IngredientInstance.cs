using UnityEngine;

/// <summary>
/// Remembers which ingredient prefab an item was taken from, so only that station refunds it.
/// </summary>
public class IngredientInstance : MonoBehaviour
{
    [SerializeField] private GameObject sourcePrefab;

    public GameObject SourcePrefab => sourcePrefab;

    public void SetSourcePrefab(GameObject prefab)
    {
        sourcePrefab = prefab;
    }
}
