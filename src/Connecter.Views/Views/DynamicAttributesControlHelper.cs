/*
 * Turns three kinds of source into arrays of DynamicAttribute for a DynamicAttributesControl:
 * items with custom properties, parameter sets, and lists of objects that carry settings. The
 * custom-property and parameter-set factories work in two steps. First they map a source-specific
 * type to a DynamicAttributeControlType, and None means the entry is skipped by returning null.
 * Otherwise they build AttributesCreationArgs and pick an attribute class from the value type.
 * Nulls are filtered out and results are materialised with ToArray. The list factory hands each
 * object to DynamicAttributeFactory and flattens what comes back, while
 * DynamicAttributeObjectEditModeData is a small read-only payload.
 */
using Connecter.Composition;
using Connecter.Controls;
using Connecter.Extensibility;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Connecter.Views
{
    /// <summary>
    /// Payload of EditModeEntered: the name and object an attribute wants edited outside the
    /// control.
    /// </summary>
    public class DynamicAttributeObjectEditModeData
    {
        /// <summary>
        /// Both properties are assigned only in the constructor, so the payload cannot be changed
        /// after it is raised.
        /// </summary>
        public string Name { get; private set; }
        public object Object { get; private set; }

        /// <summary>
        /// Stores both arguments as given with no checks, so either value may be null.
        /// </summary>
        public DynamicAttributeObjectEditModeData(string name, object obj)
        {
            Name = name;
            Object = obj;
        }
    }

    /// <summary>
    /// Builds attributes for custom properties; the services are fetched once, when the class is
    /// first used, and shared by every attribute.
    /// </summary>
    static class CustomPropertyFactory
    {
        /// <summary>
        /// These static readonly fields are resolved once, when the type initializes, so the
        /// composition container has to be ready before the first Create or TryCreateForProperty
        /// call.
        /// </summary>
        readonly static IDispatcherService mDispatcher = CompositionCore.Get<IDispatcherService>();
        readonly static IPopupNotificationsQueue mPopupNotificationsQueue = CompositionCore.Get<IPopupNotificationsQueue>();
        readonly static IItemCustomPropertiesManager mItemCustomPropertiesManager = CompositionCore.Get<IItemCustomPropertiesManager>();

        public static IEnumerable<DynamicAttribute> Create(IContainCustomProperties item, DynamicAttributesControl control)
        {
            // ToArray creates every attribute now, so enumerating the result again does not build
            // new attribute instances. Nulls are dropped, so five properties with one unmapped
            // type give four attributes.
            return item.CustomProperties.Select(d => TryCreateForProperty(item, d, control))
                                        .Where(r => r != null)
                                        .ToArray();
        }

        /// <summary>
        /// Returns null when the property definition maps to no control type, so callers must
        /// filter nulls.
        /// </summary>
        public static DynamicAttribute TryCreateForProperty(IContainCustomProperties item, ICustomPropertyInstance property, DynamicAttributesControl control)
        {
            // The control type is checked before any arguments are built, so unmapped definitions
            // cost nothing and the services are never touched for them.
            var ct = GetControlType(property.Definition);
            if (ct != DynamicAttributeControlType.None)
            {
                // The args carry the three shared services together with the item, the property,
                // the chosen control type and the owning control into the attribute.
                var args = AttributesCreationArgs.ForCustomProperties(mDispatcher,
                                                                         mPopupNotificationsQueue,
                                                                         mItemCustomPropertiesManager,
                                                                         item,
                                                                         property,
                                                                         ct,
                                                                         control);
                return CreateAttributeForProperty(property, args);
            }

            return null;
        }

        static DynamicAttributeControlType GetControlType(ICustomPropertyDefinition definition)
        {
            // Shared definitions are checked first and win over their PropertyType.
            if (definition is ISharedCustomPropertyDefinition)
            {
                return DynamicAttributeControlType.SharedCustomPropertyValueSeletor;
            }

            // Unknown property types map to None, which makes TryCreateForProperty return null.
            switch (definition.PropertyType)
            {
                // ShortText and LongText differ only in control (TextBox versus TextArea). Both
                // become string attributes in CreateAttributeForProperty.
                case CustomPropertyType.ShortText: return DynamicAttributeControlType.TextBox;
                case CustomPropertyType.LongText: return DynamicAttributeControlType.TextArea;
                case CustomPropertyType.Boolean: return DynamicAttributeControlType.CheckBox;
                case CustomPropertyType.Double: return DynamicAttributeControlType.DoubleInput;
                case CustomPropertyType.Date: return DynamicAttributeControlType.DatePicker;
                default: return DynamicAttributeControlType.None;
            }
        }

        /// <summary>
        /// This follows the same branch order as GetControlType, so the two must stay in step. A
        /// type mapped there but not here yields null after args are built, and that null is
        /// filtered by Create.
        /// </summary>
        static DynamicAttribute CreateAttributeForProperty(ICustomPropertyInstance property, AttributesCreationArgs args)
        {
            if (property.Definition is ISharedCustomPropertyDefinition)
            {
                // Shared definitions get their own attribute class whatever their PropertyType is,
                // matching the early return in GetControlType.
                return new DynamicAttributeSharedCustomProperty(args);
            }

            switch (property.Definition.PropertyType)
            {
                case CustomPropertyType.ShortText:
                // Text and user-defined properties both hold a string value.
                case CustomPropertyType.LongText: return new DynamicAttribute<string>(args);
                case CustomPropertyType.Boolean: return new DynamicAttribute<bool>(args);
                // Date properties carry a System.DateTime value, paired with the DatePicker
                // control chosen in GetControlType.
                case CustomPropertyType.Date: return new DynamicAttribute<System.DateTime>(args);
                case CustomPropertyType.Double: return new DynamicAttribute<double>(args);
                default: return null;
            }
        }
    }

    /// <summary>
    /// Builds attributes for the parameters of a parameter set; descriptors with no matching
    /// control or type are dropped.
    /// </summary>
    static class ParameterSetFactory
    {
        /// <summary>
        /// Only the dispatcher is needed here. Parameter-set args take no notification queue or
        /// properties manager.
        /// </summary>
        readonly static IDispatcherService mDispatcher = CompositionCore.Get<IDispatcherService>();

        /// <summary>
        /// Builds for every descriptor of the set; the overload with descriptors is used for
        /// descriptors added later.
        /// </summary>
        public static IEnumerable<DynamicAttribute> Create(IParameterSet paramSet, DynamicAttributesControl control)
        {
            // Uses every descriptor currently in the set. Passing a subset through the other
            // overload builds attributes for just those descriptors.
            return Create(paramSet, paramSet.Descriptors, control);
        }


        public static IEnumerable<DynamicAttribute> Create(IParameterSet paramSet, IEnumerable<ParameterDescriptor> descriptors, DynamicAttributesControl control)
        {
            // Same filter-and-materialise pattern as the custom-property factory. Unmapped control
            // types and unhandled value types both end as dropped nulls.
            var result = descriptors.Select(d => TryCreateForDescriptor(paramSet, d, control))
                                    .Where(r => r != null)
                                    .ToArray();

            return result;
        }

        static DynamicAttribute TryCreateForDescriptor(IParameterSet paramSet, ParameterDescriptor descriptor, DynamicAttributesControl control)
        {
            // Two independent lookups decide the outcome. A None control type skips the descriptor
            // before any args are built. A mapped control type can still produce null if
            // descriptor.Type has no case in CreateSettingForParameter.
            var ct = GetControlType(descriptor.UIControlType);
            if (ct != DynamicAttributeControlType.None)
            {
                // Each attribute's group comes from the descriptor's Group, which is how it is
                // placed in DynamicAttributesGroup.
                var args = AttributesCreationArgs.ForParameterSet(mDispatcher, paramSet, descriptor, descriptor.Group, string.Empty, ct, descriptor.ParamRange, control);
                // The value type comes from descriptor.Type, independent of the control type; a
                // type with no case gives null.
                return CreateSettingForParameter(descriptor.Type, args);
            }

            return null;
        }

        static DynamicAttributeControlType GetControlType(ParamUIControlType uiControlType)
        {
            // Several UI types share a control: None and Textbox both map to TextBox, and
            // FileFormatSeletor and StatusSelector both map to StatusSelector. Any value not
            // listed maps to None, so its descriptor is dropped.
            switch (uiControlType)
            {
                case ParamUIControlType.Checkbox: return DynamicAttributeControlType.CheckBox;
                case ParamUIControlType.ColorPicker:    return DynamicAttributeControlType.ColorPicker;
                case ParamUIControlType.ComboBox: return DynamicAttributeControlType.ComboBox;
                case ParamUIControlType.Custom:   return DynamicAttributeControlType.CustomControl;
                // A descriptor with no UI control type still gets a text box, so it is shown
                // rather than skipped.
                case ParamUIControlType.None:  return DynamicAttributeControlType.TextBox;
                case ParamUIControlType.FileSelector: return DynamicAttributeControlType.FileSelector;
                case ParamUIControlType.FolderSelector:   return DynamicAttributeControlType.FolderSelector;
                case ParamUIControlType.Slider: return DynamicAttributeControlType.Slider;
                case ParamUIControlType.DoubleSlider: return DynamicAttributeControlType.DoubleSlider;
                case ParamUIControlType.Textbox: return DynamicAttributeControlType.TextBox;
                case ParamUIControlType.DoubleTextBox: return DynamicAttributeControlType.DoubleInput;
                case ParamUIControlType.FileFormatSeletor: return DynamicAttributeControlType.StatusSelector;
                // The single and list file-format selectors with activation map to separate
                // control types, while their value class is picked later from ParamType.
                case ParamUIControlType.FileFormatSelectorWithActivation: return DynamicAttributeControlType.FileFormatSelectorWithActivation;
                case ParamUIControlType.FileFormatSelectorWithActivationList: return DynamicAttributeControlType.FileFormatSelectorWithActivationList;
                case ParamUIControlType.ComboAndShow: return DynamicAttributeControlType.ComboAndShow;
                case ParamUIControlType.FileFormatSeletorList: return DynamicAttributeControlType.FileFormatSelectorList;
                case ParamUIControlType.BatchMoreSelector: return DynamicAttributeControlType.FileFormatSelectorBatchMore;
                case ParamUIControlType.FPath:    return DynamicAttributeControlType.FPath;
                // The parameters the workflows, activity history and Substance parameters ask for.
                case ParamUIControlType.TextBlock: return DynamicAttributeControlType.TextBlock;
                case ParamUIControlType.CommentBox: return DynamicAttributeControlType.CommentBox;
                case ParamUIControlType.ColorLabel: return DynamicAttributeControlType.ColorLabel;
                case ParamUIControlType.Spinner: return DynamicAttributeControlType.Spinner;
                case ParamUIControlType.StatusSelector: return DynamicAttributeControlType.StatusSelector;
                default: return DynamicAttributeControlType.None;
            }
        }

        /// <summary>
        /// Chooses the attribute class from the value type alone. Scalar types use the generic
        /// DynamicAttribute, and colors, vectors, paths, status and file formats use dedicated
        /// classes.
        /// </summary>
        static DynamicAttribute CreateSettingForParameter(ParamType type, AttributesCreationArgs args)
        {
            switch (type)
            {
                case ParamType.Bool:   return new DynamicAttribute<bool>(args);
                case ParamType.String: return new DynamicAttribute<string>(args);
                case ParamType.Double: return new DynamicAttribute<double>(args);
                case ParamType.Float:  return new DynamicAttribute<float>(args);
                case ParamType.Long:   return new DynamicAttribute<long>(args);
                case ParamType.Int:    return new DynamicAttribute<int>(args);
                // Enum values are held as object, so one attribute type serves every enum
                // parameter.
                case ParamType.Enum: return new DynamicAttribute<object>(args);
                case ParamType.Color:  return new DynamicAttributeColor(args);
                // Vector2 is edited with int components and Vector3 with float components.
                case ParamType.IntVector: return new DynamicAttributeVector<int>(args);
                case ParamType.FloatVector: return new DynamicAttributeVector<float>(args);
                // File and folder attributes are given the shared dialog instances here. No other
                // case in this switch passes a dialog.
                case ParamType.FilePath: return new DynamicAttributeFilePath(FileBrowserDialog.Instance, args);
                case ParamType.FolderPath: return new DynamicAttributeFolder(FolderBrowserDialogPresenter.Instance, args);
                // Status values get a dedicated selector attribute. The StatusSelector control
                // type can come from either the StatusSelector or FileFormatSeletor UI type.
                case ParamType.Status: return new DynamicAttributesStatusSelector(args);
                case ParamType.FileFormats: return new DynamicAttributeFileFormatsSeletor(args);
                case ParamType.FileFormatsList: return new DynamicAttributeFileFormatsSeletorsList(args);
                // Unknown value types return null even though a control type was found, and Create
                // drops them.
                default: return null;
            }
        }
    }

    /// <summary>
    /// Flattens the attributes of every object in the list into a single sequence; objects yielding
    /// none add nothing.
    /// </summary>
    static class SettingsCollectionFactory
    {
        /// <summary>
        /// SelectMany flattens the per-object sequences, and the Where then drops any null entries
        /// inside them. Two objects yielding three and zero attributes give three in total.
        /// </summary>
        public static IEnumerable<DynamicAttribute> Create(IObjectWithSettingsList collection, DynamicAttributesControl control)
        {
            return collection.Objects.SelectMany(d => TryCreateForProperty(d, control))
                                     .Where(r => r != null)
                                     .ToArray();
        }

        static IEnumerable<DynamicAttribute> TryCreateForProperty(IObjectWithSettings descriptor, DynamicAttributesControl control)
        {
            // Each object goes to DynamicAttributeFactory with options from
            // DynamicAttributesCreationOptions.None(control), so the nested attributes are tied to
            // the same control as the list.
            return DynamicAttributeFactory.Create(descriptor, DynamicAttributesCreationOptions.None(control));
        }
    }
}
