// Stand-in for the game toolkit's enum helpers: cached values and names, cycling, and attributes on enum values.
using System;
using System.Reflection;

namespace Fennelia.Utilities
{
    public static class EnumUtility<T> where T : struct, Enum
    {
        public static readonly T[] Values = (T[])Enum.GetValues(typeof(T));

        public static readonly string[] Names = Array.ConvertAll(Values, value => value.ToString());

        public static string GetName(T value)
        {
            int index = Array.IndexOf(Values, value);
            return index >= 0 ? Names[index] : value.ToString();
        }

        // Steps the given number of places through the declared values, wrapping at both ends.
        public static T Cycle(T value, int steps)
        {
            int index = Math.Max(0, Array.IndexOf(Values, value));
            int count = Values.Length;
            return Values[((index + steps) % count + count) % count];
        }
    }

    public static class EnumExtensions
    {
        // The attribute of type T on the declaration of this enum value, or null.
        public static T GetAttributeOfType<T>(this Enum value) where T : Attribute
        {
            FieldInfo field = value.GetType().GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static);
            return field?.GetCustomAttribute<T>(false);
        }
    }
}
