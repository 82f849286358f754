using UnityEngine;

/// <summary>
/// Elemento de cocina donde se puede colocar, transformar o retirar un objeto.
/// 
/// Puede ser:
/// - estación automática
/// - mesa
/// - suelo
/// - frigorífico/congelador
/// - caja de frescos
/// - encimera
/// - estación especial
/// 
/// Por defecto actúa como una mesa/counter normal:
/// puede guardar un objeto, pero no procesarlo automáticamente.
/// Las clases hijas sobrescriben los métodos según se comporten.
/// </summary>
public class ProcessStation : MonoBehaviour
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

    protected GameObject currentObject;

    public bool HasObject => currentObject != null;
    public GameObject CurrentObject => currentObject;

    protected virtual void Awake()
    {
        EnsurePlaceSfxSource();
    }

    /// <summary>
    /// Por defecto, una mesa/soporte acepta lo que el player le ponga.
    /// </summary>
    public virtual bool CanPlaceObject(GameObject obj)
    {
        // The base version has no type check; an item's validGameplaySupports is not consulted
        // here.
        return obj != null && currentObject == null;
    }

    /// <summary>
    /// Coloca el objeto dentro de este soporte.
    /// Por defecto solo guarda currentObject.
    /// </summary>
    public virtual bool TryPlaceObject(GameObject obj)
    {
        // The one-argument overload stays silent. Callers wanting the place sound must pass true.
        return TryPlaceObject(obj, false);
    }

    public virtual bool TryPlaceObject(GameObject obj, bool playSound)
    {
        // This goes through the virtual CanPlaceObject, so a subclass's rules also govern
        // placement with sound.
        if (!CanPlaceObject(obj))
            return false;

        ApplyStationTransform(obj);
        currentObject = obj;

        if (playSound)
        {
            PlayPlaceObjectSound();
        }

        return true;
    }

    /// <summary>
    /// Por defecto se puede retirar lo que haya encima.
    /// </summary>
    public virtual bool CanTakeObject()
    {
        return currentObject != null;
    }

    /// <summary>
    /// Devuelve el objeto que hay dentro y lo libera de este soporte.
    /// </summary>
    public virtual GameObject TakeObject()
    {
        if (currentObject == null)
            return null;

        GameObject obj = currentObject;
        currentObject = null;

        return obj;
    }

    /// <summary>
    /// Por defecto, una mesa/soporte NO procesa nada.
    /// </summary>
    public virtual bool CanProcess()
    {
        return false;
    }

    /// <summary>
    /// Se usa cuando la estación deja de tener el objeto
    /// pero no queremos destruirlo porque será sustituido.
    /// Ejemplo: suelo/frigo/caja de frescos.
    /// </summary>
    public virtual void ClearObject()
    {
        currentObject = null;
    }

    /// <summary>
    /// Soporte gameplay que representa esta estación.
    /// Por defecto es Counter.
    /// </summary>
    protected virtual KitchenGameplaySupportType GetStationSupportType()
    {
        return KitchenGameplaySupportType.Counter;
    }

    /// <summary>
    /// Coloca el objeto visualmente dentro de la estación.
    /// Usa la posición relativa de KitchenItemData para el soporte de la estación.
    /// </summary>
    protected void ApplyStationTransform(GameObject obj)
    {
        if (obj == null)
            return;

        // Object keeps its previous local pose if it has no item data.
        obj.transform.SetParent(transform, false);

        KitchenItemInstance instance = obj.GetComponent<KitchenItemInstance>();

        if (instance == null || instance.ItemData == null)
            return;

        KitchenItemData itemData = instance.ItemData;

        KitchenGameplaySupportType supportType = GetStationSupportType();

        obj.transform.localPosition = itemData.GetLocalPositionForSupport(supportType);
        obj.transform.localRotation = Quaternion.Euler(
            itemData.GetLocalRotationForSupport(supportType)
        );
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

        // With no AudioManager the global volume counts as 1.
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
