using UnityEngine;

/// <summary>
/// Holds one loose object on a counter during service. Callers parent and pose the object before
/// handing it over; the storage only records it and can play a place sound.
/// </summary>
public class CounterRuntimeStorage : MonoBehaviour
{
    [Header("Audio - Place Object")]
    [SerializeField] private AudioSource placeSfxSource;
    [SerializeField] private AudioClip placeObjectSound;
    [SerializeField] private bool createPlaceAudioSourceIfMissing = true;
    [Range(0.0f, 3.0f)]
    [SerializeField] private float placeObjectVolumeMultiplier = 1.0f;
    [Range(0.0f, 1.0f)]
    [SerializeField] private float placeObjectSpatialBlend = 0.9f;
    [SerializeField] private float placeObjectMinDistance = 1.5f;
    [SerializeField] private float placeObjectMaxDistance = 20.0f;

    private GameObject currentObject;

    public bool HasObject => currentObject != null;
    public GameObject CurrentObject => currentObject;

    private void Awake()
    {
        EnsurePlaceSfxSource();
    }

    /// <summary>
    /// Silent; callers wanting the place sound pass true.
    /// </summary>
    public bool TrySetObject(GameObject obj)
    {
        return TrySetObject(obj, false);
    }

    /// <summary>
    /// Refused for null or while another object is held. The object keeps the pose the caller gave
    /// it.
    /// </summary>
    public bool TrySetObject(GameObject obj, bool playSound)
    {
        if (obj == null || currentObject != null)
            return false;

        currentObject = obj;

        if (playSound)
        {
            PlayPlaceObjectSound();
        }

        return true;
    }

    /// <summary>
    /// Releases the held object and returns it; it stays parented here until the caller moves it.
    /// </summary>
    public GameObject TakeObject()
    {
        if (currentObject == null)
            return null;

        GameObject obj = currentObject;
        currentObject = null;

        return obj;
    }

    private void EnsurePlaceSfxSource()
    {
        if (placeSfxSource == null && createPlaceAudioSourceIfMissing)
        {
            placeSfxSource = gameObject.AddComponent<AudioSource>();
        }

        if (placeSfxSource == null)
            return;

        placeSfxSource.playOnAwake = false;
        placeSfxSource.loop = false;
        placeSfxSource.spatialBlend = placeObjectSpatialBlend;
        placeSfxSource.minDistance = placeObjectMinDistance;
        placeSfxSource.maxDistance = placeObjectMaxDistance;
        placeSfxSource.rolloffMode = AudioRolloffMode.Linear;
    }

    private void PlayPlaceObjectSound()
    {
        if (placeObjectSound == null)
            return;

        EnsurePlaceSfxSource();

        if (placeSfxSource == null)
            return;

        placeSfxSource.volume = GetCurrentSfxVolume() * placeObjectVolumeMultiplier;
        placeSfxSource.spatialBlend = placeObjectSpatialBlend;
        placeSfxSource.minDistance = placeObjectMinDistance;
        placeSfxSource.maxDistance = placeObjectMaxDistance;
        placeSfxSource.PlayOneShot(placeObjectSound);
    }

    private float GetCurrentSfxVolume()
    {
        if (AudioManager.Instance == null)
            return 1f;

        return AudioManager.Instance.GetSfxVolume();
    }
}
