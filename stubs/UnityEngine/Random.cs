// Stand-in for UnityEngine's Random (no engine here).
namespace UnityEngine
{
    /// <summary>Unity's random numbers, from one shared System.Random.</summary>
    public static class Random
    {
        private static System.Random rng = new System.Random();

        public static float Range(float min, float max)
        {
            return min + (max - min) * (float)rng.NextDouble();
        }

        /// <summary>An int in [min, max); min when max &lt;= min.</summary>
        public static int Range(int min, int max)
        {
            return max <= min ? min : rng.Next(min, max);
        }
    }
}
