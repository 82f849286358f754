/*
 * Holds the player's money as a single scene-wide instance, loading it from save data or from a
 * starting value in Awake. Every change goes through NotifyMoneyChanged, which rewrites any
 * assigned text labels and then raises OnMoneyChanged with the new total. Spend and RefundSpend
 * also report to DaySummaryManager so that the day's spending tally stays in step. AddMoney and
 * SetMoney do not report to it.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class CurrencyManager : MonoBehaviour
{
    public static CurrencyManager Instance { get; private set; }

    public event System.Action<int> OnMoneyChanged;

    [Header("Starting Money")]
    [SerializeField] private int startingMoney = 1280;

    [Header("Save Game")]
    [SerializeField] private bool useSaveGame = true;

    [Header("Optional UI")]
    [SerializeField] private List<TMP_Text> textCashTargets = new List<TMP_Text>();

    private int currentMoney;

    public int CurrentMoney => currentMoney;

    private void Awake()
    {
        // A second copy destroys its own GameObject and stops, so the first instance keeps the
        // balance it loaded.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        LoadMoney();
        RefreshUI();
    }

    private void Start()
    {
        // Raised again in Start so that listeners which subscribed after this Awake still receive
        // the starting balance.
        OnMoneyChanged?.Invoke(currentMoney);
    }

    public bool CanAfford(int amount)
    {
        // A zero or negative cost counts as free and is always affordable.
        if (amount <= 0)
            return true;

        return currentMoney >= amount;
    }

    public bool Spend(int amount)
    {
        // Zero or negative amounts report success without touching the balance or the day tally.
        if (amount <= 0)
            return true;

        if (!CanAfford(amount))
            return false;

        currentMoney -= amount;

        if (DaySummaryManager.Instance != null)
            DaySummaryManager.Instance.RegisterSpend(amount);

        NotifyMoneyChanged();

        return true;
    }

    public void AddMoney(int amount)
    {
        if (amount <= 0)
            return;

        currentMoney += amount;

        NotifyMoneyChanged();
    }

    public void RefundSpend(int amount)
    {
        if (amount <= 0)
            return;

        currentMoney += amount;

        // Reported as a negative spend so the day total drops by the refund. For example, spending
        // 50 and then refunding 20 leaves a net 30.
        if (DaySummaryManager.Instance != null)
            DaySummaryManager.Instance.RegisterSpend(-amount);

        NotifyMoneyChanged();
    }

    public void SetMoney(int amount)
    {
        currentMoney = Mathf.Max(0, amount);
        NotifyMoneyChanged();
    }

    public void SaveMoney()
    {
        if (!useSaveGame)
            return;

        // This only requests a save, and SaveGameManager decides what gets written.
        if (SaveGameManager.Instance != null)
            SaveGameManager.Instance.SaveGame();
    }

    public void ResetMoneyToStartingValue()
    {
        currentMoney = startingMoney;
        NotifyMoneyChanged();
    }

    public void DeleteSavedMoney()
    {
        // This runs even when useSaveGame is off.
        SaveGameManager.DeleteSaveFile();
        currentMoney = startingMoney;
        NotifyMoneyChanged();
    }

    private void LoadMoney()
    {
        if (useSaveGame && SaveGameManager.TryLoadData(out SaveGameData data))
        {
            // Clamped so that a negative saved value loads as 0.
            currentMoney = Mathf.Max(0, data.currentMoney);
            return;
        }

        currentMoney = startingMoney;
    }

    private void NotifyMoneyChanged()
    {
        RefreshUI();
        OnMoneyChanged?.Invoke(currentMoney);
    }

    private void RefreshUI()
    {
        string value = currentMoney.ToString();

        for (int i = 0; i < textCashTargets.Count; i++)
        {
            if (textCashTargets[i] != null)
                textCashTargets[i].text = value;
        }
    }
}
