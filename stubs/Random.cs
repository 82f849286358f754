// Stand-in for the Unity engine (no rendering): Random, a seedable generator.
using System;

namespace UnityEngine
{
    /// <summary>The engine's shared random generator.</summary>
    public static class Random
    {
        private static System.Random generator = new System.Random();

        /// <summary>Seeds the generator so a run's sequence repeats (host and tests).</summary>
        public static void InitState(int seed)
        {
            generator = new System.Random(seed);
        }

        /// <summary>A float from min to max, both included.</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            // 2^24 + 1 equally spaced steps so both ends can come out.
            double t = generator.Next(0, (1 << 24) + 1) / (double)(1 << 24);
            return (float)(minInclusive + (maxInclusive - minInclusive) * t);
        }

        /// <summary>An int from min (included) to max (excluded); min when max is not above min.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive)
                return minInclusive;
            return generator.Next(minInclusive, maxExclusive);
        }
    }
}
