/*
 * This is the base view model for one row of a dynamic attributes control. The constructor takes
 * the title, group, control type and descriptor data from AttributesCreationArgs. It builds an
 * accessor for the underlying value: a reflected property, a parameter-set parameter or an item's
 * custom property, checked in that order, and any other combination throws. Accessor ValueChanged
 * events go to OnAttributeValueChanged for subclasses. UpdateValue lets the subclass write its
 * value and then refreshes the registered dependents. Dispose detaches the handlers and disposes
 * the accessor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Model.BusinessObjects;
using sybelio.ComponentModel;
using sybelio.Diagnostics;

namespace Connecter.Views
{
    internal abstract class DynamicAttribute : NotifyingPropertyChangeObject, IOrderable, IDisposable, IContainTitle
    {
        /// <summary>
        /// The guard is shared with subclasses, which use it around both writes and syncs from the
        /// accessor.
        /// </summary>
        protected readonly EventCascadeGuard mUpdateValueGuard = new EventCascadeGuard();
        protected readonly IPropertyAccessor mAccessor;

        protected string mTitle;
        /// <summary>
        /// Dependents are kept in an array that is replaced on each registration.
        /// </summary>
        private IEnumerable<DynamicAttribute> mDependentAttributes = Enumerable.Empty<DynamicAttribute>();

        private bool mIsEnabled = true;

        protected DynamicAttributesControl Control { get; private set; }
        /// <summary>
        /// The mode is read from the control each time, so a change takes effect at the next edit.
        /// </summary>
        internal DynamicAttributesControlUpdateMode UpdateMode => Control.UpdateMode;
        internal IParameterDescriptor Descriptor { get; private set; }
        internal DynamicAttributeDescriptor DynamicAttributeDescriptor => Descriptor as DynamicAttributeDescriptor;
        /// <summary>
        /// Only attributes built from a custom property have an instance; for all others this is
        /// null.
        /// </summary>
        internal ICustomPropertyInstance CustomPropertyInstance
        {
            get
            {
                if (mAccessor != null && mAccessor is CustomPropertyAccessor)
                    return ((CustomPropertyAccessor)mAccessor).CustomPropertyInstance;

                return null;
            }
        }

        public string Title
        {
            get { return mTitle; }
            protected set
            {
                if (string.Equals(mTitle, value))
                    return;

                mTitle = value;
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// The base class treats every value as set; DynamicAttribute&lt;T&gt; narrows this for
        /// strings and reference types.
        /// </summary>
        internal virtual bool IsValueSetInUIControl => true;

        public GroupDescription Group { get; private set; }

        public double OrderingPriority
        {
            get
            {
                // Custom-property rows have no descriptor and sort at 0.
                if (Descriptor == null)
                    return 0;

                return Descriptor.OrderingPriority;
            }
        }

        public bool IsEnabled
        {
            get { return mIsEnabled; }
            set
            {
                if (mIsEnabled == value)
                    return;

                mIsEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// The row is read-only if either the control or the accessor is. ControlIsReadOnlyChanged
        /// raises the notification, because a change on the control does not raise it here by
        /// itself.
        /// </summary>
        public bool IsReadOnly => Control.IsReadOnly || mAccessor.IsReadOnly;

        /// <summary>
        /// Custom-property rows have no descriptor and are never required.
        /// </summary>
        public bool IsRequired => Descriptor != null && Descriptor.IsRequired;

        public bool ShowSeparator { get; private set; }

        public string WatermarkText { get; set; }

        public DynamicAttributeControlType ControlType { get; private set; }


        public DynamicAttribute(AttributesCreationArgs args)
        {
            Descriptor = args.Descriptor;
            Group = args.Group;
            ControlType = args.ControlType;
            Control = args.Control;

            if (Descriptor != null)
            {
                WatermarkText = Descriptor.WatermarkText;
            }

            // The title is assigned to the field, so no PropertyChanged is raised during
            // construction.
            if (args.Descriptor != null)
            {
                mTitle = args.Descriptor.DisplayName;
                ShowSeparator = args.Descriptor.ShowSeparator;
            }

            // If both a descriptor and a custom property were given, the custom property's name
            // would win as the title.
            if (args.CustomProperty != null)
            {
                mTitle = args.CustomProperty.Definition.Name;
                // The handler keeps the title in step with renames of the definition. Dispose
                // removes it.
                args.CustomProperty.Definition.NameChanged += OnDefinitionNameChangedEventHandler;
            }

            // ForObject supplies a PropertyInfo, ForParameterSet supplies a ParameterDescriptor
            // without one, and ForCustomProperties supplies neither, so each factory reaches a
            // different branch.
            if (args.PropertyInfo != null)
            {
                mAccessor = new PropertyInfoAccessor(args.Object, args.PropertyInfo, args.Descriptor);
            }
            else if (args.Descriptor is ParameterDescriptor)
            {
                mAccessor = new ParamSetParameterAccessor((IParameterSet)args.Object, (ParameterDescriptor)args.Descriptor);
            }
            else if (args.CustomProperty != null)
            {
                mAccessor = new CustomPropertyAccessor(args.Dispatcher, 
                                                       args.PopupNotificationQueue, 
                                                       args.ItemCustomPropertiesManager, 
                                                       (IContainCustomProperties)args.Object, 
                                                       args.CustomProperty);
            }
            else
            {
                // This is reached when args carry no PropertyInfo, no ParameterDescriptor and no
                // custom property.
                throw new ArgumentException("Invalid Attributes state");
            }
            // The subscription lasts until Dispose.
            mAccessor.ValueChanged += OnAttributeValueChangedEventHandler;
        }

        /// <summary>
        /// The subclass writes its own value first, and dependents are refreshed afterwards so they
        /// see the new value.
        /// </summary>
        public void UpdateValue()
        {
            UpdateValueCore();
            UpdateDependentAttributes();
        }

        protected abstract void UpdateValueCore();

        /// <summary>
        /// The new dependent gets the current state at once. Duplicates are not filtered, so
        /// registering the same attribute twice refreshes it twice.
        /// </summary>
        public void RegisterDependant(DynamicAttribute attribute)
        {
            mDependentAttributes = mDependentAttributes.Concat(new DynamicAttribute[] { attribute }).ToArray();

            UpdateDependentAttbiute(attribute);
        }

        internal void ControlIsReadOnlyChanged()
        {
            OnPropertyChanged("IsReadOnly");
        }

        protected virtual void OnAttributeValueChanged()
        {
        }

        protected void UpdateDependentAttributes()
        {
            foreach (DynamicAttribute attribute in mDependentAttributes)
            {
                UpdateDependentAttbiute(attribute);
            }
        }

        protected virtual void UpdateDependentAttbiute(DynamicAttribute attribute)
        {
        }

        private void OnAttributeValueChangedEventHandler(object sender, EventArgs e)
        {
            OnAttributeValueChanged();
        }

        private void OnDefinitionNameChangedEventHandler(object sender, EventArgs e)
        {
            // The rename is applied on the control's dispatcher before Title, a bound property,
            // changes.
            Control.Dispatcher.Invoke(() =>
            {
                Title = CustomPropertyInstance.Definition.Name;
            });
        }

        protected virtual void OnDispose()
        {
        }

        #region IDisposable

        /// <summary>
        /// The name-change handler is detached first, then the value handler, then the accessor is
        /// disposed, and the subclass hook runs last.
        /// </summary>
        public void Dispose()
        {
            if (CustomPropertyInstance != null)
            {
                CustomPropertyInstance.Definition.NameChanged -= OnDefinitionNameChangedEventHandler;
            }

            mAccessor.ValueChanged -= OnAttributeValueChangedEventHandler;
            mAccessor.Dispose();
            OnDispose();

            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
