/*
 * Steps an enum value to the next or previous declared value, ordered by underlying value, using a
 * copy of the values with default(T) appended.
 */
using System;
using System.Linq;

namespace SongsOfConquest.Tools.Effects
{
    public static class TroopEnumExtensions
    {
        public static T Next<T>(this T v) where T : struct
        {
            // Next on the last value returns default(T), because of the extra element, so callers
            // that need wrapping must handle the ends themselves.
            var values = Enum.GetValues(v.GetType()).Cast<T>().Concat(new[] { default(T) });
            return values.SkipWhile(e => !v.Equals(e)).Skip(1).First();
        }

        public static T Previous<T>(this T v) where T : struct
        {
            var values = Enum.GetValues(v.GetType()).Cast<T>().Concat(new[] { default(T) }).Reverse();
            return values.SkipWhile(e => !v.Equals(e)).Skip(1).First();
        }
    }
}
