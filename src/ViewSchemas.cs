using Microsoft.AspNetCore.Components;
using System.Reflection;

namespace ZalnoMex.Blazor.MVVM;

/// <summary>
/// Caches, per view type, property names already confirmed to carry ParameterAttribute.
/// </summary>
internal static class ViewSchemas
{
	/// <summary>
	/// Locked on each read and write, so concurrent first-time checks of a view type are
	/// synchronized.
	/// </summary>
	private static readonly Dictionary<Type, List<string>> _registeredViewProperties = new();

	public static ViewParameterRegistrationResult HasParameterAttribute(Type viewType, string propertyName, object propertyValue)
	{
		// A cached name skips only the attribute lookup; the type test runs for each value.
		bool confirmed;
		lock (_registeredViewProperties)
			confirmed = _registeredViewProperties.TryGetValue(viewType, out var properties) && properties.Contains(propertyName);

		// Only public instance properties count; case must match exactly.
		var property = viewType.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);

		if (property == null)
			return ViewParameterRegistrationResult.PropertyNotFound;

		if (!confirmed && Attribute.GetCustomAttribute(property, typeof(ParameterAttribute)) == null)
			return ViewParameterRegistrationResult.PropertyHasNoAttribute;

		// Uses the runtime type of the value; a null value fits any property that can hold null.
		if (propertyValue is null ? property.PropertyType.IsValueType && Nullable.GetUnderlyingType(property.PropertyType) == null : !property.PropertyType.IsAssignableFrom(propertyValue.GetType()))
			return ViewParameterRegistrationResult.TypeNotMatch;

		if (confirmed)
			return ViewParameterRegistrationResult.Ok;

		lock (_registeredViewProperties)
		{
			if (!_registeredViewProperties.TryGetValue(viewType, out var properties))
			{
				properties = new List<string>();
				_registeredViewProperties[viewType] = properties;
			}

			// Recorded only after every check passes, so failed names are checked again each time.
			properties.Add(propertyName);
		}

		return ViewParameterRegistrationResult.Ok;
	}

	public enum ViewParameterRegistrationResult
	{
		Ok,
		PropertyNotFound,
		PropertyHasNoAttribute,
		TypeNotMatch
	}
}
