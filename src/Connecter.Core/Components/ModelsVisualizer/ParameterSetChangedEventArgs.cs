/*
 * Event data that pairs the Guid of a parameter set with the ParamValueChangedEventArgs for a
 * value change inside it. Both are fixed at construction.
 */
using System;

namespace Connecter.Components.ModelsVisualizer
{
	public class ParameterSetChangedEventArgs : EventArgs
	{
		public Guid ParamSetGuid { get; private set; }
		public ParamValueChangedEventArgs ParamValueChangedEventArgs { get; private set; }

		public ParameterSetChangedEventArgs(Guid paramSetGuid, ParamValueChangedEventArgs paramValueChangedEventArgs)
		{
			ParamSetGuid = paramSetGuid;
			ParamValueChangedEventArgs = paramValueChangedEventArgs;
		}
	}
}
