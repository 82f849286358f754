/*
 * Runs a countdown for one in-game day, driven by Update while the game is in service mode, or
 * ticking on its own when auto start is off. Each frame TickDayTimer lowers remainingTime,
 * switches to rush music once the remaining fraction drops to rushMusicRemainingPercent, and
 * refreshes the progress bar, slider and clock text. When time runs out, EndDay raises OnDayEnded
 * and starts a coroutine. That coroutine waits until no CustomerGroup objects remain and then asks
 * DaySummaryManager to show the summary once for that day. StartDay and ResetDay restore the full
 * duration, clear the flags and cancel any pending summary wait.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DayTimerManager : MonoBehaviour
{
    public static DayTimerManager Instance { get; private set; }

    public event System.Action OnDayEnded;

    [Header("Summary")]
    [SerializeField] private DaySummaryManager daySummaryManager;

    [Header("Day Time")]
    [SerializeField] private float dayDuration = 180f;

    /// <summary>
    /// When false, Update never starts the day itself, so StartDay has to be called before
    /// TickDayTimer does anything.
    /// </summary>
    [SerializeField] private bool autoStartInServiceMode = true;
    [SerializeField] private bool resetWhenLeavingServiceMode = true;

    [Header("HUD")]
    [SerializeField] private Image dayProgressFill;
    [SerializeField] private Slider dayProgressSlider;
    [SerializeField] private TMP_Text dayTimeText;

    [Header("Music")]
    [SerializeField] private bool changeMusicNearEnd = true;
    /// <summary>
    /// This is the fraction of the day still left when rush music begins. With 180 s and 0.20, that
    /// is at 36 s remaining.
    /// </summary>
    [Range(0.05f, 0.50f)]
    [SerializeField] private float rushMusicRemainingPercent = 0.20f;

    [SerializeField] private bool showSummaryWhenAllCustomersLeave = true;
    [SerializeField] private float summaryCheckInterval = 0.5f;
    /// <summary>
    /// An extra wait after the last group disappears, followed by one more check before the
    /// summary.
    /// </summary>
    [SerializeField] private float summaryDelayAfterNoCustomers = 0.5f;

    [Header("Display")]
    [SerializeField] private bool showRemainingTime = true;

    [Header("Debug")]
    [SerializeField] private bool debugLogs = false;

    private float remainingTime;
    private bool isRunning;
    private bool hasStarted;
    private bool isDayEnded;
    private bool summaryShown;
    private bool rushMusicStarted;

    private Coroutine summaryRoutine;

    public bool IsRunning => isRunning;
    public bool HasStarted => hasStarted;
    public bool IsDayEnded => isDayEnded;
    public float RemainingTime => remainingTime;
    public float DayDuration => dayDuration;

    /// <summary>
    /// Gives the fraction of the day still remaining, running from 1 down to 0. For example, 45 s
    /// left of 180 gives 0.25. A zero or negative duration yields 0 instead of dividing by zero.
    /// </summary>
    public float Progress01
    {
        get
        {
            if (dayDuration <= 0f)
                return 0f;

            return Mathf.Clamp01(remainingTime / dayDuration);
        }
    }

    /// <summary>
    /// Customers may spawn only between StartDay and EndDay, and only while the timer is running.
    /// </summary>
    public bool CanSpawnCustomers => hasStarted && !isDayEnded && isRunning;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        if (daySummaryManager == null)
            daySummaryManager = FindFirstObjectByType<DaySummaryManager>();

        remainingTime = dayDuration;
        RefreshHUD();
    }

    private void Update()
    {
        // After the day ends, Update does nothing, even outside service mode. Only StartDay or
        // ResetDay clears this state.
        if (isDayEnded)
            return;

        if (!autoStartInServiceMode)
        {
            TickDayTimer();
            return;
        }

        bool shouldRun = GameModeManager.Instance != null && GameModeManager.Instance.IsServiceMode;

        if (!shouldRun)
        {
            // Runs on every frame spent outside service mode, so the next entry into service mode
            // starts a fresh day through StartDay.
            if (resetWhenLeavingServiceMode)
                ResetDay();

            return;
        }

        if (!hasStarted)
            StartDay();

        TickDayTimer();
    }

    public void StartDay()
    {
        remainingTime = dayDuration;

        hasStarted = true;
        isRunning = true;
        isDayEnded = false;
        summaryShown = false;
        rushMusicStarted = false;

        PlayNormalGameplayMusic();

        // Cancels a summary wait left over from an earlier day so that it cannot show during the
        // new one.
        if (summaryRoutine != null)
        {
            StopCoroutine(summaryRoutine);
            summaryRoutine = null;
        }

        RefreshHUD();

        Log("Día iniciado.");
    }

    public void EndDay()
    {
        // This guard makes OnDayEnded and the summary wait happen once per day.
        if (isDayEnded)
            return;

        // Forcing zero makes the HUD show an empty bar and 00:00, even if the last frame overshot
        // below zero.
        remainingTime = 0f;
        isRunning = false;
        isDayEnded = true;

        RefreshHUD();

        OnDayEnded?.Invoke();

        Log("Día terminado. No entran más clientes.");

        if (showSummaryWhenAllCustomersLeave)
        {
            if (summaryRoutine != null)
                StopCoroutine(summaryRoutine);

            summaryRoutine = StartCoroutine(WaitUntilNoCustomerGroupsThenShowSummary());
        }
    }

    public void ResetDay()
    {
        remainingTime = dayDuration;
        isRunning = false;
        hasStarted = false;
        isDayEnded = false;
        summaryShown = false;
        rushMusicStarted = false;

        PlayNormalGameplayMusic();

        if (summaryRoutine != null)
        {
            StopCoroutine(summaryRoutine);
            summaryRoutine = null;
        }

        RefreshHUD();
    }

    private void TickDayTimer()
    {
        if (!isRunning)
            return;

        if (isDayEnded)
            return;

        remainingTime -= Time.deltaTime;

        // Checked before the end test, so rush music still starts when a single frame jumps from
        // above the threshold straight to zero.
        CheckRushMusic();

        if (remainingTime <= 0f)
        {
            EndDay();
            return;
        }

        RefreshHUD();
    }

    private void CheckRushMusic()
    {
        if (!changeMusicNearEnd)
            return;

        if (rushMusicStarted)
            return;

        if (dayDuration <= 0f)
            return;

        float percent = remainingTime / dayDuration;

        if (percent > rushMusicRemainingPercent)
            return;

        rushMusicStarted = true;

        PlayRushGameplayMusic();
    }

    private IEnumerator WaitUntilNoCustomerGroupsThenShowSummary()
    {
        // Waits one frame before the first check.
        yield return null;

        while (HasActiveCustomerGroups())
        {
            LogActiveCustomerGroups();
            yield return new WaitForSeconds(summaryCheckInterval);
        }

        yield return new WaitForSeconds(summaryDelayAfterNoCustomers);

        // A group that appeared during the delay stops the coroutine here, and the summary is not
        // shown.
        if (HasActiveCustomerGroups())
            yield break;

        ShowSummary();
    }

    private void ShowSummary()
    {
        // The flag is set before the lookup, so a missing DaySummaryManager also counts as shown
        // until the next StartDay or ResetDay.
        if (summaryShown)
            return;

        summaryShown = true;

        if (daySummaryManager == null)
            daySummaryManager = FindFirstObjectByType<DaySummaryManager>();

        if (daySummaryManager != null)
        {
            daySummaryManager.ShowSummary();
        }
        else
        {
            Debug.LogWarning("[DayTimerManager] No hay DaySummaryManager en escena.", this);
        }

        Log("Resumen del día mostrado.");
    }

    private bool HasActiveCustomerGroups()
    {
        // Any CustomerGroup found in the scene counts as active, whatever its State.
        CustomerGroup[] groups = FindObjectsByType<CustomerGroup>(FindObjectsSortMode.None);

        return groups != null && groups.Length > 0;
    }

    private void LogActiveCustomerGroups()
    {
        if (!debugLogs)
            return;

        CustomerGroup[] groups = FindObjectsByType<CustomerGroup>(FindObjectsSortMode.None);

        if (groups == null || groups.Length == 0)
            return;

        for (int i = 0; i < groups.Length; i++)
        {
            if (groups[i] == null)
                continue;

            Debug.Log($"[DayTimerManager] Esperando a que desaparezca: {groups[i].name} | State={groups[i].State}", groups[i]);
        }
    }

    private void RefreshHUD()
    {
        float progress = Progress01;

        if (dayProgressFill != null)
            dayProgressFill.fillAmount = progress;

        if (dayProgressSlider != null)
            dayProgressSlider.value = progress;

        if (dayTimeText != null)
        {
            if (showRemainingTime)
                dayTimeText.text = FormatTime(remainingTime);
            else
                dayTimeText.text = "";
        }
    }

    private string FormatTime(float time)
    {
        // Rounds up so that a partial second still shows. For example, 61.2 s becomes 62 and
        // prints "01:02".
        int total = Mathf.CeilToInt(Mathf.Max(0f, time));
        int minutes = total / 60;
        int seconds = total % 60;

        return $"{minutes:00}:{seconds:00}";
    }

    private void PlayNormalGameplayMusic()
    {
        if (AudioManager.Instance == null)
            return;

        AudioManager.Instance.PlayGameplayMusic();
    }

    private void PlayRushGameplayMusic()
    {
        if (AudioManager.Instance == null)
            return;

        AudioManager.Instance.PlayGameplayRushMusic();
    }

    private void Log(string message)
    {
        if (!debugLogs)
            return;

        Debug.Log("[DayTimerManager] " + message, this);
    }
}
