/*
 * Holds the current game mode as a scene singleton and applies it. Preparation enables the grid's
 * preparation mode and build input, service enables gameplay input, and then OnModeChanged is
 * raised. Setting the mode that is already active does nothing, so listeners only hear real
 * changes. Each switch also asks AudioManager for gameplay music, which keeps playing without a
 * restart if it is already on.
 */
using System;
using UnityEngine;

public class GameModeManager : MonoBehaviour
{
    [Header("Current Mode")]
    [SerializeField] private GameMode currentMode = GameMode.Preparation;

    [Header("References")]
    [SerializeField] private GridManager gridManager;
    [SerializeField] private InputReader inputReader;

    public static GameModeManager Instance { get; private set; }

    public event Action<GameMode> OnModeChanged;

    public GameMode CurrentMode => currentMode;

    public bool IsPreparationMode => currentMode == GameMode.Preparation;
    public bool IsServiceMode => currentMode == GameMode.Service;


    private void Awake()
    {
        // Later duplicates are destroyed. Unlike AudioManager, this object is not kept across
        // scene loads.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
    }


    private void Start()
    {

        // Done in Start so the other objects in the scene have run Awake first. The initial mode
        // is applied and announced once even though no setter was called.
        ApplyMode();
        PlayNormalGameplayMusic();
    }

    public void SetPreparationMode()
    {
        if (currentMode == GameMode.Preparation)
        {
            return;
        }

        currentMode = GameMode.Preparation;
        ApplyMode();
        PlayNormalGameplayMusic();
    }

    public void SetServiceMode()
    {
        if (currentMode == GameMode.Service)
        {
            return;
        }

        currentMode = GameMode.Service;
        ApplyMode();
        PlayNormalGameplayMusic();
    }

    public void ToggleMode()
    {
        if (currentMode == GameMode.Preparation)
        {
            SetServiceMode();
        }
        else
        {
            SetPreparationMode();
        }
    }

    private void ApplyMode()
    {
        bool isBuildModeEnabled = currentMode == GameMode.Preparation;

        if (gridManager != null)
        {
            gridManager.SetPreparationMode(isBuildModeEnabled);
        }

        if (inputReader != null)
        {
            if (isBuildModeEnabled)
            {
                inputReader.EnableBuildMode();
            }
            else
            {
                inputReader.EnableGameplay();
            }
        }

        // Raised after the grid and input are updated, so listeners see the new state.
        OnModeChanged?.Invoke(currentMode);
    }

    private void PlayNormalGameplayMusic()
    {
        if (AudioManager.Instance == null)
        {
            return;
        }

        AudioManager.Instance.PlayGameplayMusic();
    }

}
