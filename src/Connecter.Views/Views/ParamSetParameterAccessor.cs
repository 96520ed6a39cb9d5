/*
 * Gives access to one parameter of an IParameterSet, identified by its descriptor. Reads and
 * writes go through the set with that descriptor. The constructor subscribes to the set's
 * ParamValueChanged and forwards only events for this descriptor. Dispose unsubscribes, which
 * releases the set's reference to this accessor.
 */
using System;

namespace Connecter.Views
{
	internal class ParamSetParameterAccessor : IPropertyAccessor
	{
		private readonly IParameterSet mParameterSet;
		private readonly ParameterDescriptor mDescriptor;

		public object Object
		{
			get { return mParameterSet; }
		}
		public bool IsReadOnly
		{
			get { return mDescriptor.UIMode == ParamUIMode.ReadOnly; }
		}
		public event EventHandler ValueChanged;

		public ParamSetParameterAccessor(IParameterSet parameterSet, ParameterDescriptor descriptor)
		{
			mParameterSet = parameterSet;
			mDescriptor = descriptor;
			mParameterSet.ParamValueChanged += OnParameterSetParamValueChangedEventHandler;
		}

		public object GetValue()
		{
			return mParameterSet.GetValue(mDescriptor);
		}
		public void SetValue(object value)
		{
			mParameterSet.SetValue(mDescriptor, value);
		}

		private void RaiseValueChanged()
		{
			// Copying the delegate to a local first avoids a NullReferenceException if the last
			// handler is removed between the check and the call.
			EventHandler handler = ValueChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
		private void OnParameterSetParamValueChangedEventHandler(object sender, ParamValueChangedEventArgs e)
		{
			// Reference equality: a distinct descriptor instance with the same content does not
			// match.
			if (ReferenceEquals(e.ParamDescriptor, mDescriptor))
				RaiseValueChanged();
		}

		public void Dispose()
		{
			mParameterSet.ParamValueChanged -= OnParameterSetParamValueChangedEventHandler;
		}
	}
}
