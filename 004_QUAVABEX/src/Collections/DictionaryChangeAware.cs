/*
 * Wraps a caller-supplied Dictionary and records how its contents change, so that CalculateUpdate
 * can report the net change since construction or the last ResetChanges. Every mutation goes
 * through _Add, _Update or _Remove. These keep _removed holding values as they stood before
 * tracking began, and _added holding keys whose current value is new. Reads and enumeration go
 * straight to the wrapped dictionary. That dictionary is stored, not copied, so edits made to it
 * directly are not tracked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace QUAVABEX.Collections {
  public class DictionaryChangeAware<K,V> : IDictionary<K,V> {
    private readonly Dictionary<K,V> _model;
    /// <summary>
    /// Holds each tracked key's value as it stood before tracking began, whether that key was since
    /// removed or overwritten.
    /// </summary>
    private readonly Dictionary<K,V> _removed;
    /// <summary>
    /// Holds keys whose value in _model is new or overwritten since tracking began; their values
    /// are read from _model only when an update is computed.
    /// </summary>
    private readonly HashSet<K> _added;

    public DictionaryChangeAware(Dictionary<K,V> model) {
      _model = model ?? throw new ArgumentNullException(nameof(model));
      // Both tracking collections use the model's comparer, so a key counts as the same key in all
      // three collections.
      _removed = new Dictionary<K, V>(model.Comparer);
      _added = new HashSet<K>(model.Comparer);
    }

    public Update CalculateUpdate() {
      // An overwritten original key shows up in both maps: setting existing key k from 1 to 2
      // gives removed {k:1} and added {k:2}. Added values are read from _model at this moment, so
      // later edits change what is reported.
      return new Update(_removed.ToImmutableDictionary(), _added.ToImmutableDictionary(x=>x, x=>_model[x] ));
    }

    public void ResetChanges() {
      _removed.Clear();
      _added.Clear();
    }

    private void _Add(K key, V value) {
      _model.Add(key, value);
      _added.Add(key);
    }

    private void _Update(K key, V value) {
      if (_model.TryGetValue(key, out V oldValue)) {
        // A key already in _added was either new in this session or already had its original
        // saved, so only the first overwrite records an original.
        if (_added.Add(key)) {
          // not previously added, and now dirty --> remember original value so we can detect removes
          _removed.Add(key, oldValue);
        }

        _model[key] = value;
      }
      else {
        _Add(key, value);
      }
    }

    private bool _Remove(K key) {
      // Any original value saved by an earlier overwrite stays in _removed, so an overwrite
      // followed by a remove reports just the removal.
      if (_added.Remove(key)) {
        // Added only in this session, no signal added...
        return _model.Remove(key);
      }

      if (_model.TryGetValue(key, out V oldValue)) {
        _removed.Add(key, oldValue);
        return _model.Remove(key);
      }

      return false;
    }

    public void Clear() {
      // Keys in _added are skipped because overwritten keys already have their originals in
      // _removed, and keys new in this session had no original.
      _removed.AddRange(
        _model.Where(kv => !_added.Contains(kv.Key))
        );
      _model.Clear();
      _added.Clear();
    }

    public void Add(K key, V value) => _Add(key, value);
    void ICollection<KeyValuePair<K, V>>.Add(KeyValuePair<K, V> item) => _Add(item.Key, item.Value);
    bool ICollection<KeyValuePair<K, V>>.Remove(KeyValuePair<K, V> item) => _Remove(item.Key);
    public bool Remove(K key) => _Remove(key);

    /// <summary>
    /// The setter both inserts and overwrites through _Update, whereas Add fails on an existing
    /// key.
    /// </summary>
    public V this[K key] { get => _model[key]; set => _Update(key, value); }

    public IEnumerator<KeyValuePair<K, V>> GetEnumerator() => _model.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => _model.GetEnumerator();
    public bool Contains(KeyValuePair<K, V> item) => ((IDictionary<K,V>)_model).Contains(item);
    void ICollection<KeyValuePair<K, V>>.CopyTo(KeyValuePair<K, V>[] array, int arrayIndex) => ((IDictionary<K,V>)_model).CopyTo(array, arrayIndex);
    public int Count => _model.Count;
    bool ICollection<KeyValuePair<K, V>>.IsReadOnly => ((IDictionary<K,V>)_model).IsReadOnly;
    public bool ContainsKey(K key) => _model.ContainsKey(key);
    public bool TryGetValue(K key, out V value) => _model.TryGetValue(key, out value);

    public ICollection<K> Keys => _model.Keys;
    public ICollection<V> Values => _model.Values;

    public readonly struct Update {
      public readonly ImmutableDictionary<K,V> ValuesRemovedFromModel;
      public readonly ImmutableDictionary<K,V> ValuesAddedToModel;
      public Update(ImmutableDictionary<K, V> valuesRemovedFromModel, ImmutableDictionary<K, V> valuesAddedToModel) {
        ValuesRemovedFromModel = valuesRemovedFromModel ?? throw new ArgumentNullException(nameof(valuesRemovedFromModel));
        ValuesAddedToModel = valuesAddedToModel ?? throw new ArgumentNullException(nameof(valuesAddedToModel));
      }
    }
  }
}
