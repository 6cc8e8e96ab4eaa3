/*
 * Extension methods that read a dictionary value with a fallback for a missing key. The
 * GetValueOrAdd variants also store the fallback, and the others leave the dictionary unchanged.
 */
using System.Collections.Generic;

namespace QUAVABEX.Collections {
  public static class DictionaryTools {
    public static V GetValueOrDefault<K,V>(this IDictionary<K, V> thisDict, K key) {
      // On a missing key TryGetValue leaves value as default(V), so that is what is returned.
      thisDict.TryGetValue(key, out var value);
      return value;
    }

    public static V GetValueOrDefault<K, V>(this IDictionary<K, V> thisDict, K key, V @default) {
      if (thisDict.TryGetValue(key, out var value)) return value;
      return @default;
    }

    /// <summary>
    /// Lets a nullable fallback, including null, be given for value-type dictionaries; found values
    /// are returned wrapped as V?.
    /// </summary>
    public static V? GetValueOrDefault<K, V>(this IDictionary<K, V> thisDict, K key, V? @default) where V : struct  {
      if (thisDict.TryGetValue(key, out var value)) return value;
      return @default;
    }

    public static U GetValueOrNew<T, U>(this IDictionary<T, U> dict, T key) where U : new() {
      // The new U is returned but not stored, so each miss yields a fresh instance.
      return dict.TryGetValue(key, out U value) ? value : new U();
    }

    public static U GetValueOrNew<T, U>(this IReadOnlyDictionary<T, U> dict, T key) where U : new() {
      return dict.TryGetValue(key, out U value) ? value : new U();
    }

    public static U GetValueOrNew<T, U>(this Dictionary<T, U> dict, T key) where U : new() {
      // Dictionary implements both IDictionary and IReadOnlyDictionary, so without this overload a
      // call on a Dictionary would be ambiguous between the two above.
      return GetValueOrNew((IDictionary<T, U>) dict, key);
    }

    public static V GetValueOrAddDefault<K, V>(this IDictionary<K, V> thisDict, K key) => GetValueOrAddDefault(thisDict, key, default(V));

    public static V GetValueOrAddDefault<K, V>(this IDictionary<K, V> thisDict, K key, V @default) {
      if (thisDict.TryGetValue(key, out var value)) return value;
      thisDict.Add(key, @default);
      return @default;
    }

    /// <summary>
    /// Unlike GetValueOrNew, the created instance is stored, so later calls for the same key return
    /// the same object.
    /// </summary>
    public static U GetValueOrAddNew<T, U>(this IDictionary<T, U> dict, T key) where U : new() {
      if (dict.TryGetValue(key, out U value)) return value;
      else {
        U newValue = new U();
        dict.Add(key, newValue);
        return newValue;
      }
    }
  }
}
