/*
 * General-purpose extensions for HashSet, List, Queue, Stack and dictionaries: bulk add and
 * remove, emptiness checks, set and lookup conversions, and grouping items into dictionaries whose
 * values are lists or hash sets. Each method works directly on the collection passed in or builds
 * a fresh one, and no method shares state with another. The grouping methods keep items in
 * encounter order within each key's list. The bulk-add methods inherit the duplicate and null-key
 * rules of the target collection's own Add.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Connecter
{
  public static class CollectionsExtensions
  {
    /// <summary>
    /// Clears first so the set ends up holding exactly the distinct items; if enumerating items
    /// throws, the set is left partly filled.
    /// </summary>
    public static void SetItems<T>(this HashSet<T> hashSet, IEnumerable<T> items)
    {
      hashSet.Clear();
      hashSet.AddRange(items);
    }

    public static void AddRange<T>(this HashSet<T> hashSet, IEnumerable<T> items)
    {
      foreach (var item in items)
      {
        hashSet.Add(item);
      }
    }

    /// <summary>
    /// Uses Add, so on a standard Dictionary a key that is already present throws ArgumentException
    /// partway through, and the pairs added before it stay in place.
    /// </summary>
    public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> collection)
    {
      foreach (var item in collection)
      {
        dictionary.Add(item.Key, item.Value);
      }
    }

    public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, List<Tuple<TKey, TValue>> collection)
    {
      foreach (var item in collection)
      {
        dictionary.Add(item.Item1, item.Item2);
      }
    }

    /// <summary>
    /// Every key maps to the same value; with a reference type, that means one shared instance.
    /// </summary>
    public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<TKey> keys, TValue value)
    {
      foreach (var key in keys)
      {
        dictionary.Add(key, value);
      }
    }

    public static void AddRange(this HashSet<object> hashSet, ICollection collection)
    {
      foreach (var item in collection)
      {
        hashSet.Add(item);
      }
    }

    /// <summary>
    /// Counts only items actually present, so duplicates in items count once: set {1,2} with items
    /// [2,2,3] gives 1.
    /// </summary>
    public static int RemoveRange<T>(this HashSet<T> hashSet, IEnumerable<T> items)
    {
      int removedCount = 0;
      foreach (var item in items)
      {
        if (hashSet.Remove(item))
        {
          ++removedCount;
        }
      }

      return removedCount;
    }

    /// <summary>
    /// List.Remove drops only the first match for each item: list [a,a,b] with items [a] returns 1
    /// and leaves [a,b].
    /// </summary>
    public static int RemoveRange<T>(this List<T> list, IEnumerable<T> items)
    {
      int removedCount = 0;
      foreach (var item in items)
      {
        if (list.Remove(item))
        {
          ++removedCount;
        }
      }

      return removedCount;
    }

    public static void EnqueueRange<T>(this Queue<T> queue, IEnumerable<T> items)
    {
      foreach (var item in items)
      {
        queue.Enqueue(item);
      }
    }

    public static void PushRange<T>(this Stack<T> stack, IEnumerable<T> items)
    {
      foreach (var item in items)
      {
        stack.Push(item);
      }
    }

    /// <summary>
    /// Any stops at the first element, so a lazy query is run only until it yields its first item
    /// rather than in full.
    /// </summary>
    public static bool IsEmpty<T>(this IEnumerable<T> collection)
    {
      return !collection.Any();
    }

    public static bool IsNotEmpty<T>(this IEnumerable<T> collection)
    {
      return collection.Any();
    }

    /// <summary>
    /// The callback runs only when the key is found; a missing key does nothing.
    /// </summary>
    public static void OnValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, Action<TValue> onValueFound)
    {
      TValue value;
      value = default(TValue);
      if (dictionary.TryGetValue(key, out value))
      {
        onValueFound(value);
      }
    }

    /// <summary>
    /// Returns at the first shared element. Each check calls Contains on other, which scans it
    /// unless other supplies a faster lookup, so the cost can reach the length of collection times
    /// the length of other.
    /// </summary>
    public static bool ContainsAnyElementsFrom<T>(this IEnumerable<T> collection, IEnumerable<T> other)
    {
      foreach (var item in collection)
      {
        if (other.Contains(item))
        {
          return true;
        }
      }

      return false;
    }

    public static HashSet<T> ToHashSet<T>(this IEnumerable<T> objects)
    {
      return new HashSet<T>(objects);
    }

    public static HashSet<T> ToHashSet<T>(this IEnumerable<T> objects, IEqualityComparer<T> comparer)
    {
      return new HashSet<T>(objects, comparer);
    }

    /// <summary>
    /// Projected values that compare equal collapse into a single entry.
    /// </summary>
    public static HashSet<T> ToHashSet<T, TObj>(this IEnumerable<TObj> objects, Func<TObj, T> selector)
    {
      return new HashSet<T>(objects.Select(o => selector(o)));
    }

    public static HashSet<T> ToHashSet<T, TObj>(this IEnumerable<TObj> objects, Func<TObj, T> selector, IEqualityComparer<T> comparer)
    {
      return new HashSet<T>(objects.Select(o => selector(o)), comparer);
    }

    /// <summary>
    /// Flattens all the lists into one new List in dictionary enumeration order; the lists
    /// themselves are left unchanged.
    /// </summary>
    public static IEnumerable<TValue> GetValues<TKey, TValue>(this Dictionary<TKey, List<TValue>> dictionary)
    {
      var array = new List<TValue>();
      foreach (var valueArray in dictionary.Values)
      {
        array.AddRange(valueArray);
      }

      return array;
    }

    public static IEnumerable<TValue> GetValues<TKey, TValue>(this ConcurrentDictionary<TKey, List<TValue>> dictionary)
    {
      var array = new List<TValue>();
      foreach (var valueArray in dictionary.Values)
      {
        array.AddRange(valueArray);
      }

      return array;
    }

    /// <summary>
    /// On a hit this returns the stored List itself, so changes made through a cast reach the
    /// dictionary; a miss gives an empty sequence instead of null.
    /// </summary>
    public static IEnumerable<TValue> TryGetCollection<TKey, TValue>(this Dictionary<TKey, List<TValue>> dictionary, TKey key)
    {
      List<TValue> collection = null;
      if (dictionary.TryGetValue(key, out collection))
      {
        return collection;
      }

      return Enumerable.Empty<TValue>();
    }

    public static IEnumerable<TValue> TryGetCollection<TKey, TValue>(this ConcurrentDictionary<TKey, List<TValue>> dictionary, TKey key)
    {
      List<TValue> collection = null;
      if (dictionary.TryGetValue(key, out collection))
      {
        return collection;
      }

      return Enumerable.Empty<TValue>();
    }

    /// <summary>
    /// Groups items by key in encounter order: words [ant, bee, ape] keyed by first letter give a →
    /// [ant, ape] and b → [bee]. A null comparer selects the default key comparer.
    /// </summary>
    public static Dictionary<TKey, List<TObj>> ToDictionaryOfList<TKey, TObj>(this IEnumerable<TObj> items, Func<TObj, TKey> keySelector, IEqualityComparer<TKey> comparer = null)
    {
      Dictionary<TKey, List<TObj>> dictionary = null;
      if (comparer != null)
      {
        dictionary = new Dictionary<TKey, List<TObj>>(comparer);
      }
      else
      {
        dictionary = new Dictionary<TKey, List<TObj>>();
      }

      foreach (var item in items)
      {
        var key = keySelector(item);
        List<TObj> list = null;
        if (!dictionary.TryGetValue(key, out list))
        {
          list = new List<TObj>();
          dictionary.Add(key, list);
        }

        list.Add(item);
      }

      return dictionary;
    }

    public static Dictionary<TKey, List<TObj>> ToDictionaryOfList<TSource, TKey, TObj>(this IEnumerable<TSource> items, Func<TSource, TKey> keySelector, Func<TSource, TObj> valueSelector, IEqualityComparer<TKey> comparer = null)
    {
      Dictionary<TKey, List<TObj>> dictionary = null;
      if (comparer != null)
      {
        dictionary = new Dictionary<TKey, List<TObj>>(comparer);
      }
      else
      {
        dictionary = new Dictionary<TKey, List<TObj>>();
      }

      foreach (var item in items)
      {
        var key = keySelector(item);
        List<TObj> list = null;
        if (!dictionary.TryGetValue(key, out list))
        {
          list = new List<TObj>();
          dictionary.Add(key, list);
        }

        list.Add(valueSelector(item));
      }

      return dictionary;
    }

    /// <summary>
    /// Presizes the dictionary to the item count, which is the largest number of distinct keys
    /// possible.
    /// </summary>
    public static Dictionary<TKey, List<TObj>> ToDictionaryOfList<TSource, TKey, TObj>(this IReadOnlyList<TSource> items, Func<TSource, TKey> keySelector, Func<TSource, TObj> valueSelector, IEqualityComparer<TKey> comparer = null)
    {
      Dictionary<TKey, List<TObj>> dictionary = null;
      if (comparer != null)
      {
        dictionary = new Dictionary<TKey, List<TObj>>(items.Count, comparer);
      }
      else
      {
        dictionary = new Dictionary<TKey, List<TObj>>(items.Count);
      }

      foreach (var item in items)
      {
        var key = keySelector(item);
        List<TObj> list = null;
        if (!dictionary.TryGetValue(key, out list))
        {
          list = new List<TObj>();
          dictionary.Add(key, list);
        }

        list.Add(valueSelector(item));
      }

      return dictionary;
    }

    /// <summary>
    /// The builder collects the groups and is frozen at the end; only the dictionary is immutable,
    /// and the Lists inside can still be changed.
    /// </summary>
    public static ImmutableDictionary<TKey, List<TObj>> ToImmutableDictionaryOfList<TKey, TObj>(this IEnumerable<TObj> items, Func<TObj, TKey> keySelector, IEqualityComparer<TKey> comparer = null)
    {
      ImmutableDictionary<TKey, List<TObj>>.Builder dictionaryBuilder = null;
      if (comparer != null)
      {
        dictionaryBuilder = ImmutableDictionary.CreateBuilder<TKey, List<TObj>>(comparer);
      }
      else
      {
        dictionaryBuilder = ImmutableDictionary.CreateBuilder<TKey, List<TObj>>();
      }

      foreach (var item in items)
      {
        var key = keySelector(item);
        List<TObj> list = null;
        if (!dictionaryBuilder.TryGetValue(key, out list))
        {
          list = new List<TObj>();
          dictionaryBuilder.Add(key, list);
        }

        list.Add(item);
      }

      return dictionaryBuilder.ToImmutable();
    }

    /// <summary>
    /// The dictionary is filled sequentially using TryGetValue then TryAdd; the values it holds are
    /// plain Lists.
    /// </summary>
    public static ConcurrentDictionary<TKey, List<TObj>> ToConcurrentDictionaryOfList<TKey, TObj>(this IEnumerable<TObj> items, Func<TObj, TKey> keySelector, IEqualityComparer<TKey> comparer = null)
    {
      ConcurrentDictionary<TKey, List<TObj>> dictionary = null;
      if (comparer != null)
      {
        dictionary = new ConcurrentDictionary<TKey, List<TObj>>(comparer);
      }
      else
      {
        dictionary = new ConcurrentDictionary<TKey, List<TObj>>();
      }

      foreach (var item in items)
      {
        var key = keySelector(item);
        List<TObj> list = null;
        if (!dictionary.TryGetValue(key, out list))
        {
          list = new List<TObj>();
          dictionary.TryAdd(key, list);
        }

        list.Add(item);
      }

      return dictionary;
    }

    /// <summary>
    /// The comparer, possibly null, is handed to the DictionaryOfHashSet constructor, and each item
    /// goes through its AddOrUpdate under the selected key.
    /// </summary>
    public static DictionaryOfHashSet<TKey, TObj> ToDictionaryOfHashSet<TKey, TObj>(this IEnumerable<TObj> items, Func<TObj, TKey> keySelector, IEqualityComparer<TKey> comparer = null)
    {
      var dictionary = new DictionaryOfHashSet<TKey, TObj>(comparer);
      foreach (var item in items)
      {
        dictionary.AddOrUpdate(keySelector(item), item);
      }

      return dictionary;
    }

    /// <summary>
    /// Returns values in the order of keys and skips keys that are not found; a key repeated in
    /// keys is removed and reported once.
    /// </summary>
    public static IEnumerable<TValue> RemoveRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<TKey> keys)
    {
      var removedValues = new List<TValue>();
      TValue value;
      foreach (var key in keys)
      {
        if (dictionary.TryGetValue(key, out value))
        {
          removedValues.Add(value);
          dictionary.Remove(key);
        }
      }

      return removedValues;
    }

    /// <summary>
    /// True means the key exists, not that the cast worked: a value that is not a TResult gives
    /// true with result null.
    /// </summary>
    public static bool TryGetValue<TKey, TValue, TResult>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key, out TResult result)
      where TResult : class
      where TValue : class
    {
      TValue value;
      if (dictionary.TryGetValue(key, out value))
      {
        result = value as TResult;
        return true;
      }

      result = null;
      return false;
    }

    /// <summary>
    /// Remove then Add replaces any existing entry, so {k:1} with (k,2) ends as {k:2}; a null key
    /// throws from ContainsKey.
    /// </summary>
    public static void AddOrUpdate<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
    {
      if (dictionary.ContainsKey(key))
      {
        dictionary.Remove(key);
      }

      dictionary.Add(key, value);
    }
  }
}
