// Stand-in for the Unity engine (UnityEngine.Random): one shared generator, not seeded (another sequence each run).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random _random = new System.Random();
        /// <summary>Between min and max, both included.</summary>
        public static float Range(float min, float max) { return min + (max - min) * (float)_random.NextDouble(); }
        /// <summary>From min included to max excluded (min when max &lt;= min).</summary>
        public static int Range(int min, int max) { return max <= min ? min : _random.Next(min, max); }
        public static Vector2 insideUnitCircle
        {
            get { double a = _random.NextDouble() * 2 * Math.PI, r = Math.Sqrt(_random.NextDouble()); return new Vector2((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a))); }
        }
    }
}
