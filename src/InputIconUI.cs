/*
 * Keeps one UI Image showing the prompt icon for its configured action. It refreshes when enabled,
 * when the action is changed through SetActionIconType, and whenever the manager reports a device
 * change.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputIconUI : MonoBehaviour
{
    [SerializeField] private Image targetImage;
    [SerializeField] private InputActionIconType actionIconType;

    [SerializeField] private bool hideIfMissingIcon = true;

    private void Awake()
    {
        if (targetImage == null)
        {
            // Without an assigned image, the Image on the same GameObject is used.
            targetImage = GetComponent<Image>();
        }
    }

    private void OnEnable()
    {
        // The handler is added only if the manager exists at enable time, and OnDisable removes it
        // again.
        if (GameInputManager.Instance != null)
        {
            GameInputManager.Instance.OnInputDeviceChanged += HandleInputDeviceChanged;
        }

        RefreshIcon();
    }

    private void OnDisable()
    {
        if (GameInputManager.Instance != null)
        {
            GameInputManager.Instance.OnInputDeviceChanged -= HandleInputDeviceChanged;
        }
    }

    public void SetActionIconType(InputActionIconType newActionIconType)
    {
        actionIconType = newActionIconType;
        RefreshIcon();
    }

    public void RefreshIcon()
    {
        if (targetImage == null)
        {
            return;
        }

        Sprite icon = null;

        if (GameInputManager.Instance != null)
        {
            icon = GameInputManager.Instance.GetIcon(actionIconType);
        }

        targetImage.sprite = icon;

        if (hideIfMissingIcon)
        {
            // With hiding turned off, the image stays enabled even when no sprite was found.
            targetImage.enabled = icon != null;
        }
    }

    private void HandleInputDeviceChanged(InputDeviceType deviceType)
    {
        // The passed type is not used, because RefreshIcon reads the current type from the
        // manager.
        RefreshIcon();
    }
}
