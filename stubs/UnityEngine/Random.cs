// Stand-in for the Unity engine: UnityEngine.Random, a deterministic xorshift128 generator. Written from the calls in src/, not Unity's code.
using System;

namespace UnityEngine
{
    public static class Random
    {
        // The generator's whole state; reading and writing Random.state round-trips it.
        [Serializable]
        public struct State
        {
            internal uint s0, s1, s2, s3;
        }

        static State s = Seeded(Environment.TickCount ^ Guid.NewGuid().GetHashCode());

        static State Seeded(int seed)
        {
            State st;
            st.s0 = (uint)seed;
            st.s1 = unchecked(st.s0 * 1812433253u + 1u);
            st.s2 = unchecked(st.s1 * 1812433253u + 1u);
            st.s3 = unchecked(st.s2 * 1812433253u + 1u);
            if ((st.s0 | st.s1 | st.s2 | st.s3) == 0) st.s3 = 1u; // xorshift must not be all zero
            return st;
        }

        static uint Next()
        {
            uint t = s.s0 ^ (s.s0 << 11);
            s.s0 = s.s1; s.s1 = s.s2; s.s2 = s.s3;
            s.s3 = s.s3 ^ (s.s3 >> 19) ^ t ^ (t >> 8);
            return s.s3;
        }

        public static void InitState(int seed) { s = Seeded(seed); }

        public static State state { get => s; set => s = value; }

        // 0..1, both ends included.
        public static float value => (Next() & 0x7FFFFFu) / 8388607f;

        // Both ends included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        // max excluded; when min > max the result lies in (max, min]; when equal, min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                uint span = (uint)((long)maxExclusive - minInclusive);
                return (int)(minInclusive + (long)(Next() % span));
            }
            if (minInclusive > maxExclusive)
            {
                uint span = (uint)((long)minInclusive - maxExclusive);
                return (int)(minInclusive - (long)(Next() % span));
            }
            return minInclusive;
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float angle = Range(0f, 2f * Mathf.PI);
                float r = MathF.Sqrt(Mathf.Max(0f, 1f - z * z));
                return new Vector3(r * MathF.Cos(angle), r * MathF.Sin(angle), z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * MathF.Cbrt(value);
    }
}
