/*
 * Static helpers for views: a reflection test for types derived from ViewBase with matching view
 * model and model arguments, a render fragment that opens a view type with a ViewParameters set, a
 * string attribute lookup, and the default model key selector.
 */
using Microsoft.AspNetCore.Components;

namespace ZalnoMex.Blazor.MVVM;

public static class ViewHelper
{
	public static bool IsViewComponent(Type viewType)
	{
		// Walks up the base types until one qualifies. For example, a non-generic MyView :
		// ViewBase<MyVm, MyModel> fails the test itself, but its base ViewBase<MyVm, MyModel>
		// passes.
		while (viewType != null && !IsViewComponent(in viewType))
			viewType = viewType.BaseType;

		return viewType != null;
	}

	private static bool IsViewComponent(in Type viewType)
	{
		if (!viewType.IsGenericType)
			return false;

		// Any type with two generic arguments, such as Dictionary<,>, gets past this check and is
		// rejected by the tests below.
		if (viewType.GetGenericArguments().Length != 2)
			return false;

		var viewModelType = viewType.GetGenericArguments()[0];
		var modelType = viewType.GetGenericArguments()[1];

		var modelInterfaceType = typeof(IViewModel<>).MakeGenericType(modelType);

		// The first argument must be a view model of the second, because MakeGenericType on
		// ViewBase would throw if its constraints were violated.
		if (!modelInterfaceType.IsAssignableFrom(viewModelType))
			return false;

		var defaultViewType = typeof(ViewBase<,>).MakeGenericType(viewModelType, modelType);

		return defaultViewType.IsAssignableFrom(viewType);
	}

	public static RenderFragment RenderView(Type viewType, ViewParameters parameters)
	{
		return builder =>
		{
			int parameterIndex = 0;
			builder.OpenComponent(parameterIndex, viewType);

			// Here, we call it for each collection entry.
			foreach (var parameter in parameters)
			{
				// The sequence numbers run 1, 3, 5 and so on: each attribute uses the
				// pre-incremented value, and the loop then adds one more.
				builder.AddAttribute(++parameterIndex, parameter.Key, parameter.Value);
				++parameterIndex;
			}

			builder.CloseComponent();
		};
	}

	public static string GetAdditionalParameter(this IReadOnlyDictionary<string, object>? additionalParameters, string key)
	{
		// A missing dictionary, a missing key or a non-string value all yield an empty string.
		if (additionalParameters == null || !additionalParameters.TryGetValue(key, out var value))
			return string.Empty;

		return value as string ?? string.Empty;
	}

	/// <summary>
	/// The key is whatever the model's GetHashCode returns, including any override of it.
	/// </summary>
	internal static Func<TModel, int> DefaultModelKeySelector<TModel>() => model => model.GetHashCode();
}
