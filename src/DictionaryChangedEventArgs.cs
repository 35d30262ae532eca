/*
 * Holds a key, a value and a boolean flag as read-only event data, each set once by the
 * constructor.
 */
using System;

namespace ZalnoMex.Blazor.MVVM;

public sealed class DictionaryChangedEventArgs : EventArgs
{
    public DictionaryChangedEventArgs(object key, object value, bool newValue)
    {
        Key = key;
        Value = value;
        NewValue = newValue;
    }

    public object Key { get; }

    public object Value { get; }

    public bool NewValue { get; }
}
