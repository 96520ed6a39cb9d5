/*
 * Turns an object into a flat list of DynamicAttribute editor fields. Create hands parameter sets,
 * objects with custom properties and objects with settings lists to their own factories. Any other
 * object is reflected over, and a field is built for each property that carries a descriptor. A
 * SettingsGroup descriptor recurses into the property's value. Other descriptors choose a control
 * type, either stated or inferred from the property type, and map it to a concrete field class.
 * The finished list is then scanned to link each field to the field named by its edit condition,
 * and DynamicAttributesCreationOptions carries the group, the group name and the owning control
 * through the recursion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Connecter.Controls;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;

namespace Connecter.Views
{
    internal static class DynamicAttributeFactory
    {
        /// <summary>
        /// The interface checks run in order, so an object implementing more than one of them goes
        /// only to the first matching factory. Those factories receive only options.Control, and
        /// their results skip the dependency linking below.
        /// </summary>
        public static IEnumerable<DynamicAttribute> Create(object obj, DynamicAttributesCreationOptions options)
        {
            if (obj is IParameterSet)
                return ParameterSetFactory.Create((IParameterSet)obj, options.Control);
            if (obj is IContainCustomProperties)
                return CustomPropertyFactory.Create((IContainCustomProperties)obj, options.Control);
            if (obj is IObjectWithSettingsList)
                return SettingsCollectionFactory.Create((IObjectWithSettingsList)obj, options.Control);

            // NonPublic is included, so private instance properties can yield fields too.
            // Properties without a descriptor contribute an empty sequence. Fields from nested
            // SettingsGroup values are flattened into this same array.
            var collection = obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SelectMany(p => CreateForPropety(obj, p, options))
                .ToArray();

            // Linking over the whole flattened array lets an edit condition refer to a field that
            // came from a nested settings group.
            FixupDependentAttributes(collection);

            return collection;
        }

        /// <summary>
        /// Builds at most one field. If the descriptor asks for Default, the control type is
        /// inferred from the property type, and a null PropertyInfo infers None. The group comes
        /// from the descriptor or falls back to options.Group. The result is null whenever the
        /// control type has no field class.
        /// </summary>
        public static DynamicAttribute TryCreateFromDescriptor(DynamicAttributeDescriptor attributeDescriptor, object obj, string propertyName, DynamicAttributesCreationOptions options)
        {
            var propertyInfo = attributeDescriptor.GetPropertyInfo(obj, propertyName);

            // For example, an int property with a Default descriptor becomes IntegerInput and then
            // a DynamicAttribute<int>.
            var type = attributeDescriptor.ControlType == DynamicAttributeControlType.Default
                ? TryGetDefaultControlTypeForPropertyInfo(propertyInfo)
                : attributeDescriptor.ControlType;

            var group = GetTheGroupToUse(attributeDescriptor, options);
            var args = AttributesCreationArgs.ForObject(mDispatcher, obj, group, propertyInfo, attributeDescriptor, options.AttributesGroupName, type, options.Control);
            return CreateAttributeForPropertyInfo(propertyInfo, type, args, options);
        }

        #region Member

        /// <summary>
        /// The dispatcher is resolved from the composition container once, when this static class
        /// is first used, and every field created here shares it.
        /// </summary>
        private static readonly IDispatcherService mDispatcher = Composition.CompositionCore.Get<IDispatcherService>();

        #endregion

        #region Private Methods

        #region CreateAttributeForPropertyInfo

        /// <summary>
        /// Maps a control type to a field class and passes the same creation args to each. None,
        /// SettingsGroup and any type not listed reach the default branch and give null, which
        /// callers drop.
        /// </summary>
        private static DynamicAttribute CreateAttributeForPropertyInfo(PropertyInfo propertyInfo, DynamicAttributeControlType controlType, AttributesCreationArgs args, DynamicAttributesCreationOptions options)
        {
            switch (controlType)
            {
                case DynamicAttributeControlType.CheckBox:
                    return new DynamicAttribute<bool>(args);
                case DynamicAttributeControlType.FixedList:
                case DynamicAttributeControlType.AdjustableList:
                case DynamicAttributeControlType.TextBox:
                case DynamicAttributeControlType.TextArea:
                case DynamicAttributeControlType.PasswordBox:
                case DynamicAttributeControlType.TextBlock:
                case DynamicAttributeControlType.Label:
                case DynamicAttributeControlType.TextWithSuggestions:
                    // Every text-like control, including both list kinds, edits its value as a
                    // string.
                    return new DynamicAttribute<string>(args);
                case DynamicAttributeControlType.DatePicker:
                    return new DynamicAttribute<DateTime>(args);
                case DynamicAttributeControlType.DoubleInput:
                    return new DynamicAttribute<double>(args);
                // An int property gets a scalar field. Int, float or double arrays get a vector
                // field, and any other type gives null.
                case DynamicAttributeControlType.IntegerOrPlusInfinity:
                    if (propertyInfo.PropertyType == typeof(int))
                        return new DynamicAttribute<int>(args);
                    if (propertyInfo.PropertyType.IsArray &&
                        (typeof(System.Collections.Generic.IEnumerable<int>).IsAssignableFrom(propertyInfo.PropertyType) ||
                        typeof(System.Collections.Generic.IEnumerable<float>).IsAssignableFrom(propertyInfo.PropertyType) ||
                        typeof(System.Collections.Generic.IEnumerable<double>).IsAssignableFrom(propertyInfo.PropertyType)))
                    {
                        // The vector field reads and writes the value as an array, so only array
                        // properties such as int[] get one; a List<int> gets no field.
                        Type vectorType = typeof(DynamicAttributeVector<>).MakeGenericType(new[] { propertyInfo.PropertyType.GetElementType() });
                        // The element type is known only at run time, so the generic type is
                        // closed through reflection. For example, a double[] property gets a
                        // DynamicAttributeVector<double>.
                        return Activator.CreateInstance(vectorType, new[] { args }) as DynamicAttribute;
                    }
                    return null;
                case DynamicAttributeControlType.IntegerInput:
                    return new DynamicAttribute<int>(args);
                case DynamicAttributeControlType.ComboBox:
                    // Properties holding a collection attribute get a combo-box collection field.
                    // Anything else, including enums inferred as ComboBox, is edited as a plain
                    // object.
                    if (typeof(ICollectionAttribute).IsAssignableFrom(propertyInfo.PropertyType))
                        return DynamicAttributeComboBoxCollection.CreateIfNotEmpty(args);
                    return new DynamicAttribute<object>(args); 
                case DynamicAttributeControlType.FolderSelector:
                    // The folder and file selectors receive a shared dialog instance that they use
                    // for browsing.
                    return new DynamicAttributeFolder(FolderBrowserDialogPresenter.Instance, args);
                case DynamicAttributeControlType.FileSelector:
                    return new DynamicAttributeFilePath(FileBrowserDialog.Instance, args);
                case DynamicAttributeControlType.Option:
                    // Option is the only field class that also receives the creation options.
                    return new DynamicAttributeOption(args, options);
                case DynamicAttributeControlType.MutexGroup:
                    return new DynamicAttributeMutexGroup(args);
                case DynamicAttributeControlType.DateRange:
                    return new DynamicAttributeDateRange(args);
                case DynamicAttributeControlType.FileFormatSelector:
                case DynamicAttributeControlType.FileFormatSelectorWithActivation:
                    // Both selector variants, with and without activation, share one field class;
                    // the list variants below do the same.
                    return new DynamicAttributeFileFormatsSeletor(args);
                case DynamicAttributeControlType.FileFormatSelectorList:
                case DynamicAttributeControlType.FileFormatSelectorWithActivationList:
                    return new DynamicAttributeFileFormatsSeletorsList(args);
                case DynamicAttributeControlType.CharacterInput:
                    return new DynamicAttributeCharacterInput(args);
                case DynamicAttributeControlType.TextEntryList:
                    return new DynamicAttributeTextEntryList(args);
                case DynamicAttributeControlType.SharedCustomPropertyValueSeletor:
                    return new DynamicAttributeSharedCustomProperty(args);
                case DynamicAttributeControlType.RendererSelector:
                    return new DynamicAttributeRenderer(args);
                case DynamicAttributeControlType.ColorPicker:
                case DynamicAttributeControlType.SystemColor:
                case DynamicAttributeControlType.HighQualityColor:
                    // All three colour control types share one field class.
                    return new DynamicAttributeColor(args);
                case DynamicAttributeControlType.Vector:
                    if (propertyInfo.PropertyType.IsArray &&
                        (typeof(System.Collections.Generic.IEnumerable<int>).IsAssignableFrom(propertyInfo.PropertyType) ||
                        typeof(System.Collections.Generic.IEnumerable<float>).IsAssignableFrom(propertyInfo.PropertyType) ||
                        typeof(System.Collections.Generic.IEnumerable<double>).IsAssignableFrom(propertyInfo.PropertyType)))
                    {
                        Type vectorType = typeof(DynamicAttributeVector<>).MakeGenericType(new[] { propertyInfo.PropertyType.GetElementType() });
                        return Activator.CreateInstance(vectorType, new[] { args }) as DynamicAttribute;
                    }
                    // If the property is not a numeric array, a Vector descriptor falls back to
                    // a plain DynamicAttribute of the property's own type, created through
                    // reflection.
                    Type attributeType = typeof(DynamicAttribute<>).MakeGenericType(new[] { propertyInfo.PropertyType });
                    return Activator.CreateInstance(attributeType, new[] { args }) as DynamicAttribute;
                case DynamicAttributeControlType.StatusSelector:
                    return new DynamicAttributesStatusSelector(args);
                case DynamicAttributeControlType.Object:
                    return new DynamicAttributeObject(args);
                // Unknown control types produce no field rather than an error.
                default:
                    return null;
            }
        }

        #endregion
  
        /// <summary>
        /// Inference tries exact type matches first, then enums, then assignability checks, and the
        /// first match wins. So a property whose type is a collection attribute becomes ComboBox
        /// even when it is also enumerable. A List&lt;int&gt; falls through to Vector, and because
        /// it is not an array, the Vector case then builds a
        /// DynamicAttribute&lt;List&lt;int&gt;&gt;.
        /// </summary>
        private static DynamicAttributeControlType TryGetDefaultControlTypeForPropertyInfo(PropertyInfo propertyInfo)
        {
            if (propertyInfo != null)
            {
                if (propertyInfo.PropertyType == typeof(int))
                    return DynamicAttributeControlType.IntegerInput;
                if (propertyInfo.PropertyType == typeof(string))
                    return DynamicAttributeControlType.FixedList;
                if (propertyInfo.PropertyType == typeof(bool))
                    return DynamicAttributeControlType.CheckBox;
                if (propertyInfo.PropertyType == typeof(RendererInfo))
                    return DynamicAttributeControlType.RendererSelector;
                if (propertyInfo.PropertyType == typeof(FilePath))
                    return DynamicAttributeControlType.FileSelector;
                if (propertyInfo.PropertyType == typeof(DirectoryPath))
                    return DynamicAttributeControlType.FolderSelector;
                if (propertyInfo.PropertyType == typeof(FileFormatsSetting))
                    return DynamicAttributeControlType.FileFormatSelector;
                if (propertyInfo.PropertyType == typeof(FileFormatsSettingWithActivation))
                    return DynamicAttributeControlType.FileFormatSelectorWithActivation;
                if (propertyInfo.PropertyType == typeof(System.Windows.Media.Color))
                    return DynamicAttributeControlType.ColorPicker;
                if (propertyInfo.PropertyType.IsEnum)
                    return DynamicAttributeControlType.ComboBox;
                if (typeof(Option).IsAssignableFrom(propertyInfo.PropertyType))
                    return DynamicAttributeControlType.Option;
                if (typeof(DateTimeRange).IsAssignableFrom(propertyInfo.PropertyType))
                    return DynamicAttributeControlType.DateRange;
                if (typeof(ICollectionAttribute).IsAssignableFrom(propertyInfo.PropertyType))
                    return DynamicAttributeControlType.ComboBox;
                // IsGenericType guarantees at least one type argument, and only the first one is
                // inspected. A FileFormatsSetting[] array is not generic, so it does not match
                // here.
                if (typeof(System.Collections.IEnumerable).IsAssignableFrom(propertyInfo.PropertyType)
                    && propertyInfo.PropertyType.IsGenericType
                    && propertyInfo.PropertyType.GenericTypeArguments.First() == typeof(FileFormatsSetting))
                    return DynamicAttributeControlType.FileFormatSelectorList;
                // Since && binds tighter than ||, the exact FileFormatsSettingWithActivationList
                // type matches on its own, whether or not it is generic.
                if (propertyInfo.PropertyType == typeof(FileFormatsSettingWithActivationList)
                     || typeof(System.Collections.IEnumerable).IsAssignableFrom(propertyInfo.PropertyType)
                            && propertyInfo.PropertyType.IsGenericType
                            && propertyInfo.PropertyType.GenericTypeArguments.First() == typeof(FileFormatsSettingWithActivation))
                    return DynamicAttributeControlType.FileFormatSelectorWithActivationList;
                if (propertyInfo.PropertyType == typeof(char))
                    return DynamicAttributeControlType.CharacterInput;
                // A plain string never reaches this check, because it matched FixedList above and
                // it is an IEnumerable<char>, not an IEnumerable<string>.
                if (typeof(IEnumerable<string>).IsAssignableFrom(propertyInfo.PropertyType))
                    return DynamicAttributeControlType.TextEntryList;
                if (typeof(IEnumerable<int>).IsAssignableFrom(propertyInfo.PropertyType) ||
                        typeof(IEnumerable<float>).IsAssignableFrom(propertyInfo.PropertyType) ||
                        typeof(IEnumerable<double>).IsAssignableFrom(propertyInfo.PropertyType))
                    return DynamicAttributeControlType.Vector;
            }

            // A null PropertyInfo or an unmatched type gives None, which produces no field.
            return DynamicAttributeControlType.None;
        }

        #region CreateForPropety

        /// <summary>
        /// Returns an empty sequence for a property without a descriptor, so SelectMany in Create
        /// contributes nothing for it.
        /// </summary>
        private static IEnumerable<DynamicAttribute> CreateForPropety(object obj, PropertyInfo propertyInfo, DynamicAttributesCreationOptions options)
        {
            var attributes = Enumerable.Empty<DynamicAttribute>();

            var attributeDescriptor = propertyInfo.GetDynamicAttributeDescriptor();
            if (attributeDescriptor != null)
            {
                // The test uses the declared property type, not the runtime type of its value. A
                // parameter-set property whose value is null falls through and yields no fields.
                // Its fields come from ParameterSetFactory and ignore the descriptor's group.
                if (typeof(IParameterSet).IsAssignableFrom(propertyInfo.PropertyType))
                {
                    var paramSet = propertyInfo.GetValue(obj) as IParameterSet;
                    if (paramSet != null)
                        return ParameterSetFactory.Create(paramSet, options.Control);
                }
                else
                    attributes = CreateForProperty(obj, propertyInfo, attributeDescriptor, options);
                    
            }

            return attributes;
        }

        /// <summary>
        /// A SettingsGroup descriptor turns the property's value into a nested set of fields. Any
        /// other descriptor yields at most one field. A null value or a null field leaves the
        /// sequence empty.
        /// </summary>
        private static IEnumerable<DynamicAttribute> CreateForProperty(object obj, PropertyInfo propertyInfo, DynamicAttributeDescriptor attributeDescriptor, DynamicAttributesCreationOptions options)
        {
            var attributes = Enumerable.Empty<DynamicAttribute>();

            if (attributeDescriptor.ControlType == DynamicAttributeControlType.SettingsGroup)
            {
                var objectValue = propertyInfo.GetValue(obj);
                if (objectValue != null)
                {
                    var group = GetTheGroupToUse(attributeDescriptor, options);
                    // The nested object keeps AttributesGroupName and Control but takes this
                    // descriptor's group, or the inherited one. For example, nested fields without
                    // their own group land in group A when this descriptor names A.
                    attributes = Create(objectValue, options.WithGroup(group));
                }
            }
            else
            {
                var attribute = TryCreateFromDescriptor(attributeDescriptor, obj, propertyInfo.Name, options);
                if (attribute != null)
                    attributes = new[] { attribute };
            }

            return attributes;
        }

        #endregion

        #region GetTheGroupToUse

        /// <summary>
        /// The descriptor's own group wins unless IsNullOrNone reports it as null or None. The
        /// inherited options.Group is then used, and that may itself be None.
        /// </summary>
        private static GroupDescription GetTheGroupToUse(DynamicAttributeDescriptor propertyDescriptor, DynamicAttributesCreationOptions options)
        {
            var group = propertyDescriptor.Group;
            if (group.IsNullOrNone())
                group = options.Group;
            return (group);
        }

        #endregion

        #region FixupDependentAttributes

        /// <summary>
        /// A field with no matching tag stays unlinked. When several fields share a tag, the first
        /// one in array order receives the dependant.
        /// </summary>
        private static void FixupDependentAttributes(DynamicAttribute[] attributes)
        {
            foreach (var attribute in attributes)
            {
                if (attribute.DynamicAttributeDescriptor != null && attribute.DynamicAttributeDescriptor.EditConditionAttributeTag != null)
                {
                    var editConditionAttributeTag = attribute.DynamicAttributeDescriptor.EditConditionAttributeTag; 
                    // string.Equals here is an ordinal comparison, so tags must match exactly,
                    // including case.
                    var editConditionAttribute = attributes.FirstOrDefault(a => string.Equals(a.DynamicAttributeDescriptor.Tag, editConditionAttributeTag));
                    if (editConditionAttribute != null)
                    {
                        editConditionAttribute.RegisterDependant(attribute);
                    }
                }
            }
        }

        #endregion
        #endregion
    }

    /// <summary>
    /// Options are immutable after construction, since every setter is private. Derived options are
    /// new instances, so sibling properties keep their own group during recursion.
    /// </summary>
    internal class DynamicAttributesCreationOptions
    {
        #region None

        /// <summary>
        /// Starts with no group and a null AttributesGroupName.
        /// </summary>
        public static DynamicAttributesCreationOptions None(DynamicAttributesControl control)
        {
            return new DynamicAttributesCreationOptions(GroupDescription.None, null, control);
        }

        #endregion

        #region WithRandonGroupName

        /// <summary>
        /// Each call gets a fresh GUID string as AttributesGroupName, so separate creations do not
        /// share a group name.
        /// </summary>
        public static DynamicAttributesCreationOptions WithRandonGroupName(GroupDescription group, DynamicAttributesControl control)
        {
            return new DynamicAttributesCreationOptions(group, GuidGenerator.NewStringGuid(true), control);
        }

        #endregion

        #region Properties

        public GroupDescription Group { get; private set; }

        /// <summary>
        /// Passed unchanged into every field's creation args, and it is null when the options come
        /// from None.
        /// </summary>
        public string AttributesGroupName { get; private set; }

        public DynamicAttributesControl Control { get; private set; }

        #endregion

        #region Constructors


        private DynamicAttributesCreationOptions()
        {
        }

        public DynamicAttributesCreationOptions(GroupDescription group, string attributesGroupName, DynamicAttributesControl control)
        {
            Group = group;
            AttributesGroupName = attributesGroupName;
            Control = control;
        }

        #endregion

        #region WithGroup

        /// <summary>
        /// Returns a copy with only the group replaced, leaving this instance untouched for the
        /// caller's remaining properties.
        /// </summary>
        public DynamicAttributesCreationOptions WithGroup(GroupDescription group)
        {
            return new DynamicAttributesCreationOptions(group, AttributesGroupName, Control);
        }

        #endregion
    }
}
