/*
 * Keeps a cloned parameter set and the original in step in both directions, each set on its own
 * dispatcher. A value change in either set is sent through the other set's dispatcher, where an
 * UpdateParamAction runs with that change's arguments. Both handlers run their update inside the
 * same EventCascadeGuard. Dispose detaches both handlers, and the proxy has no other cleanup.
 */
namespace Connecter
{
	using System;
	using Connecter.Services;

	public class ParametersSetProxy : IDisposable
	{
		private readonly IDispatcher mParamSetDispatcher;
		private readonly IDispatcher mOriginalParamSetDispatcher;
		private readonly EventCascadeGuard mParamUpdateGuard = new EventCascadeGuard();
		private readonly IParameterSet mOriginalParameterSet;
		
		public IParameterSet Parameters { get; private set; }

		public ParametersSetProxy(IDispatcher paramSetDispatcher, IDispatcher originalParamSetDispatcher, IParameterSet parameterSet)
		{
			mParamSetDispatcher = paramSetDispatcher;
			mOriginalParamSetDispatcher = originalParamSetDispatcher;

			mOriginalParameterSet = parameterSet;
			// Parameters is a clone, so edits to it reach the original only through the handlers
			// below.
			Parameters = mOriginalParameterSet.Clone();

			Parameters.ParamValueChanged += OnParamValueChangedEventHandler;
			mOriginalParameterSet.ParamValueChanged += OnOriginalParameterSetParamValueChangedEventHandler;
		}

		private void OnParamValueChangedEventHandler(object sender, ParamValueChangedEventArgs e)
		{
			mOriginalParamSetDispatcher.Invoke(() =>
			{
				// Both directions share one guard, so an update started from one set runs under
				// the same guard that the reverse handler checks.
				mParamUpdateGuard.GuardAndActivate(() =>
				{
					var updateParamAction = new UpdateParamAction(Parameters, mOriginalParameterSet, mParamSetDispatcher, e);
					updateParamAction.Execute();
				}, null);
			});
		}

		private void OnOriginalParameterSetParamValueChangedEventHandler(object sender, ParamValueChangedEventArgs e)
		{
			mParamSetDispatcher.Invoke(() =>
			{
				mParamUpdateGuard.GuardAndActivate(() =>
				{
					// The arguments are the reverse of the other handler's: the original is the
					// first set and the clone's dispatcher is the one passed on.
					var updateParamAction = new UpdateParamAction(mOriginalParameterSet, Parameters, mOriginalParamSetDispatcher, e);
					updateParamAction.Execute();
				}, null);
			});
		}

		public void Dispose()
		{
			// Without unsubscribing, the original set's event would keep this proxy and its clone
			// alive.
			Parameters.ParamValueChanged -= OnParamValueChangedEventHandler;
			mOriginalParameterSet.ParamValueChanged -= OnOriginalParameterSetParamValueChangedEventHandler;
			GC.SuppressFinalize(this);
		}
	}
}
