/*
 * Abstracts one readable and writable value of an object, with a read-only flag, a change event
 * and Dispose, which the implementations use to drop their event subscriptions.
 */
using System;

namespace Connecter.Views
{
	internal interface IPropertyAccessor : IDisposable
	{
		object Object { get; }
		bool IsReadOnly { get; }

		event EventHandler ValueChanged;

		object GetValue();
		void SetValue(object value);
	}
}
