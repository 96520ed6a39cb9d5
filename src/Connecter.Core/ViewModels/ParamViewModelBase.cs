/*
 * Base for view models that show one parameter of a parameter set. The constructor subscribes to
 * the set's ParamValueChanged event. The private handler passes on only the events whose
 * descriptor equals this view model's descriptor, calling the overridable OnParamValueChanged, and
 * OnDispose removes the subscription. Name and IsReadOnly are read from the descriptor on each
 * access.
 */
namespace Connecter.ViewModels
{
    public abstract class ParamViewModelBase : BaseViewModel
    {
        #region Protected Members

        protected readonly IParameterSet mParamSet;
        protected readonly ParameterDescriptor mParamDescriptor;

        #endregion Protected Members

        #region Properties

        /// <summary>
        /// Gets the name of the parameter.
        /// </summary>
        public string Name
        {
            get { return this.mParamDescriptor.DisplayName; }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            // Only DisplayOnly counts as read-only; every other UI mode is treated as editable.
            get { return this.mParamDescriptor.UIMode == ParamUIMode.DisplayOnly; }
        }

        #endregion Properties

        #region Construction

        public ParamViewModelBase(IParameterSet paramSet, ParameterDescriptor descriptor)
        {
            this.mParamSet = paramSet;
            this.mParamDescriptor = descriptor;

            // The set holds a reference to this handler until OnDispose unsubscribes, so an
            // undisposed view model stays reachable from the set.
            this.mParamSet.ParamValueChanged += this.OnParamValueChangedEventHandler;
        }

        #endregion Construction

        #region Virtual Methods

        protected virtual void OnParamValueChanged(object sender, ParamValueChangedEventArgs e)
        {
        }

        #endregion Virtual Methods

        #region Event Handling

        private void OnParamValueChangedEventHandler(object sender, ParamValueChangedEventArgs e)
        {
            // Events raised for the set's other parameters are ignored here.
            if (e.ParamDescriptor == this.mParamDescriptor)
            {
                this.OnParamValueChanged(sender, e);
            }
        }

        #endregion Event Handling

        #region BaseViewModel Overrides

        protected override void OnDispose()
        {
            base.OnDispose();
            this.mParamSet.ParamValueChanged -= this.OnParamValueChangedEventHandler;
        }

        #endregion BaseViewModel Overrides
    }
}
