// Stand-in for the Unity engine (no rendering): Renderer, which records its materials and gives world bounds.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A drawable part of an object. Nothing is drawn: it records enabled and its materials, and its
    /// world <see cref="bounds"/> come from <see cref="localBounds"/> (a unit cube by default, as a
    /// default cube mesh) placed by the transform.
    /// </summary>
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        [SerializeField] private Bounds m_LocalBounds = new Bounds(Vector3.zero, Vector3.one);

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>The first material; setting it replaces the first slot.</summary>
        public Material material
        {
            get { return m_Materials != null && m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials == null || m_Materials.Length == 0)
                {
                    m_Materials = new Material[] { value };
                    return;
                }

                m_Materials[0] = value;
            }
        }

        /// <summary>A copy of the material slots; setting copies the given array.</summary>
        public Material[] materials
        {
            get { return CopyOf(m_Materials); }
            set { m_Materials = CopyOf(value); }
        }

        /// <summary>A copy of the material slots; setting copies the given array.</summary>
        public Material[] sharedMaterials
        {
            get { return CopyOf(m_Materials); }
            set { m_Materials = CopyOf(value); }
        }

        /// <summary>Host API: the box of the drawn mesh in the object's local space (Unity's Renderer.localBounds).</summary>
        public Bounds localBounds
        {
            get { return m_LocalBounds; }
            set { m_LocalBounds = value; }
        }

        /// <summary>World-space axis-aligned box around localBounds as placed by the transform.</summary>
        public Bounds bounds
        {
            get { return Bounds.FromLocalBox(transform, m_LocalBounds.center, m_LocalBounds.size); }
        }

        private static Material[] CopyOf(Material[] source)
        {
            if (source == null)
                return new Material[0];

            Material[] copy = new Material[source.Length];
            Array.Copy(source, copy, source.Length);
            return copy;
        }
    }
}
