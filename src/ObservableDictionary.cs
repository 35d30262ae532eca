using ZalnoMex.Blazor.MVVM.Extensions;

namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// A dictionary that raises <see cref="DictionaryChanged"/> each time an entry is set, so its
/// entries can be bound to view model properties.
/// </summary>
public class ObservableDictionary<TKey, TValue>
{
    private readonly Dictionary<TKey, TValue> _innerDictionary = new();

    /// <summary>
    /// Raised with the dictionary as sender; NewValue is true when the key was not there before.
    /// </summary>
    public event EventHandler<DictionaryChangedEventArgs> DictionaryChanged;

    public TValue this[TKey key]
    {
        get => _innerDictionary[key];
        set
        {
            var newValue = !_innerDictionary.ContainsKey(key);
            _innerDictionary[key] = value;
            DictionaryChanged?.Invoke(this, new DictionaryChangedEventArgs(key, value, newValue));
        }
    }

    /// <summary>
    /// The value of the entry whose key gives <paramref name="keyRef"/>, or null when there is none.
    /// </summary>
    public object ValueFromKeyRef(string keyRef)
        => _innerDictionary.Where(w => w.Key.KeyRef() == keyRef).Select(s => (object)s.Value).FirstOrDefault();
}
