// Stand-in for Unity's Mathf (Unity is the host engine and is not rebuilt here): only the members
// that VLMagneticEngine calls.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;

        public static float Abs(float f)
        {
            return Math.Abs(f);
        }
        public static float Sin(float f)
        {
            return (float)Math.Sin(f);
        }
        public static float Clamp01(float value)
        {
            return value < 0 ? 0 : value > 1 ? 1 : value;
        }
        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp01(t);
        }
        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f);
        }
    }
}
