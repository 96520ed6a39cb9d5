/*
 * Bundles everything needed to build one attribute row, meaning its value accessor and its view
 * model, and offers three factories for three sources: an entry of a parameter set, a reflected
 * property of an object, or a custom property of an item. Each factory fills a different subset of
 * the fields and leaves the rest null. DynamicAttribute's constructor later picks the accessor
 * from which fields are set: a PropertyInfo first, then a ParameterDescriptor, then a
 * CustomProperty.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using System.Reflection;

namespace Connecter.Views
{
    internal class AttributesCreationArgs
    {
        /// <summary>
        /// PropertyInfo stays null here, so DynamicAttribute builds a parameter-set accessor from
        /// the ParameterDescriptor, and Object must be the IParameterSet. The value range is the
        /// caller's, not the descriptor's.
        /// </summary>
        public static AttributesCreationArgs ForParameterSet(IDispatcherService dispatcher, IParameterSet parameterSet, ParameterDescriptor descriptor, GroupDescription group, string attributesGroupName, DynamicAttributeControlType controlType, ParamRange valueRange, DynamicAttributesControl control)
        {
            return new AttributesCreationArgs(dispatcher, parameterSet, group, null, descriptor, attributesGroupName, controlType, valueRange, control);
        }

        /// <summary>
        /// The range is read from descriptor.ParamRange, so descriptor must not be null. The
        /// PropertyInfo given here makes DynamicAttribute use a reflection accessor on obj.
        /// </summary>
        internal static AttributesCreationArgs ForObject(IDispatcherService dispatcher, object obj, GroupDescription group, PropertyInfo propertyInfo, IParameterDescriptor descriptor, string attributesGroupName, DynamicAttributeControlType controlType, DynamicAttributesControl control)
        {
            return new AttributesCreationArgs(dispatcher, obj, group, propertyInfo, descriptor, attributesGroupName, controlType, descriptor.ParamRange, control);
        }

        /// <summary>
        /// There is no descriptor, group name or range, and the group is GroupDescription.None.
        /// Only this factory sets the custom property, the popup queue and the manager, through the
        /// initializer, because the private constructor does not take them.
        /// </summary>
        public static AttributesCreationArgs ForCustomProperties(IDispatcherService dispatcher, IPopupNotificationsQueue popupNotificationsQueue, IItemCustomPropertiesManager itemCustomPropertiesManager, IContainCustomProperties item, ICustomPropertyInstance customProperty, DynamicAttributeControlType controlType, DynamicAttributesControl control)
        {
            return new AttributesCreationArgs(dispatcher, item, GroupDescription.None, null, null, null, controlType, null, control)
            {
                CustomProperty = customProperty,
                PopupNotificationQueue = popupNotificationsQueue,
                ItemCustomPropertiesManager = itemCustomPropertiesManager
            };
        }

        public IDispatcherService Dispatcher { get; private set; }

        public IPopupNotificationsQueue PopupNotificationQueue { get; private set; }

        public IItemCustomPropertiesManager ItemCustomPropertiesManager { get; private set; }

        public object Object { get; private set; }

        public GroupDescription Group { get; private set; }

        public PropertyInfo PropertyInfo { get; private set; }

        public IParameterDescriptor Descriptor { get; private set; }

        public ICustomPropertyInstance CustomProperty { get; private set; }

        public string AttributesGroupName { get; private set; }

        public DynamicAttributeControlType ControlType { get; private set; }

        public ParamRange ValueRange { get; private set; }

        public DynamicAttributesControl Control { get; private set; }


        /// <summary>
        /// The constructor stores the shared fields only. CustomProperty, PopupNotificationQueue
        /// and ItemCustomPropertiesManager stay null unless a factory sets them afterwards.
        /// </summary>
        private AttributesCreationArgs(IDispatcherService dispatcher, object obj, GroupDescription group, PropertyInfo propertyInfo, IParameterDescriptor descriptor, string attributesGroupName, DynamicAttributeControlType controlType, ParamRange valueRange, DynamicAttributesControl control)
        {
            Object = obj;
            Group = group;
            PropertyInfo = propertyInfo;
            Descriptor = descriptor;
            AttributesGroupName = attributesGroupName;
            ControlType = controlType;
            ValueRange = valueRange;
            Control = control;
            Dispatcher = dispatcher;
        }
    }
}
