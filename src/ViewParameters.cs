/*
 * A string-keyed parameter dictionary for a single view type that rejects entries the view could
 * not accept as Blazor parameters. Writes through the string indexer and through Add go through
 * CheckParameterAttribute. It asks ViewSchemas whether the view has a public instance property of
 * that name, marked with the Parameter attribute, whose type accepts the value, and throws if not.
 * The object-keyed IDictionary members first convert the key to a string, so a non-string key
 * throws. Reads, removal and enumeration delegate to an inner Dictionary, which
 * ViewHelper.RenderView enumerates to add each pair as a component attribute.
 */
using Microsoft.AspNetCore.Components;
using System.Collections;

namespace ZalnoMex.Blazor.MVVM;

// dictionary with one fixed type used for Key
[System.Runtime.InteropServices.ComVisible(false)]
public class ViewParameters : ICollection<KeyValuePair<string, object>>, IDictionary<string, object>, IReadOnlyCollection<KeyValuePair<string, object>>, IReadOnlyDictionary<string, object>, IDictionary
{
	/// <summary>
	/// The view type that every checked write is validated against.
	/// </summary>
	private readonly Type _viewType;
	private readonly Dictionary<string, object> _innerDictionary = new Dictionary<string, object>();

	public ViewParameters(Type viewType)
	{
		_viewType = viewType;
	}

	public ViewParameters(Type viewType, IDictionary<string, object> attributes) : this(viewType) 
	{ 
		// This copy writes to the inner dictionary directly, so these entries bypass
		// CheckParameterAttribute.
		foreach (var kvp in attributes)
		{
			_innerDictionary[kvp.Key] = kvp.Value;
		}
	}

	public object this[string key] 
	{
		get => _innerDictionary[key];
		set
		{
			// The check runs before storing, so a rejected value leaves the dictionary unchanged;
			// an accepted value for an existing key replaces it.
			CheckParameterAttribute(key, value);
			_innerDictionary[key] = value;
		}
	}

	public object this[object key] 
	{
		// The object key is converted to a string and then goes through the string indexer,
		// including its check.
		get => this[KeyFromObject(key)]; 
		set => this[KeyFromObject(key)] = value; 
	}

	public int Count => _innerDictionary.Count;
	public bool IsReadOnly => ((IDictionary)_innerDictionary).IsReadOnly;

	public ICollection<string> Keys => _innerDictionary.Keys;
	public ICollection<object> Values => _innerDictionary.Values;

	public bool IsFixedSize => ((IDictionary)_innerDictionary).IsFixedSize;
	public bool IsSynchronized => ((ICollection)_innerDictionary).IsSynchronized;
	public object SyncRoot => ((ICollection)_innerDictionary).SyncRoot;

	IEnumerable<string> IReadOnlyDictionary<string, object>.Keys => Keys;
	ICollection IDictionary.Keys => ((IDictionary)_innerDictionary).Keys;
	IEnumerable<object> IReadOnlyDictionary<string, object>.Values => Values; 
	ICollection IDictionary.Values => ((IDictionary)_innerDictionary).Values;

	public void Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);

	public void Add(string key, object value) 
	{
		CheckParameterAttribute(key, value);
		// Unlike the indexer, a duplicate key makes Dictionary.Add throw, after the check has
		// already passed.
		_innerDictionary.Add(key, value);
	}

	public void Add(object key, object value) => Add(KeyFromObject(key), value);

	public void Clear() => _innerDictionary.Clear();

	public bool Contains(KeyValuePair<string, object> item) => _innerDictionary.Contains(item);
	/// <summary>
	/// Through IDictionary, a key of another type returns false instead of throwing; Remove(object)
	/// likewise does nothing for such a key.
	/// </summary>
	public bool Contains(object key) => ((IDictionary)_innerDictionary).Contains(key);
	public bool ContainsKey(string key) => _innerDictionary.ContainsKey(key);

	public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)_innerDictionary).CopyTo(array, arrayIndex);
	public void CopyTo(Array array, int index) => ((ICollection)_innerDictionary).CopyTo(array, index);

	public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _innerDictionary.GetEnumerator();

	public bool Remove(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_innerDictionary).Remove(item);
	public bool Remove(string key) => _innerDictionary.Remove(key);
	public void Remove(object key) => ((IDictionary)_innerDictionary).Remove(key);

	public bool TryGetValue(string key, out object value) => _innerDictionary.TryGetValue(key, out value);


	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

	IDictionaryEnumerator IDictionary.GetEnumerator() => ((IDictionary)_innerDictionary).GetEnumerator();

	/// <summary>
	/// A null key also fails the cast and throws InvalidOperationException.
	/// </summary>
	private string KeyFromObject(object objKey) => objKey as string ?? throw new InvalidOperationException($"Le paramètre key doit être de type {nameof(String)}");

	/// <summary>
	/// Each ViewSchemas failure becomes an InvalidOperationException, in ViewSchemas' order:
	/// property lookup, then attribute, then type. For example, an int value for a string parameter
	/// gives TypeNotMatch, and null for a non-nullable int property does too, while null for a
	/// string property passes.
	/// </summary>
	private void CheckParameterAttribute(string key, object value)
	{
		var schemaCheck = ViewSchemas.HasParameterAttribute(_viewType, key, value);

		switch (schemaCheck)
		{
			case ViewSchemas.ViewParameterRegistrationResult.PropertyHasNoAttribute:
				throw new InvalidOperationException($"Aucune propriété avec le nom '{key}' ne possède l'attribut '{nameof(ParameterAttribute)}'.");
			case ViewSchemas.ViewParameterRegistrationResult.PropertyNotFound:
				throw new InvalidOperationException($"La vue ne possède pas de propriété public '{key}'.");
			case ViewSchemas.ViewParameterRegistrationResult.TypeNotMatch:
				throw new InvalidOperationException($"Le type de la propriété '{key}' n'est pas assignable au type fourni.");
			default:
				break;
		}
	}
}
