// Stand-in for UnityEngine's Random: a seedable System.Random, so a run repeats.
namespace UnityEngine
{
    public sealed class Random
    {
        static System.Random sRandom = new System.Random(0);
        public static int seed { set => sRandom = new System.Random(value); }
        public static float value => (float)sRandom.NextDouble();
        public static float Range(float min, float max) => min + (max - min) * (float)sRandom.NextDouble();
        public static int Range(int min, int max) => max > min ? sRandom.Next(min, max) : min;
    }
}
