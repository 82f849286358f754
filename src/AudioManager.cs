/*
 * Keeps one music AudioSource and one sound-effect AudioSource alive across scene loads. It plays
 * looping music chosen by scene name and one-shot effects at the stored volumes. The first
 * instance claims Instance and survives loads, while any later copy hands its assigned clips to it
 * and destroys itself. Awake creates the sources, loads saved volumes and applies them, in that
 * order, and later scene loads reach the shared PlayMusic check through PlayMusicForScene. The
 * volume setters clamp, apply and save to PlayerPrefs in one step.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class AudioManager : MonoBehaviour
{
    [Header("Audio Sources")]
    [SerializeField] private AudioSource musicSource;
    [SerializeField] private AudioSource sfxSource;

    [Header("Scene Music")]
    [SerializeField] private bool autoPlayMusicByScene = true;
    [SerializeField] private string menuSceneName = "MainMenu";
    [SerializeField] private string gameplaySceneName = "BurgerRestaurant";


    [Header("Music")]
    [SerializeField] private AudioClip menuMusic;
    [SerializeField] private AudioClip gameplayMusic;
    [SerializeField] private AudioClip gameplayRushMusic;

    [Header("SFX")]
    [SerializeField] private AudioClip buttonClickSound;
    [SerializeField] private AudioClip buttonNavigateSound;

    [Header("Volume")]
    [Range(0f, 1f)]
    [SerializeField] private float musicVolume = 0.6f;

    [Range(0f, 1f)]
    [SerializeField] private float sfxVolume = 0.8f;

    [Header("Save")]
    [SerializeField] private bool saveVolumeSettings = true;
    [SerializeField] private string musicVolumeKey = "DishDash_MusicVolume";
    [SerializeField] private string sfxVolumeKey = "DishDash_SfxVolume";

    public static AudioManager Instance { get; private set; }

    private void Awake()
    {
        // A duplicate, such as one placed in a later scene, gives its non-null clips to the
        // surviving instance so that scene's assignments still apply, and then it is removed.
        if (Instance != null && Instance != this)
        {
            Instance.CopyAssignedClipsFrom(this);
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        EnsureAudioSources();
        LoadVolumeSettings();
        ApplyVolumes();
    }

    private void OnEnable()
    {
        // OnEnable runs right after Awake, so Instance is already set here. A duplicate that is
        // being destroyed fails this check and never subscribes, and unsubscribing under the same
        // check keeps the pair balanced.
        if (Instance == this)
        {
            SceneManager.sceneLoaded += HandleSceneLoaded;
        }
    }

    private void OnDisable()
    {
        if (Instance == this)
        {
            SceneManager.sceneLoaded -= HandleSceneLoaded;
        }
    }

    private void Start()
    {
        if (!autoPlayMusicByScene)
        {
            return;
        }

        // Start covers the scene that was active when this object appeared, and later loads arrive
        // through HandleSceneLoaded. If both fire for the same scene, PlayMusic's same-clip check
        // keeps the track from restarting.
        PlayMusicForScene(SceneManager.GetActiveScene().name);
    }

    private void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (!autoPlayMusicByScene)
        {
            return;
        }

        PlayMusicForScene(scene.name);
    }

    /// <summary>
    /// Matches exact scene names, and any other scene leaves the current music playing unchanged.
    /// </summary>
    private void PlayMusicForScene(string sceneName)
    {
        if (sceneName == menuSceneName)
        {
            PlayMenuMusic();
            return;
        }

        if (sceneName == gameplaySceneName)
        {
            PlayGameplayMusic();
            return;
        }
    }

    public void PlayMenuMusic()
    {
        PlayMusic(menuMusic);
    }

    public void PlayGameplayMusic()
    {
        PlayMusic(gameplayMusic);
    }

    public void PlayGameplayRushMusic()
    {
        PlayMusic(gameplayRushMusic);
    }

    public void StopMusic()
    {
        if (musicSource == null)
        {
            return;
        }

        musicSource.Stop();
        musicSource.clip = null;
    }

    private void PlayMusic(AudioClip clip)
    {
        // Recreates the sources if they were destroyed before checking them.
        EnsureAudioSources();

        if (musicSource == null || clip == null)
        {
            return;
        }

        // Asking for the clip that is already playing does nothing, so repeated calls from scene
        // loads or mode changes don't restart the track from the beginning.
        if (musicSource.clip == clip && musicSource.isPlaying)
        {
            return;
        }

        musicSource.clip = clip;
        // Loop, 2D blend and volume are set again for every new clip, so a source that was changed
        // elsewhere still plays as music.
        musicSource.loop = true;
        musicSource.spatialBlend = 0f;
        musicSource.volume = musicVolume;
        musicSource.Play();
    }

    private void CopyAssignedClipsFrom(AudioManager other)
    {
        if (other == null)
        {
            return;
        }

        // Only assigned clips overwrite, so an empty slot on the duplicate never erases a clip the
        // surviving instance already has.
        if (other.menuMusic != null)
        {
            menuMusic = other.menuMusic;
        }

        if (other.gameplayMusic != null)
        {
            gameplayMusic = other.gameplayMusic;
        }

        if (other.gameplayRushMusic != null)
        {
            gameplayRushMusic = other.gameplayRushMusic;
        }

        if (other.buttonClickSound != null)
        {
            buttonClickSound = other.buttonClickSound;
        }

        if (other.buttonNavigateSound != null)
        {
            buttonNavigateSound = other.buttonNavigateSound;
        }
    }

    public void PlayButtonClick()
    {
        PlaySfx(buttonClickSound);
    }

    public void PlayButtonNavigate()
    {
        PlaySfx(buttonNavigateSound);
    }

    public void PlaySfx(AudioClip clip)
    {
        EnsureAudioSources();

        if (sfxSource == null || clip == null)
        {
            return;
        }

        // The source volume is refreshed before each one-shot, so a changed sfxVolume takes effect
        // on the next effect.
        sfxSource.volume = sfxVolume;
        sfxSource.PlayOneShot(clip);
    }

    public void SetMusicVolume(float value)
    {
        // Out-of-range input is clamped before it is applied to the live source and saved, so 1.4
        // becomes 1 and -0.2 becomes 0.
        musicVolume = Mathf.Clamp01(value);
        ApplyVolumes();
        SaveVolumeSettings();
    }

    public void SetSfxVolume(float value)
    {
        sfxVolume = Mathf.Clamp01(value);
        ApplyVolumes();
        SaveVolumeSettings();
    }

    public float GetMusicVolume()
    {
        return musicVolume;
    }

    public float GetSfxVolume()
    {
        return sfxVolume;
    }

    private void ApplyVolumes()
    {
        if (musicSource != null)
        {
            musicSource.volume = musicVolume;
        }

        if (sfxSource != null)
        {
            sfxSource.volume = sfxVolume;
        }
    }

    /// <summary>
    /// Keys that were never saved leave the inspector defaults in place. Saved values replace them
    /// before ApplyVolumes runs in Awake.
    /// </summary>
    private void LoadVolumeSettings()
    {
        if (!saveVolumeSettings)
        {
            return;
        }

        if (PlayerPrefs.HasKey(musicVolumeKey))
        {
            musicVolume = PlayerPrefs.GetFloat(musicVolumeKey);
        }

        if (PlayerPrefs.HasKey(sfxVolumeKey))
        {
            sfxVolume = PlayerPrefs.GetFloat(sfxVolumeKey);
        }
    }

    private void SaveVolumeSettings()
    {
        if (!saveVolumeSettings)
        {
            return;
        }

        // Both volumes are written together whichever one changed, and Save flushes them to disk
        // immediately.
        PlayerPrefs.SetFloat(musicVolumeKey, musicVolume);
        PlayerPrefs.SetFloat(sfxVolumeKey, sfxVolume);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Missing sources are created as children, so they persist with this object across scene
    /// loads. The playback flags are forced on every call, which also corrects sources assigned in
    /// the inspector: music never auto-plays and always loops, and effects don't loop.
    /// </summary>
    private void EnsureAudioSources()
    {
        if (musicSource == null)
        {
            GameObject musicObject = new GameObject("MusicSource");
            musicObject.transform.SetParent(transform);
            musicSource = musicObject.AddComponent<AudioSource>();
        }

        if (sfxSource == null)
        {
            GameObject sfxObject = new GameObject("SfxSource");
            sfxObject.transform.SetParent(transform);
            sfxSource = sfxObject.AddComponent<AudioSource>();
        }

        musicSource.playOnAwake = false;
        musicSource.loop = true;
        musicSource.spatialBlend = 0f;

        sfxSource.playOnAwake = false;
        sfxSource.loop = false;
    }
}
