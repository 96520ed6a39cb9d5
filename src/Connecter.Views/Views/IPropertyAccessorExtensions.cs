/*
 * Typed convenience wrappers over IPropertyAccessor.GetValue.
 */
using System;

namespace Connecter.Views
{
	internal static class IPropertyAccessorExtensions
	{
		public static T GetValue<T>(this IPropertyAccessor strategy)
		{
			// A direct cast: a mismatched type throws InvalidCastException, and a null value with
			// a value-type T throws NullReferenceException.
			return (T)strategy.GetValue();
		}

		public static void OnValue<T>(this IPropertyAccessor strategy, Action<T> action) where T : class
		{
			// The action runs only for a non-null value.
			T value = strategy.GetValue<T>();
			if (value != null)
				action(value);
		}

	}
}
