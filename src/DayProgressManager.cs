/*
 * Keeps the current day number as a scene singleton, loads it from saved game data when saving is
 * enabled and shows it in a text label. A second instance destroys its own GameObject. Setting,
 * resetting and loading keep the day at 1 or more, and each change refreshes the label.
 */
using UnityEngine;
using TMPro;

public class DayProgressManager : MonoBehaviour
{
    public static DayProgressManager Instance { get; private set; }

    [Header("Day")]
    [SerializeField] private int startingDay = 1;

    [Header("Save Game")]
    [SerializeField] private bool useSaveGame = true;

    [Header("UI")]
    [SerializeField] private TMP_Text dayText;
    /// <summary>
    /// Composite format string where {0} receives the day number.
    /// </summary>
    [SerializeField] private string dayFormat = "Día {0}";

    private int currentDay;

    public int CurrentDay => currentDay;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        LoadDay();
        RefreshUI();
    }

    public void SetCurrentDay(int value)
    {
        currentDay = Mathf.Max(1, value);
        RefreshUI();
    }

    public void AdvanceDay()
    {
        currentDay++;
        RefreshUI();
    }

    public void ResetToStartingDay()
    {
        currentDay = Mathf.Max(1, startingDay);
        RefreshUI();
    }

    /// <summary>
    /// Goes through SaveGameManager, which saves the whole game rather than just the day; nothing
    /// happens when saving is off or no manager exists.
    /// </summary>
    public void SaveDay()
    {
        if (!useSaveGame)
            return;

        if (SaveGameManager.Instance != null)
        {
            SaveGameManager.Instance.SaveGame();
        }
    }

    public void DeleteSavedDay()
    {
        SaveGameManager.DeleteSaveFile();
        currentDay = Mathf.Max(1, startingDay);
        RefreshUI();
    }

    public void RefreshUI()
    {
        if (dayText != null)
        {
            dayText.text = string.Format(dayFormat, currentDay);
        }
    }

    private void LoadDay()
    {
        // A saved day is clamped to at least 1; without saved data, or with saving disabled,
        // startingDay is used.
        if (useSaveGame && SaveGameManager.TryLoadData(out SaveGameData data))
        {
            currentDay = Mathf.Max(1, data.currentDay);
            return;
        }

        currentDay = Mathf.Max(1, startingDay);
    }
}
