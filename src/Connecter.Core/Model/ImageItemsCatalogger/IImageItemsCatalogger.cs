/*
 * Catalogues image items asynchronously and reports counts through IProgress. It also offers
 * HasLastOperations together with an asynchronous undo of the last operations.
 */
using System;
using System.Threading.Tasks;

namespace Connecter.Model.ImageItemsCatalogger
{
  public interface IImageItemsCatalogger
  {
    #region Properties

    bool HasLastOperations
    { get; }

    #endregion


    #region Methods
    
    Task CatalogueItemsAsync(CatalogueImageItemsActionParams prms, IProgress<IImageItemsCataloggerProgressInfo> progress);

    Task UndoLastOperationsAsync();
    #endregion
  }
}
