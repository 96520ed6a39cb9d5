namespace Connecter.Common
{
    using System.ComponentModel;


    /// <summary>
    /// Provide info about the designer.
    /// </summary>
    public static class Designer
    {
        #region Fields
        /// <summary>
        /// Null until first read. After that the value is cached and never changes.
        /// </summary>
        private static bool? _isInDesignMode;
        #endregion //Fields


        #region Public Properties
        /// <summary>
        /// Gets whether or not the current code is design mode.
        /// </summary>
        public static bool IsInDesignMode
        {
            get
            {
                // NOTE1:
                // The alternative approach
                //     DesignerProperties.IsInDesignTool(DependencyObject);
                // is currently broken and will not work in the GAC installed deployment.
                // (but XBap version still works)

                // NOTE2
                // DependencyPropertyDescriptor says its use is optimized for getting the value frequently.
                // Therefore, this appears to be the proper way to get the value of the IsInDesignMode property
                if (!_isInDesignMode.HasValue)
                {
                    var prop = DesignerProperties.IsInDesignModeProperty;
                    // Design tools override the default value of this property for
                    // FrameworkElement. Reading the default therefore tells design time from run
                    // time without needing an element instance.
                    _isInDesignMode = (bool)DependencyPropertyDescriptor.FromProperty(prop, typeof(System.Windows.FrameworkElement)).Metadata.DefaultValue;
                }
                return _isInDesignMode.Value;
            } 
        } 
        #endregion
    }
}
