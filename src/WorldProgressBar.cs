using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Progress bar shown above a station in the world, drawn as a fill image.
/// </summary>
public class WorldProgressBar : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GameObject root;
    [SerializeField] private Image fillImage;

    /// <summary>
    /// Without a root, showing and hiding switch this object itself.
    /// </summary>
    private void Awake()
    {
        if (root == null)
        {
            root = gameObject;
        }
    }

    public void SetVisible(bool visible)
    {
        GameObject target = root != null ? root : gameObject;

        // Only switched on change, since the stove calls this every frame.
        if (target.activeSelf != visible)
        {
            target.SetActive(visible);
        }
    }

    public void SetProgress(float value01)
    {
        if (fillImage != null)
        {
            fillImage.fillAmount = Mathf.Clamp01(value01);
        }
    }
}
