/*
 * Gives access to one property of an object through reflection. Reads and writes go through the
 * PropertyInfo on Object. Read-only is taken from the descriptor's UIMode, not from whether the
 * property has a setter. If the object implements INotifyPropertyChanged, its event is hooked and
 * ValueChanged is raised when the property name matches, and Dispose unhooks it.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Connecter.Views
{
	internal class PropertyInfoAccessor : IPropertyAccessor
	{
		private readonly PropertyInfo mPropertyInfo;

		public object Object { get; private set; }
		public bool IsReadOnly { get; private set; }
		public event EventHandler ValueChanged;

		public PropertyInfoAccessor(object obj, PropertyInfo propertyInfo, IParameterDescriptor parameterDescriptor)
		{
			Object = obj;
			mPropertyInfo = propertyInfo;
			// Fixed at construction; later changes to the descriptor's UIMode are not picked up.
			IsReadOnly = parameterDescriptor.UIMode == ParamUIMode.ReadOnly;
			TryHookToPropertyChanged();
		}

		public object GetValue()
		{
			return mPropertyInfo.GetValue(Object);
		}
		public void SetValue(object value)
		{
			// Reflection throws ArgumentException if the property has no setter or the value's
			// type does not fit.
			mPropertyInfo.SetValue(Object, value);
		}

		private void TryHookToPropertyChanged()
		{
			INotifyPropertyChanged notifyPropertyChanged = Object as INotifyPropertyChanged;
			if (notifyPropertyChanged != null)
				notifyPropertyChanged.PropertyChanged += OnPropertyChangedEventHandler;
		}
		private void TryUnhookFromPropertyChanged()
		{
			INotifyPropertyChanged notifyPropertyChanged = Object as INotifyPropertyChanged;
			if (notifyPropertyChanged != null)
				notifyPropertyChanged.PropertyChanged -= OnPropertyChangedEventHandler;
		}
		private void RaiseValueChanged()
		{
			EventHandler handler = ValueChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
		private void OnPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
		{
			// An exact name match is required, so a PropertyChanged event with a null or empty
			// name, meaning that all properties changed, does not raise ValueChanged.
			if (e.PropertyName == mPropertyInfo.Name)
				RaiseValueChanged();
		}

		public void Dispose()
		{
			TryUnhookFromPropertyChanged();
		}
	}
}
