using System;
using System.ComponentModel.Composition;

namespace Connecter.Composition
{
    /// <summary>
    /// Exports a view model under a name for ViewModelLocator. The name and the data-context
    /// flag are the export's "Name" and "IsDataContextAware" metadata. A data-context-aware view
    /// model is not created by the locator: the view gets its imports satisfied once its data
    /// context is set to it.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ExportViewModel : ExportAttribute
    {
        /// <summary>
        /// The contract every view model is exported under.
        /// </summary>
        public const string ViewModelContractName = "ViewModel";

        public string Name { get; private set; }

        public bool IsDataContextAware { get; private set; }

        public ExportViewModel(string name)
            : this(name, false)
        {
        }

        public ExportViewModel(string name, bool isDataContextAware)
            : base(ViewModelContractName, typeof(object))
        {
            Name = name;
            IsDataContextAware = isDataContextAware;
        }
    }
}
