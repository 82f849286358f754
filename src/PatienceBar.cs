using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Patience meter drawn as a fill image: full means plenty of patience, and the fill turns orange
/// when patience runs low.
/// </summary>
public class PatienceBar : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GameObject root;
    [SerializeField] private Image fillImage;

    [Header("Colors")]
    [SerializeField] private Color greenColor = new Color(0.3f, 0.8f, 0.3f, 1f);
    [SerializeField] private Color orangeColor = new Color(1f, 0.55f, 0.1f, 1f);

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

    public void SetProgress(float value01)
    {
        if (fillImage != null)
        {
            fillImage.fillAmount = Mathf.Clamp01(value01);
        }
    }

    public void SetVisible(bool visible)
    {
        GameObject target = root != null ? root : gameObject;
        target.SetActive(visible);
    }

    public void SetGreen()
    {
        if (fillImage != null)
        {
            fillImage.color = greenColor;
        }
    }

    public void SetOrange()
    {
        if (fillImage != null)
        {
            fillImage.color = orangeColor;
        }
    }
}
