// Stand-in for the Unity engine (no rendering): Behaviour, a component that can be enabled.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A component with an enabled flag. The player loop sends the lifecycle messages (Awake,
    /// OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy) by name, private
    /// methods included, to every Behaviour: stand-in ones as well as MonoBehaviours.
    /// </summary>
    public class Behaviour : Component
    {
        [NonSerialized] internal bool enabledValue = true;

        /// <summary>Awake has been called (happens on the first activation in the scene).</summary>
        [NonSerialized] internal bool awoken;

        /// <summary>Currently enabled and active: OnEnable was sent and OnDisable not yet.</summary>
        [NonSerialized] internal bool live;

        /// <summary>Start has been called.</summary>
        [NonSerialized] internal bool started;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value)
                    return;
                enabledValue = value;
                World.SyncState(this);
            }
        }
    }
}
