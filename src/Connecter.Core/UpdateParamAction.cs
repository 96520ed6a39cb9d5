/*
 * Applies one recorded parameter change to the target set. When that change makes other parameters
 * of the target change too, the source set is synced from the target on the dispatcher. Execute
 * subscribes to the target's ParamValueChanged only for the duration of the TrySetValue call. The
 * handler flags any change event whose descriptor differs from the one being set.
 */
using Connecter.Services;

namespace Connecter
{
    /// <summary>
    ///     Makes mSourceParamSet and mTargetParamSet keep the same values. In case
    ///     some of the parameters being set externally while mTargetParamSet
    ///     is being re-evaluated, then we first re-evaluate mTargetParamSet,
    ///     then update mSourceParamSet.
    /// </summary>
    internal class UpdateParamAction
    {
        #region Fields (remaining)
        private readonly IParameterSet mSourceParamSet;
        private readonly IParameterSet mTargetParamSet;
        private readonly IDispatcher mDispatcher;

        private ParamValueChangedEventArgs mEventArgs;
        #endregion

        #region  Constructors & Destructor 

        public UpdateParamAction(IParameterSet sourceParamSet, IParameterSet targetParamSet, IDispatcher dispatcher, ParamValueChangedEventArgs e)
        {
            mSourceParamSet = sourceParamSet;
            mTargetParamSet = targetParamSet;
            mDispatcher = dispatcher;
            mEventArgs = e;
        }

        #endregion  Constructors & Destructor

        #region Updating Techniques area

        public void Execute()
        {
            // The subscription must be in place before TrySetValue so that change events raised
            // during the set are seen.
            mTargetParamSet.ParamValueChanged += OnParametersParamValueChangedEventHandler;
            try
            {
                mTargetParamSet.TrySetValue(mEventArgs.ParamDescriptor, mEventArgs.NewValue);

                // For example, if setting one parameter makes the target recompute another, that
                // second event sets the flag and the source is synced. If only the set parameter
                // itself changed, no sync happens.
                if (mHasUpdates)
                    mDispatcher.Invoke(() => mSourceParamSet.SyncWith(mTargetParamSet));
            }
            finally
            {
                // The finally block removes the handler even when TrySetValue throws, so the
                // target keeps no reference to this action.
                mTargetParamSet.ParamValueChanged -= OnParametersParamValueChangedEventHandler;
            }
        }

        #endregion

        #region Event Handling area

        private bool mHasUpdates;

        private void OnParametersParamValueChangedEventHandler(object sender, ParamValueChangedEventArgs e)
        {
            // Events are compared by descriptor identity, so the echo of the parameter being set
            // does not count as an update.
            if (!ReferenceEquals(mEventArgs.ParamDescriptor, e.ParamDescriptor))
                mHasUpdates = true;

        }

        #endregion
    }
}
