using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Owns the game's single save file, a JSON file under Application.persistentDataPath holding money,
/// day and placed furniture. When present in the scene it also loads the saved layout at start.
/// </summary>
public class SaveGameManager : MonoBehaviour
{
    private const string SaveFileName = "savegame.json";

    public static SaveGameManager Instance { get; private set; }

    [Header("References")]
    [SerializeField] private PlacementSaveManager placementSaveManager;

    [Header("Load")]
    [SerializeField] private bool loadLayoutOnStart = true;

    [Header("Debug")]
    [SerializeField] private bool debugLogs;

    private static string SaveFilePath => Path.Combine(Application.persistentDataPath, SaveFileName);

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Runs after every Awake, so the grid's cells exist when the layout is placed. Money and day
    /// load themselves from the file in their own Awake.
    /// </summary>
    private void Start()
    {
        if (!loadLayoutOnStart)
            return;

        SaveGameData data;
        if (!TryLoadData(out data))
            return;

        AutoFindReferences();

        if (placementSaveManager == null)
        {
            Log("No hay PlacementSaveManager: no se carga el mobiliario.");
            return;
        }

        placementSaveManager.LoadPlacedObjects(data.placedObjects);
        Log($"Mobiliario cargado: {data.placedObjects.Count} objetos.");
    }

    /// <summary>
    /// Writes the whole game. Passing a layout saves that list; null captures the furniture now in
    /// the scene. Anything with no source in the scene (no currency, day or placement manager) keeps
    /// the value already in the file.
    /// </summary>
    public void SaveGame(List<PlacedObjectSaveData> placedObjectsOverride = null)
    {
        SaveGameData data;
        if (!TryLoadData(out data))
        {
            data = new SaveGameData();
        }

        if (CurrencyManager.Instance != null)
        {
            data.currentMoney = CurrencyManager.Instance.CurrentMoney;
        }

        if (DayProgressManager.Instance != null)
        {
            data.currentDay = DayProgressManager.Instance.CurrentDay;
        }

        AutoFindReferences();

        if (placedObjectsOverride != null)
        {
            data.placedObjects = new List<PlacedObjectSaveData>(placedObjectsOverride);
        }
        else if (placementSaveManager != null)
        {
            data.placedObjects = placementSaveManager.CapturePlacedObjects();
        }

        try
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(SaveFilePath, JsonUtility.ToJson(data));
            Log($"Partida guardada en {SaveFilePath}");
        }
        catch (Exception exception)
        {
            Debug.LogWarning($"[SaveGameManager] No se pudo guardar: {exception.Message}");
        }
    }

    /// <summary>
    /// False when there is no save file or it cannot be read. A file without a furniture list gives
    /// an empty one.
    /// </summary>
    public static bool TryLoadData(out SaveGameData data)
    {
        data = null;

        if (!File.Exists(SaveFilePath))
            return false;

        try
        {
            data = JsonUtility.FromJson<SaveGameData>(File.ReadAllText(SaveFilePath));
        }
        catch (Exception exception)
        {
            Debug.LogWarning($"[SaveGameManager] Guardado ilegible: {exception.Message}");
            data = null;
        }

        if (data == null)
            return false;

        if (data.placedObjects == null)
        {
            data.placedObjects = new List<PlacedObjectSaveData>();
        }

        return true;
    }

    public static void DeleteSaveFile()
    {
        if (File.Exists(SaveFilePath))
        {
            File.Delete(SaveFilePath);
        }
    }

    private void AutoFindReferences()
    {
        if (placementSaveManager == null)
        {
            placementSaveManager = FindFirstObjectByType<PlacementSaveManager>();
        }
    }

    private void Log(string message)
    {
        if (!debugLogs)
            return;

        Debug.Log($"[SaveGameManager] {message}", this);
    }
}
