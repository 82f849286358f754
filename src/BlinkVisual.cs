/*
 * Flashes a UI Image on and off once a caller-supplied progress value drops to or below a
 * threshold, and flashes faster as progress nears zero. UpdateBlink stores the clamped progress
 * and switches blinking on or off. Update then toggles the Image's enabled flag from a sine wave.
 * The image is forced visible whenever blinking stops and whenever the component is enabled or
 * disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlinkVisual : MonoBehaviour
{
    [Header("Threshold")]
    [SerializeField][Range(0f, 1f)] private float startBlinkAtProgress = 0.3f;

    [Header("Blink")]
    [SerializeField] private Image targetImage;

    [Header("Speed")]
    [SerializeField] private float minBlinkSpeed = 4f;
    [SerializeField] private float maxBlinkSpeed = 12f;

    private bool isBlinking;
    /// <summary>
    /// Starts at 1, so danger reads 0 until UpdateBlink supplies a real value.
    /// </summary>
    private float currentProgress = 1f;

    private void Awake()
    {
        AutoFindReferences();
        StopBlink();
    }

    private void OnEnable()
    {
        AutoFindReferences();
        SetVisible(true);
    }

    private void Update()
    {
        if (!isBlinking || targetImage == null)
        {
            return;
        }

        float danger01 = GetDanger01();
        float blinkSpeed = Mathf.Lerp(minBlinkSpeed, maxBlinkSpeed, danger01);

        // Each sine half-cycle is one on or off phase lasting about π/blinkSpeed seconds, e.g.
        // about 0.79 s at speed 4.
        bool visible = Mathf.Sin(Time.time * blinkSpeed) > 0f;
        SetVisible(visible);
    }

    private void OnDisable()
    {
        SetVisible(true);
    }

    public void UpdateBlink(float progress01)
    {
        currentProgress = Mathf.Clamp01(progress01);

        if (currentProgress > startBlinkAtProgress)
        {
            StopBlink();
            return;
        }

        StartBlink();
    }

    public void StartBlink()
    {
        isBlinking = true;
    }

    public void StopBlink()
    {
        isBlinking = false;
        SetVisible(true);
    }

    public void SetStartBlinkAtProgress(float value)
    {
        startBlinkAtProgress = Mathf.Clamp01(value);
    }

    private void AutoFindReferences()
    {
        if (targetImage == null)
        {
            targetImage = GetComponent<Image>();
        }
    }

    private float GetDanger01()
    {
        // A zero threshold would give InverseLerp an empty range, so full danger is returned
        // instead.
        if (startBlinkAtProgress <= 0f)
        {
            return 1f;
        }

        // Maps the threshold to 0 and zero progress to 1. With threshold 0.3 and progress 0.15
        // this gives 0.5, so Update picks speed Lerp(4, 12, 0.5) = 8.
        return Mathf.InverseLerp(startBlinkAtProgress, 0f, currentProgress);
    }

    private void SetVisible(bool visible)
    {
        if (targetImage != null)
        {
            targetImage.enabled = visible;
        }
    }
}
