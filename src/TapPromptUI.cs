using UnityEngine;

/// <summary>
/// Tap prompt that briefly pops in scale when a tap action succeeds.
/// </summary>
public class TapPromptUI : MonoBehaviour
{
    [Header("Feedback")]
    [SerializeField] private Transform feedbackTarget;
    [SerializeField] private float punchScale = 1.25f;
    [SerializeField] private float feedbackDuration = 0.15f;

    private Vector3 baseScale = Vector3.one;
    private float feedbackTimeLeft;

    private void Awake()
    {
        if (feedbackTarget == null)
        {
            feedbackTarget = transform;
        }

        baseScale = feedbackTarget.localScale;
    }

    /// <summary>
    /// Jumps to the punch scale and eases back to the normal scale over feedbackDuration. A new tap
    /// restarts the pop.
    /// </summary>
    public void PlayTapFeedback()
    {
        if (feedbackTarget == null)
            return;

        feedbackTimeLeft = Mathf.Max(0f, feedbackDuration);
        ApplyScale();
    }

    /// <summary>
    /// The prompt object is switched off and on by its owner each frame, so the feedback is not
    /// reset on disable; it simply continues while the prompt is visible.
    /// </summary>
    private void Update()
    {
        if (feedbackTimeLeft <= 0f)
            return;

        feedbackTimeLeft -= Time.deltaTime;

        if (feedbackTimeLeft < 0f)
            feedbackTimeLeft = 0f;

        ApplyScale();
    }

    private void ApplyScale()
    {
        if (feedbackTarget == null)
            return;

        float t = feedbackDuration <= 0f ? 0f : feedbackTimeLeft / feedbackDuration;
        feedbackTarget.localScale = baseScale * Mathf.Lerp(1f, punchScale, t);
    }
}
