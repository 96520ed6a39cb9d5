using System.Windows;

namespace Connecter.Model
{
    /// <summary>
    /// Supplies WPF DataObjects for clipboard or drag and drop.
    /// </summary>
    public interface IDataObjectProvider
    {
        /// <remarks>Must only be called from main thread.</remarks>
        DataObject GetDataObject();
    }
}
