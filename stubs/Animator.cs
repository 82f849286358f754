// Stand-in for the Unity engine (no rendering): Animator, which stores the parameters the game sets.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// An animation controller. Nothing is animated: float and bool parameters are stored and can be
    /// read back with GetFloat / GetBool.
    /// </summary>
    public class Animator : Behaviour
    {
        [NonSerialized] private Dictionary<string, float> floats;
        [NonSerialized] private Dictionary<string, float> floatVelocities;
        [NonSerialized] private Dictionary<string, bool> bools;

        public void SetFloat(string name, float value)
        {
            Floats()[name] = value;
            Velocities()[name] = 0f;
        }

        /// <summary>Moves the parameter towards value, smoothed over dampTime seconds (critically damped), by one step of deltaTime.</summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            if (dampTime <= 0f)
            {
                SetFloat(name, value);
                return;
            }

            float current;
            Floats().TryGetValue(name, out current);
            float velocity;
            Velocities().TryGetValue(name, out velocity);

            Floats()[name] = Mathf.SmoothDampStep(current, value, ref velocity, dampTime, float.PositiveInfinity, deltaTime);
            Velocities()[name] = velocity;
        }

        public void SetBool(string name, bool value)
        {
            if (bools == null)
                bools = new Dictionary<string, bool>();

            bools[name] = value;
        }

        /// <summary>The stored float parameter (0 when never set).</summary>
        public float GetFloat(string name)
        {
            float value;
            Floats().TryGetValue(name, out value);
            return value;
        }

        /// <summary>The stored bool parameter (false when never set).</summary>
        public bool GetBool(string name)
        {
            bool value = false;
            if (bools != null)
                bools.TryGetValue(name, out value);
            return value;
        }

        private Dictionary<string, float> Floats()
        {
            return floats ?? (floats = new Dictionary<string, float>());
        }

        private Dictionary<string, float> Velocities()
        {
            return floatVelocities ?? (floatVelocities = new Dictionary<string, float>());
        }
    }
}
