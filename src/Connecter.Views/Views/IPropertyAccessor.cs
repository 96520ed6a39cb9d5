/*
 * Disposable access to a value of an object, with get and set methods, a read-only flag and a
 * change event.
 */
using System;

namespace Connecter.Views
{
  internal interface IPropertyAccessor : IDisposable
  {
    bool IsReadOnly
    {
      get;
    }

    object Object
    {
      get;
    }

    object GetValue();

    void SetValue(object value);

    event EventHandler ValueChanged;
  }
}
