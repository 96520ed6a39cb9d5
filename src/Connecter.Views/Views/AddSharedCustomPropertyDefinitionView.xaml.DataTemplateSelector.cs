namespace Connecter.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using Model.BusinessObjects;
    using ViewModels;

    /// <summary>
    /// A template selector that manages template selection within a display 
    /// list of shared definition values.
    /// </summary>
    internal class SharedPropertyValuesTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the template for a short text property value.
        /// </summary>
        public DataTemplate ShortTextDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the template for a double property value.
        /// </summary>
        public DataTemplate DoubleDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the template for a date property value.
        /// </summary>
        public DataTemplate DateDataTemplate { get; set; }

        /// <inheritdoc />
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            //We operate on view model for shared list definition value, where we have property type.
            if (item is SharedCustomDefinitionValueViewModel)
            {
                // Safe cast, because the type test above already passed.
                var value = (SharedCustomDefinitionValueViewModel)item;
                // Only these three property types have templates; any other enum value falls
                // through to the null return.
                switch (value.PropertyType)
                {
                    case SupportedSharedCustomPropertyType.ShortText:
                        return ShortTextDataTemplate;
                    case SupportedSharedCustomPropertyType.Double:
                        return DoubleDataTemplate;
                    case SupportedSharedCustomPropertyType.Date:
                        return DateDataTemplate;
                }
            }

            // Returning null leaves the choice to the default WPF template lookup, which happens
            // for non-value items and for unmatched types.
            return null;
        }
    }
}
