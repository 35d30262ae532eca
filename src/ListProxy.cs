using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// Liste avec notifications.
/// </summary>
/// <typeparam name="T">Le type de l'objet de la liste.</typeparam>
public class ListProxy<T> : IList<T>, IReadOnlyList<T>, INotifyCollectionChanged
{
    /// <summary>
    /// La liste de <typeparamref name="T"/>.
    /// </summary>
    private readonly List<T> _list;

    /// <summary>
    /// Initializes a new instance of the <see cref="ListProxy{T}"/> class that is empty.
    /// </summary>
    public ListProxy()
    {
        // No item may be null; every add path checks this and throws InvalidOperationException.
        _list = new();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ListProxy{T}"/> class that is empty and has the specified initial capacity.
    /// </summary>
    /// <param name="capacity">Number of elements that the list initially stores.</param>
    public ListProxy(int capacity)
    {
        _list = new(capacity);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ListProxy{T}"/> class that contains elements copied from the specified collection and has sufficient 
    /// capacity to accommodate the number of elements copied.
    /// </summary>
    /// <param name="other">The collection whose elements are copied to the new list.</param>
    #nullable enable
    public ListProxy(IEnumerable<T> other)
    {
        if (other == null) throw new ArgumentNullException(nameof(other));
        // Any scans the source once before the copy, so a lazy source is enumerated twice.
        if (other.Any(a => IsNull(a))) throw new InvalidOperationException("Vous ne pouvez pas ajouter de valeur null dans un objet de type '" + GetType().FullName + "'.");

        _list = new(other);
    }
    #nullable restore

    /// <inheritdoc For="INotifyCollectionChanged" path="//member[@name='CollectionChanged']/*"/>
    public event NotifyCollectionChangedEventHandler? CollectionChanged;

    /// <inheritdoc For="List{T}" path="//member[@name='Capacity']/*"/>
    #nullable enable
    [ExcludeFromCodeCoverage]
    public int Capacity
    {
        get => _list.Capacity;
        set => _list.Capacity = value;
    }
    #nullable restore

    /// <inheritdoc For="List{T}" path="//member[@name='Count']/*"/>
    #nullable enable
    [ExcludeFromCodeCoverage]
    public int Count => _list.Count;
    #nullable restore

    /// <inheritdoc For="List{T}" path="//member[@name='IsReadOnly']/*"/>
    #nullable enable
    [ExcludeFromCodeCoverage]
    public bool IsReadOnly => false;
    #nullable restore

    /// <inheritdoc For="List{T}" path="//member[@name='Item']/*"/>
    #nullable enable
    public T this[int index]
    {
        get => _list[index];
        // The indexer setter refuses a null, then raises Replace with the old and new item.
        set
        {
            if (IsNull(value)) throw new InvalidOperationException("Vous ne pouvez pas ajouter de valeur null dans un objet de type '" + GetType().FullName + "'.");

            T oldItem = _list[index];
            _list[index] = value;
            CollectionChanged?.Invoke(this, new(NotifyCollectionChangedAction.Replace, value, oldItem, index));
        }
    }
    #nullable restore

    /// <inheritdoc For="List{T}" path="//member[@name='Add']/*"/>
    public void Add(T item)
    {
        if (IsNull(item)) throw new InvalidOperationException("Vous ne pouvez pas ajouter de valeur null dans un objet de type '" + GetType().FullName + "'.");

        _list.Add(item);
        // The index of the new item is the last one, Count - 1 after the add.
        CollectionChanged?.Invoke(this, new(NotifyCollectionChangedAction.Add, item, _list.Count - 1));
    }

    /// <inheritdoc For="List{T}" path="//member[@name='AddRange']/*"/>
    #nullable enable
    public void AddRange(IEnumerable<T> collection)
    {
        if (collection == null) throw new ArgumentNullException(nameof(collection));
        // Checked before any item is added, so a null leaves the list unchanged.
        if (collection.Any(a => IsNull(a))) throw new InvalidOperationException("Vous ne pouvez pas ajouter de valeur null dans un objet de type '" + GetType().FullName + "'.");

        // Read before AddRange; with 3 items, the new ones start at index 3.
        int baseIndex = _list.Count;

        _list.AddRange(collection);
        // The collection is enumerated again for the event; a source that changes between reads
        // can report other items than were added.
        CollectionChanged?.Invoke(this, new(NotifyCollectionChangedAction.Add, new List<T>(collection), baseIndex));
    }
    #nullable restore

    /// <inheritdoc For="List{T}" path="//member[@name='Clear']/*"/>
    public void Clear()
    {
        // Clearing an empty list raises no Reset event.
        if (_list.Count == 0) return;

        _list.Clear();
        CollectionChanged?.Invoke(this, new(NotifyCollectionChangedAction.Reset));
    }

    /// <inheritdoc For="List{T}" path="//member[@name='Contains']/*"/>
    public bool Contains(T item)
    {
        // A null is never stored, so searching for one is answered without a lookup.
        if (IsNull(item)) return false;
        return _list.Contains(item);
    }

    /// <inheritdoc For="List{T}" path="//member[@name='CopyTo'][1]/*"/>
    #nullable enable
    public void CopyTo(T[] array, int arrayIndex)
    {
        if (array == null) throw new ArgumentNullException(nameof(array));
        _list.CopyTo(array, arrayIndex);
    }
    #nullable restore

    /// <inheritdoc For="List{T}" path="//member[@name='CopyTo'][2]/*"/>
    #nullable enable
    public void CopyTo(int index, T[] array, int arrayIndex, int count)
    {
        if (array == null) throw new ArgumentNullException(nameof(array));
        _list.CopyTo(index, array, arrayIndex, count);
    }
    #nullable restore

    /// <inheritdoc For="List{T}" path="//member[@name='IndexOf']/*"/>
    public int IndexOf(T item)
    {
        if (IsNull(item)) return -1;
        return _list.IndexOf(item);
    }

    /// <inheritdoc For="List{T}" path="//member[@name='Insert']/*"/>
    public void Insert(int index, T item)
    {
        if (IsNull(item)) throw new InvalidOperationException("Vous ne pouvez pas insérer de valeur null dans un objet de type '" + GetType().FullName + "'.");

        _list.Insert(index, item);

        // A single Add: the items after index shift right as part of it, with no Move of their own.
        CollectionChanged?.Invoke(this, new(NotifyCollectionChangedAction.Add, item, index));
    }

    /// <inheritdoc For="List{T}" path="//member[@name='InsertRange']/*"/>
    /// <exception cref="ArgumentException">Le range fourni est incorrect (de l'index {<paramref name="index"/>} à {index + count - 1} où la fin de l'index est {Count - 1}).</exception>
    public void InsertRange(int index, IEnumerable<T> collection)
    {
        if (collection == null) throw new ArgumentNullException(nameof(collection));
        if (collection.Any(a => IsNull(a))) throw new InvalidOperationException("Vous ne pouvez pas insérer de valeur null dans un objet de type '" + GetType().FullName + "'.");

        _list.InsertRange(index, collection);

        CollectionChanged?.Invoke(this, new(NotifyCollectionChangedAction.Add, new List<T>(collection), index));
    }

    /// <inheritdoc For="List{T}" path="//member[@name='Remove']/*"/>
    public bool Remove(T item)
    {
        if (IsNull(item)) return false;

        int index = _list.IndexOf(item);
        if (index == -1) return false;

        // The index is taken first because the event needs the position the item had.
        bool removed = _list.Remove(item);
        if (!removed) return removed;

        CollectionChanged?.Invoke(this, new(NotifyCollectionChangedAction.Remove, item, index));
        return removed;
    }

    /// <inheritdoc For="List{T}" path="//member[@name='RemoveAt']/*"/>
    public void RemoveAt(int index)
    {
        // Read before removal so the event can carry the removed item.
        T item = this[index];
        _list.RemoveAt(index);

        CollectionChanged?.Invoke(this, new(NotifyCollectionChangedAction.Remove, item, index));
    }

    /// <inheritdoc For="List{T}" path="//member[@name='RemoveRange']/*"/>
    public void RemoveRange(int index, int count)
    {
        // As for List<T>, index may equal Count when count is 0.
        if (index < 0 || count < 0) throw new ArgumentOutOfRangeException(nameof(index));
        // With 5 items, index 3 and count 3 fail: 3 + 3 = 6 > 5.
        if (index + count > Count) throw new ArgumentException($"La plage fourni est incorrect (de l'index {index} à {index + count - 1} pour un index de fin à {Count - 1}).");

        T[] removedItems = new T[count];
        // The removed items are copied before removal so the event can carry them.
        CopyTo(index, removedItems, 0, count);

        _list.RemoveRange(index, count);
        CollectionChanged?.Invoke(this, new(NotifyCollectionChangedAction.Remove, removedItems, index));
    }

    /// <inheritdoc For="List{T}" path="//member[@name='GetEnumerator']/*"/>
    #nullable enable
    public IEnumerator<T> GetEnumerator() => _list.GetEnumerator();
    #nullable restore

    /// <inheritdoc/>
    [ExcludeFromCodeCoverage]
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Détermine si l'objet est <see langword="null"/>.
    /// </summary>
    /// <param name="item">Objet à vérifier.</param>
    /// <returns>Si l'objet est <see langword="null"/>.</returns>
    private static bool IsNull(T item)
    {
        // Value types other than Nullable<T> can never be null, so they skip the comparison.
        if (typeof(T).IsValueType && Nullable.GetUnderlyingType(typeof(T)) == null) return false;
        return item == null;
    }
}
