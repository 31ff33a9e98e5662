/*
 * Small helpers over ConcurrentDictionary, plus a formatter that turns a byte count into a short
 * size string. AsReadOnly wraps the dictionary rather than copying it, so the view hands back live
 * contents.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace GarnoTec.ClientCore;

public static class CoreExtensions
{
    /// <summary>
    /// Every member forwards to the wrapped dictionary. Writes made through the original later on
    /// show up through this view, and a missing key throws just as the dictionary's indexer does.
    /// </summary>
    private class ReadOnlyDictionaryWrapper<T1, T2> : IReadOnlyDictionary<T1, T2>
    {
        private readonly ConcurrentDictionary<T1, T2> _dictionary;

        public ReadOnlyDictionaryWrapper(ConcurrentDictionary<T1, T2> dictionary)
        {
            _dictionary = dictionary;
        }

        public T2 this[T1 key] => _dictionary[key];

        public IEnumerable<T1> Keys => _dictionary.Keys;

        public IEnumerable<T2> Values => _dictionary.Values;

        public int Count => _dictionary.Count;

        public bool ContainsKey(T1 key)
        {
            return _dictionary.ContainsKey(key);
        }

        public IEnumerator<KeyValuePair<T1, T2>> GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        public bool TryGetValue(T1 key, out T2 value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }
    }

    public static IReadOnlyDictionary<T1, T2> AsReadOnly<T1, T2>(this ConcurrentDictionary<T1, T2> dict)
    {
        return new ReadOnlyDictionaryWrapper<T1, T2>(dict);
    }

    public static bool IsNotEmpty<T1, T2>(this ConcurrentDictionary<T1, T2> dict)
    {
        return !dict.IsEmpty;
    }

    /// <summary>
    /// Divides by 1024 while the value is above 1024, then picks the precision. Results above 100,
    /// or values never divided, get no decimals. Results above 10 get one decimal and the rest get
    /// two. Examples: 1536 gives 1.5, shown as "1.50KB". 15000 gives about 14.6, shown as "14.6KB".
    /// 1024 is not above 1024, so it stays "1024" with no unit. The number format follows the
    /// current culture's decimal separator.
    /// </summary>
    public static string BytesLengthToString(double bytesLength)
    {
        string[] sizes = { "", "KB", "MB", "GB", "TB", "PB" };
        int order = 0;
        while (order < sizes.Length && bytesLength > 1024)
        {
            bytesLength = bytesLength / 1024;
            order++;
        }

        if (bytesLength > 100 || order == 0)
        {
            return bytesLength.ToString("0") + sizes[order];
        }

        if (bytesLength > 10)
        {
            return bytesLength.ToString("0.0") + sizes[order];
        }

        return bytesLength.ToString("0.00") + sizes[order];
    }
}
