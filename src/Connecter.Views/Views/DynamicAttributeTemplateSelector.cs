using System.Windows;
using System.Windows.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// Picks the editor of an attribute of <see cref="DynamicAttributesControl"/> by its class and,
    /// for the generic DynamicAttribute&lt;T&gt; that XAML cannot name, by its ControlType; the
    /// templates are the resources of Views/DynamicAttributesControl.xaml (merged into the theme),
    /// found from the element that shows the attribute.
    /// </summary>
    internal class DynamicAttributeTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;
            var key = GetTemplateKey(item as DynamicAttribute);
            if (element == null || key == null)
            {
                return null;
            }
            return element.TryFindResource(key) as DataTemplate;
        }

        /// <summary>
        /// The classes deriving from DynamicAttribute&lt;T&gt; are tested before the control types.
        /// Booleans and options of a mutex group (a group name set) show as radio buttons.
        /// </summary>
        private static string GetTemplateKey(DynamicAttribute attribute)
        {
            if (attribute == null)
                return null;
            if (attribute is DynamicAttributeCharacterInput)
                return "DynamicAttributeCharacterInputTemplate";
            if (attribute is DynamicAttributeColor)
                return attribute.ControlType == DynamicAttributeControlType.ColorLabel ? "DynamicAttributeColorLabelTemplate" : "DynamicAttributeColorTemplate";
            if (attribute is DynamicAttributeComboBoxCollection)
                return "DynamicAttributeComboBoxCollectionTemplate";
            if (attribute is DynamicAttributeDateRange)
                return "DynamicAttributeDateRangeTemplate";
            if (attribute is DynamicAttributeFileFormatsSeletor)
                return "DynamicAttributeFileFormatsSelectorTemplate";
            if (attribute is DynamicAttributeFileFormatsSeletorsList)
                return "DynamicAttributeFileFormatsSelectorsListTemplate";
            if (attribute is DynamicAttributeFilePath || attribute is DynamicAttributeFolder)
                return "DynamicAttributePathTemplate";
            if (attribute is DynamicAttributeMutexGroup)
                return "DynamicAttributeMutexGroupTemplate";
            if (attribute is DynamicAttributeObject)
                return "DynamicAttributeObjectTemplate";
            if (attribute is DynamicAttributeOption option)
                return string.IsNullOrEmpty(option.AttributesGroupName) ? "DynamicAttributeOptionTemplate" : "DynamicAttributeRadioOptionTemplate";
            if (attribute is DynamicAttributeRenderer)
                return "DynamicAttributeRendererTemplate";
            if (attribute is DynamicAttributeSharedCustomProperty)
                return "DynamicAttributeSharedCustomPropertyTemplate";
            if (attribute is DynamicAttributeTextEntryList)
                return "DynamicAttributeTextEntryListTemplate";
            if (attribute is DynamicAttributeVector)
                return "DynamicAttributeVectorTemplate";
            if (attribute is DynamicAttributesStatusSelector)
                return "DynamicAttributeStatusSelectorTemplate";

            switch (attribute.ControlType)
            {
                case DynamicAttributeControlType.CheckBox:
                    var flag = attribute as DynamicAttribute<bool>;
                    return flag != null && !string.IsNullOrEmpty(flag.AttributesGroupName) ? "DynamicAttributeRadioButtonTemplate" : "DynamicAttributeCheckBoxTemplate";
                case DynamicAttributeControlType.TextArea:
                case DynamicAttributeControlType.CommentBox:
                    return "DynamicAttributeTextAreaTemplate";
                case DynamicAttributeControlType.TextBlock:
                case DynamicAttributeControlType.Label:
                    return "DynamicAttributeLabelTemplate";
                case DynamicAttributeControlType.DatePicker:
                    return "DynamicAttributeDatePickerTemplate";
                case DynamicAttributeControlType.DoubleInput:
                case DynamicAttributeControlType.Spinner:
                    return "DynamicAttributeDoubleInputTemplate";
                case DynamicAttributeControlType.IntegerInput:
                case DynamicAttributeControlType.IntegerOrPlusInfinity:
                    return "DynamicAttributeIntegerInputTemplate";
                // An integer (a Substance drop-down that lists no values) holds no enum value to
                // list: it gets the integer editor.
                case DynamicAttributeControlType.ComboBox:
                    return attribute is DynamicAttribute<int> ? "DynamicAttributeIntegerInputTemplate" : "DynamicAttributeComboBoxTemplate";
                case DynamicAttributeControlType.Slider:
                case DynamicAttributeControlType.DoubleSlider:
                    return "DynamicAttributeSliderTemplate";
                // TextBox, FixedList, AdjustableList, TextWithSuggestions, PasswordBox (a PasswordBox
                // cannot bind) and the parameter sets' other control types edit the value as text.
                default:
                    return "DynamicAttributeTextBoxTemplate";
            }
        }
    }
}
