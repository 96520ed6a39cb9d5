/*
 * At run time, waits until the container element's DataContext is an object whose ExportViewModel
 * attribute name equals the export's "Name" metadata, then has the resolver satisfy that object's
 * imports. In design mode it hands off to the base initializer.
 */
using System.Linq;
using System.Windows;
using System.ComponentModel.Composition.Primitives;
using Connecter.Common;

namespace Connecter.Composition
{
    /// <summary>
    /// Allows initialization of view model only when its parent data context or datacontext's data context is initialized.
    /// </summary>
    internal class DataContextAwareViewModelInitializer : BasicViewModelInitializer
    {
        public DataContextAwareViewModelInitializer(MEFedMVVMResolver resolver)
            : base(resolver)
        {
        }

        public override void CreateViewModel(Export viewModelContext, FrameworkElement containerElement)
        {
            // Passing false makes the handler detach itself after the first matching data context.
            CreateViewModel(viewModelContext, containerElement, false);
        }

        public void CreateViewModel(Export viewModelContext, FrameworkElement containerElement, bool shouldReSatisfyImports)
        {
            if (!Designer.IsInDesignMode)
            {
                // Declared as null first so the lambda can refer to itself when it unsubscribes.
                DependencyPropertyChangedEventHandler dataContextChangedHandler = null;

                dataContextChangedHandler = (sender, e) =>
                {
                    if (containerElement.DataContext != null)
                    {
                        var exportViewModel = containerElement.DataContext.GetType().GetCustomAttributes(typeof(ExportViewModel), true).FirstOrDefault() as ExportViewModel;
                        // A context without the attribute, or with another name, is skipped and
                        // the handler stays attached for later changes.
                        if (exportViewModel == null || exportViewModel.Name != (string)viewModelContext.Metadata["Name"])
                            return;

                        if (!shouldReSatisfyImports)
                            containerElement.DataContextChanged -= dataContextChangedHandler;

                        resolver.SatisfyImports(containerElement.DataContext, containerElement);
                    }
                };

                if (containerElement.DataContext == null)
                    containerElement.DataContextChanged += dataContextChangedHandler;
                else
                    dataContextChangedHandler(null, new DependencyPropertyChangedEventArgs());
            }

            if (Designer.IsInDesignMode)
                base.CreateViewModel(viewModelContext, containerElement);
        }

    }
}
