/*
 * Keeps one property of an object and one parameter of a ParameterSet in step in both directions.
 * The constructor subscribes to the object's PropertyChanged, if it implements
 * INotifyPropertyChanged, and to the set's ParamValueChanged. It then adds the parameter with the
 * property's current value. Each direction reads or writes the property by reflection through the
 * descriptor's Name and passes the value through the converter. Both handlers run their update
 * through one shared EventCascadeGuard. Dispose removes both subscriptions but leaves the
 * parameter in the set.
 */
using System;
using System.ComponentModel;

namespace Connecter
{
    public class ParamToPropertySynchronizer : IDisposable
    {
        private readonly object mObject;
        private readonly ParameterSet mParameters;

        private readonly ParameterDescriptor mDescriptor;
        private readonly IParamToPropertyConverter mConverter;

        public ParamToPropertySynchronizer(object obj, ParameterSet parameters, ParameterDescriptor descriptor)
            : this(obj, parameters, descriptor, NoConversionParamToPropertyConverter.Instance)
        {
        }

        /// <summary>
        /// One guard instance is shared by both handlers, so both directions of update go through
        /// the same guard.
        /// </summary>
        private readonly EventCascadeGuard mGuard = new EventCascadeGuard();

        public ParamToPropertySynchronizer(object obj, ParameterSet parameters, ParameterDescriptor descriptor, IParamToPropertyConverter converter)
        {
            mObject = obj;
            mParameters = parameters;
            mDescriptor = descriptor;

            mConverter = converter;

            if (mObject is INotifyPropertyChanged)
                ((INotifyPropertyChanged)mObject).PropertyChanged += OnPropertyChangedEventHandler;          

            mParameters.ParamValueChanged += OnParamValueChangedEventHandler;

            // The starting parameter value comes from the property, converted by
            // ConvertPropertyToParam.
            mParameters.Add(mDescriptor, GetValueFromObject());
        }

        private void SetValueFromParameter(object newValue)
        {
            // The property is found by name on the object's runtime type, searching public members
            // only. If no property has that name, GetProperty returns null and this throws
            // NullReferenceException.
            mObject.GetType().GetProperty(mDescriptor.Name).SetValue(mObject, mConverter.ConvertParamToProperty(newValue));
        }

        private void SetParameterValue()
        {
            mParameters.SetValue(mDescriptor, GetValueFromObject());
        }

        private object GetValueFromObject()
        {
            return mConverter.ConvertPropertyToParam(mObject.GetType().GetProperty(mDescriptor.Name).GetValue(mObject));
        }

        private void OnParamValueChangedEventHandler(object sender, ParamValueChangedEventArgs e)
        {
            // Matching is by reference, so a different descriptor instance with the same name does
            // not update the property.
            if (ReferenceEquals(e.ParamDescriptor, mDescriptor))
                mGuard.GuardAndActivate(() => SetValueFromParameter(e.NewValue));
        }

        private void OnPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            // Any property change triggers this, whatever e.PropertyName is, and the tracked
            // property is re-read and pushed to the parameter.
            mGuard.GuardAndActivate(() => SetParameterValue());
        }

        #region IDisposable Implementation

        public void Dispose()
        {
            if (mObject is INotifyPropertyChanged)
                ((INotifyPropertyChanged)mObject).PropertyChanged -= OnPropertyChangedEventHandler;

            mParameters.ParamValueChanged -= OnParamValueChangedEventHandler;

            GC.SuppressFinalize(this);
        }

        #endregion
    }

   
}
