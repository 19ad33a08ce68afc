// Stand-in for UnityEngine.Random: the engine's shared random source (a xorshift128 generator,
// seeded from the clock at start).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint s0, s1, s2, s3;

        static Random() { Seed(Environment.TickCount); }

        static void Seed(int seed)
        {
            // Spread the seed over the four words with a 32-bit LCG; the state must not be all zero.
            uint v = (uint)seed;
            s0 = v = v * 1812433253u + 1u;
            s1 = v = v * 1812433253u + 1u;
            s2 = v = v * 1812433253u + 1u;
            s3 = v * 1812433253u + 1u;
            if ((s0 | s1 | s2 | s3) == 0) s0 = 1;
        }

        static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        /// <summary>A float in [min, max], both ends included.</summary>
        public static float Range(float min, float max) => min + (max - min) * (float)(Next() / (double)uint.MaxValue);

        /// <summary>An int from min towards max, max excluded (min if they are equal; max &lt; min counts down).</summary>
        public static int Range(int min, int max)
        {
            if (max == min) return min;
            long span = Math.Abs((long)max - min);
            long step = (long)(Next() % (ulong)span);
            return (int)(max > min ? min + step : min - step);
        }
    }
}
