// Stand-in for the Unity engine (no rendering): Bounds, an axis-aligned box.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>An axis-aligned box given by its center and size.</summary>
    [Serializable]
    public struct Bounds : IEquatable<Bounds>
    {
        private Vector3 m_Center;
        private Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public Vector3 size
        {
            get { return m_Extents * 2f; }
            set { m_Extents = value * 0.5f; }
        }

        public Vector3 extents
        {
            get { return m_Extents; }
            set { m_Extents = value; }
        }

        public Vector3 min { get { return m_Center - m_Extents; } }

        public Vector3 max { get { return m_Center + m_Extents; } }

        /// <summary>Grows the box so it contains point.</summary>
        public void Encapsulate(Vector3 point)
        {
            Vector3 lo = min;
            Vector3 hi = max;
            lo = new Vector3(Math.Min(lo.x, point.x), Math.Min(lo.y, point.y), Math.Min(lo.z, point.z));
            hi = new Vector3(Math.Max(hi.x, point.x), Math.Max(hi.y, point.y), Math.Max(hi.z, point.z));
            m_Center = (lo + hi) * 0.5f;
            m_Extents = (hi - lo) * 0.5f;
        }

        /// <summary>
        /// World-space axis-aligned box around a local box (center, size) placed by a transform:
        /// scaled by the scales down the parent chain, rotated, then moved to the world position.
        /// </summary>
        internal static Bounds FromLocalBox(Transform transform, Vector3 localCenter, Vector3 localSize)
        {
            Vector3 scale = Vector3.one;
            for (Transform t = transform; t != null; t = t.parent)
                scale = Vector3.Scale(scale, t.localScale);

            Quaternion rotation = transform.rotation;
            Vector3 center = transform.position + rotation * Vector3.Scale(localCenter, scale);
            Vector3 half = Vector3.Scale(localSize, scale) * 0.5f;
            half = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z));

            // Each world extent is the sum of the rotated local extents' reach along that axis.
            // Near-zero reaches (float noise of quarter turns) are dropped so a box turned by 90
            // degrees keeps exact edges.
            Vector3 ax = rotation * new Vector3(1f, 0f, 0f);
            Vector3 ay = rotation * new Vector3(0f, 1f, 0f);
            Vector3 az = rotation * new Vector3(0f, 0f, 1f);
            Vector3 extents = new Vector3(
                Reach(ax.x, half.x) + Reach(ay.x, half.y) + Reach(az.x, half.z),
                Reach(ax.y, half.x) + Reach(ay.y, half.y) + Reach(az.y, half.z),
                Reach(ax.z, half.x) + Reach(ay.z, half.y) + Reach(az.z, half.z));

            return new Bounds(center, extents * 2f);
        }

        private static float Reach(float axisComponent, float halfSize)
        {
            float a = Math.Abs(axisComponent);
            if (a < 1e-5f)
                return 0f;
            if (a > 1f - 1e-5f)
                return halfSize;
            return a * halfSize;
        }

        /// <summary>True when the two boxes overlap with some depth on every axis (boxes that only touch do not).</summary>
        internal bool Overlaps(Bounds other)
        {
            Vector3 aMin = min, aMax = max, bMin = other.min, bMax = other.max;
            return aMin.x < bMax.x && aMax.x > bMin.x
                && aMin.y < bMax.y && aMax.y > bMin.y
                && aMin.z < bMax.z && aMax.z > bMin.z;
        }

        /// <summary>
        /// Slab test: distance along a unit-length ray to where it enters the box (negative when the
        /// origin is inside), or false when the ray's forward half misses it.
        /// </summary>
        internal bool IntersectRay(Vector3 origin, Vector3 direction, out float distance)
        {
            double tMin = double.NegativeInfinity;
            double tMax = double.PositiveInfinity;
            Vector3 lo = min, hi = max;
            float[] o = { origin.x, origin.y, origin.z };
            float[] d = { direction.x, direction.y, direction.z };
            float[] l = { lo.x, lo.y, lo.z };
            float[] h = { hi.x, hi.y, hi.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12)
                {
                    if (o[i] < l[i] || o[i] > h[i])
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                double t1 = (l[i] - o[i]) / (double)d[i];
                double t2 = (h[i] - o[i]) / (double)d[i];
                if (t1 > t2) { double t = t1; t1 = t2; t2 = t; }
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
            }
            if (tMax < tMin || tMax < 0.0)
            {
                distance = 0f;
                return false;
            }
            distance = (float)tMin;
            return true;
        }

        public bool Equals(Bounds other) { return m_Center.Equals(other.m_Center) && m_Extents.Equals(other.m_Extents); }
        public override bool Equals(object other) { return other is Bounds && Equals((Bounds)other); }
        public override int GetHashCode() { return m_Center.GetHashCode() ^ (m_Extents.GetHashCode() << 2); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", m_Center, m_Extents);
        }
    }
}
