/*
 * Drives a hold-action prompt: a fill image shows progress, and an icon image can follow the
 * current input device. While enabled, the prompt subscribes to GameInputManager's device-change
 * event. Each enable and each device change refreshes the icon from GameInputManager for the
 * configured action type.
 */
using UnityEngine;
using UnityEngine.UI;

public class HoldPromptUI : MonoBehaviour
{
    [Header("Progress")]
    [SerializeField] private Image fillImage;

    [SerializeField] private bool useDynamicInputIcon = true;
    [SerializeField] private InputActionIconType actionIconType = InputActionIconType.HoldInteract;
    [Header("Icon")]
    [SerializeField] private Image iconImage;
    [SerializeField] private bool hideIconIfMissing = true;

    private void Awake()
    {
        if (iconImage == null)
        {
            // Takes the first Image on this object or its children, inactive ones included.
            iconImage = GetComponentInChildren<Image>(true);
        }
    }

    private void OnEnable()
    {
        // If no GameInputManager exists at enable time, nothing subscribes and the icon changes
        // only on a later enable or a manual refresh.
        if (GameInputManager.Instance != null)
        {
            GameInputManager.Instance.OnInputDeviceChanged += HandleInputDeviceChanged;
        }

        RefreshDynamicIcon();
    }

    private void OnDisable()
    {
        if (GameInputManager.Instance != null)
        {
            GameInputManager.Instance.OnInputDeviceChanged -= HandleInputDeviceChanged;
        }
    }

    public void SetProgress(float value)
    {
        if (fillImage != null)
        {
            // Clamped, e.g. 1.3 fills fully and -1 empties the fill.
            fillImage.fillAmount = Mathf.Clamp01(value);
        }
    }

    public void ResetProgress()
    {
        SetProgress(0f);
    }

    public void SetIcon(Sprite sprite)
    {
        // A null sprite leaves the current icon untouched, unlike RefreshDynamicIcon, which
        // assigns whatever it receives.
        if (iconImage == null || sprite == null)
        {
            return;
        }

        iconImage.sprite = sprite;
        iconImage.enabled = true;
    }

    public void RefreshDynamicIcon()
    {
        if (!useDynamicInputIcon)
        {
            return;
        }

        if (iconImage == null)
        {
            return;
        }

        if (GameInputManager.Instance == null)
        {
            return;
        }

        Sprite icon = GameInputManager.Instance.GetIcon(actionIconType);

        iconImage.sprite = icon;

        // With hideIconIfMissing off, a missing icon leaves the image enabled with no sprite.
        if (hideIconIfMissing)
        {
            iconImage.enabled = icon != null;
        }
    }

    private void HandleInputDeviceChanged(InputDeviceType deviceType)
    {
        RefreshDynamicIcon();
    }
}
