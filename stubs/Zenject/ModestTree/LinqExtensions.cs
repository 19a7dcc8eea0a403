// Stand-in for ModestTree's collection extensions: emptiness test and index lookup on lists and arrays.
using System.Collections.Generic;

namespace ModestTree
{
    public static class LinqExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> enumerable)
        {
            using (IEnumerator<T> enumerator = enumerable.GetEnumerator())
            {
                return !enumerator.MoveNext();
            }
        }
    }

    public static class MiscExtensions
    {
        public static int IndexOf<T>(this IList<T> list, T item)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < list.Count; i++)
            {
                if (comparer.Equals(list[i], item))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
