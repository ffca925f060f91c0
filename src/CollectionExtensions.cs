using System;
using System.Collections.Generic;

/// <summary>
/// List helpers; random picks use UnityEngine.Random.
/// </summary>
public static class CollectionExtensions
{
    /// <summary>
    /// Reorders the list in place (Fisher-Yates).
    /// </summary>
    public static void Shuffle<T>(this List<T> list)
    {
        for (int i = list.Count - 1; i > 0; --i)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T swap = list[i];
            list[i] = list[j];
            list[j] = swap;
        }
    }

    /// <summary>
    /// Removes and returns the last item.
    /// </summary>
    public static T RemoveLast<T>(this List<T> list)
    {
        T last = list[list.Count - 1];
        list.RemoveAt(list.Count - 1);
        return last;
    }

    /// <summary>
    /// Removes the first occurrence of each of the given items.
    /// </summary>
    public static void RemoveRange<T>(this List<T> list, IEnumerable<T> items)
    {
        foreach (T item in items)
        {
            list.Remove(item);
        }
    }

    public static T GetRandom<T>(this IList<T> list)
    {
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    /// <summary>
    /// Removes every item that matches and returns them.
    /// </summary>
    public static List<T> RemoveIf<T>(this List<T> list, Predicate<T> match)
    {
        List<T> removed = list.FindAll(match);
        list.RemoveAll(match);
        return removed;
    }
}
