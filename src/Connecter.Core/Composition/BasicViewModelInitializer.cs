/*
 * Creates a view model for a WPF element and makes it the element's DataContext. The resolver gets
 * the element as context for the lookup, and then the context is cleared. After the view model is
 * assigned, design mode also triggers its design-time initialization if it supports that.
 */
namespace Connecter.Composition
{
    using System.ComponentModel.Composition.Primitives;
    using System.Windows;
    using Connecter.Common;


    internal class BasicViewModelInitializer
    {
        #region Constants
        protected const string CannotFindViewModel = "Cannot get ViewModel. Please check that you applied the ExportViewModel attribute and that the ViewModel inherits from BaseViewModel";
        #endregion //Constants


        #region Data
        protected MEFedMVVMResolver resolver;
        #endregion //Data


        #region Constructor
        public BasicViewModelInitializer(MEFedMVVMResolver resolver)
        {
            this.resolver = resolver;
        } 
        #endregion //Constructor


        #region IViewModelResolver
        public virtual void CreateViewModel(Export viewModelContext, FrameworkElement containerElement)
        {
            // The element is the resolver's context for this one lookup only, and it is reset to
            // null before the result is checked.
            resolver.SetContextToExportProvider(containerElement);
            object viewModel = resolver.GetExportedValue(viewModelContext);
            resolver.SetContextToExportProvider(null);

            // A null result means no matching view model was exported, and the element's
            // DataContext stays unchanged.
            if (viewModel == null)
            {
                throw new System.InvalidOperationException(CannotFindViewModel);
            }

            containerElement.DataContext = viewModel;

            // Check if the given view model support design-time-mode initialization
            if (Designer.IsInDesignMode)
            {
                // Design-time setup runs only for view models that implement IDesignTimeAware;
                // others are used as created.
                IDesignTimeAware designTimeVm = containerElement.DataContext as IDesignTimeAware;
                if (designTimeVm != null)
                    designTimeVm.DesignTimeInitialization();
            }
        } 
        #endregion //IViewModelResolver
    }
}
