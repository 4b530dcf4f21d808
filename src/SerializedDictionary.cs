/*
 * Subclasses supply the pair type, the list behind KeyValuePairs and Add; ContainsKey and the
 * indexer compare keys with EqualityComparer<TKey>.Default and use the first pair that matches.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Dictionary kept as a list of key/value pairs, so the inspector can serialize it. Lookups scan
/// the list.
/// </summary>
[Serializable]
public abstract class SerializedDictionary<TKeyValuePair, TKey, TValue> where TKeyValuePair : SerializedKeyValuePair<TKey, TValue>
{
    protected abstract List<TKeyValuePair> KeyValuePairs { get; }

    /// <summary>
    /// Nothing here rejects a duplicate key; if Add lets one in, the indexer returns the earlier
    /// pair's value.
    /// </summary>
    public abstract void Add(TKey key, TValue value);

    public bool ContainsKey(TKey key)
    {
        return KeyValuePairs.Exists(pair => EqualityComparer<TKey>.Default.Equals(pair.Key, key));
    }

    public TValue this[TKey key]
    {
        get
        {
            TKeyValuePair found = KeyValuePairs.Find(pair => EqualityComparer<TKey>.Default.Equals(pair.Key, key));
            // List.Find gives null when no pair matches, which becomes a KeyNotFoundException as
            // with Dictionary.
            if (found == null)
                throw new KeyNotFoundException(string.Format("The key '{0}' was not found", key));

            return found.Value;
        }
    }
}

[Serializable]
public abstract class SerializedKeyValuePair<TKey, TValue>
{
    protected SerializedKeyValuePair(TKey key, TValue value)
    {
        Key = key;
        Value = value;
    }

    public abstract TKey Key { get; set; }
    public abstract TValue Value { get; set; }
}
