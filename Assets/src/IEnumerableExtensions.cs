/*
 * Helpers that bring a list in line with another sequence in place, plus a set builder and an
 * index search. Equate and Filter first add what is missing and then remove what is no longer
 * wanted, so entries that stay keep their order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class IEnumerableExtensions
{
    public static HashSet<T> ToHashSet<T>(this IEnumerable<T> items)
    {
        HashSet<T> set = new HashSet<T>();
        foreach (var item in items)
        {
            set.Add(item);
        }

        return set;
    }

    /// <summary>
    /// Example: items {1,2} and list [2,3] give [2,3,1] after the add pass, then [2,1]. Remove
    /// drops only the first copy of a duplicate in the list.
    /// </summary>
    public static void Equate<T>(this IEnumerable<T> items, IList<T> list)
    {
        var set = list.ToHashSet();
        var thisSet = items.ToHashSet();
        foreach (var item in items)
        {
            if (!set.Contains(item))
            {
                list.Add(item);
            }
        }

        foreach (var item in set)
        {
            if (!thisSet.Contains(item))
            {
                list.Remove(item);
            }
        }
    }

    public static void Filter<T, M>(this IEnumerable<M> filterItems, IList<T> list, Func<T, M, bool> comparer, Func<M, T> generator)
    {
        // The snapshot keeps newly generated items out of the removal pass and avoids changing the
        // list while it is enumerated.
        var existing = list.ToList();

        foreach (var item in filterItems)
        {
            if (!list.Any(x => comparer(x, item)))
            {
                list.Add(generator(item));
            }
        }

        foreach (var item in existing)
        {
            // filterItems is enumerated again for each existing item, so it should be a sequence
            // that can be re-read.
            if (!filterItems.Any(x => comparer(item, x)))
            {
                list.Remove(item);
            }
        }
    }

    public static int GetFirstIndex<T>(this IEnumerable<T> items, Func<T, bool> predicate)
    {
        var temp = items.ToList();
        for (int i = 0; i < temp.Count; i++)
        {
            if (predicate(temp[i]))
            {
                return i;
            }
        }

        // Returned when nothing matches, including for an empty sequence.
        return -1;
    }
}
