/*
 * Declares a read-only view of a file belonging to a web product, which raises property-change
 * notifications both before and after a value changes.
 */
using System.ComponentModel;

namespace Connecter.Model.BusinessObjects.WebProducts
{
  public interface IWebProductFile : INotifyPropertyChanging, INotifyPropertyChanged
  {
    long ProductID { get; }
   
    string FullPath { get; }

    string FullPathEnc { get; }

    string FileName { get; }

    long FileSize { get; }

    bool IsUserAdded { get; }

    bool IsMatchedToPhysicalFile { get; }

    bool IsLastVersionMatchedToPhysicalFile { get; }
  }
}
