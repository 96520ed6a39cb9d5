using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;
using System.Windows;

namespace Connecter.Composition
{
    /// <summary>
    /// Gives a view the view model exported under a name (see ExportViewModel). ViewModel uses the
    /// export's own creation policy; NonSharedViewModel always gets a new instance. For a
    /// data-context-aware view model only the imports of the data context are satisfied.
    /// </summary>
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.RegisterAttached("ViewModel", typeof(string), typeof(ViewModelLocator),
                                                new PropertyMetadata(null, (d, e) => OnViewModelChanged(d, e, CreationPolicy.Any)));

        public static readonly DependencyProperty NonSharedViewModelProperty =
            DependencyProperty.RegisterAttached("NonSharedViewModel", typeof(string), typeof(ViewModelLocator),
                                                new PropertyMetadata(null, (d, e) => OnViewModelChanged(d, e, CreationPolicy.NonShared)));

        public static string GetViewModel(DependencyObject obj)
        {
            return (string)obj.GetValue(ViewModelProperty);
        }

        public static void SetViewModel(DependencyObject obj, string value)
        {
            obj.SetValue(ViewModelProperty, value);
        }

        public static string GetNonSharedViewModel(DependencyObject obj)
        {
            return (string)obj.GetValue(NonSharedViewModelProperty);
        }

        public static void SetNonSharedViewModel(DependencyObject obj, string value)
        {
            obj.SetValue(NonSharedViewModelProperty, value);
        }

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e, CreationPolicy creationPolicy)
        {
            var element = d as FrameworkElement;
            var name = e.NewValue as string;
            if (element == null || string.IsNullOrEmpty(name))
                return;

            var resolver = ViewModelRepository.Instance.Resolver;
            Export export = resolver.GetViewModelExport(name, creationPolicy);
            if (export == null)
                throw new InvalidOperationException(string.Format("No view model is exported under the name {0}", name));

            object isDataContextAware;
            if (export.Metadata.TryGetValue("IsDataContextAware", out isDataContextAware) && (bool)isDataContextAware)
                new DataContextAwareViewModelInitializer(resolver).CreateViewModel(export, element);
            else
                new BasicViewModelInitializer(resolver).CreateViewModel(export, element);
        }
    }
}
