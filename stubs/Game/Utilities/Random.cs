// Stand-in for the game toolkit's random numbers: a shared generator for values, ranges and identifiers.
using System.Text;

namespace Fennelia.Utilities
{
    public static class Random
    {
        private static readonly System.Random Generator = new System.Random();

        // In [0, 1).
        public static float Value => (float)Generator.NextDouble();

        // minInclusive up to, but not including, maxExclusive.
        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive <= minInclusive ? minInclusive : Generator.Next(minInclusive, maxExclusive);
        }
    }

    public static class UniqueIdentifier
    {
        private const string Characters = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz23456789";

        // A random string of letters and digits of the given length.
        public static string Generate(int length)
        {
            StringBuilder builder = new StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                builder.Append(Characters[Random.Range(0, Characters.Length)]);
            }

            return builder.ToString();
        }
    }
}
