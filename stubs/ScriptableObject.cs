// Stand-in for the Unity engine (no rendering): ScriptableObject, a data asset outside the scene.
namespace UnityEngine
{
    /// <summary>
    /// A data asset: an Object that is not part of any scene. CreateInstance sends Awake, then
    /// OnEnable, as Unity does when an asset is loaded; Destroy (or EngineLoop.Reset) sends
    /// OnDisable, then OnDestroy.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T asset = (T)World.CreateInstanceOf(typeof(T));
            World.assets.Add(asset);
            Messages.Call(asset, "Awake");
            if (!asset.isDestroyed)
                Messages.Call(asset, "OnEnable");
            return asset;
        }
    }
}
