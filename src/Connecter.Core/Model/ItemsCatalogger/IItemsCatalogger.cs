/*
 * Same shape as the image cataloguer, but it takes CatalogueItemsActionParams and reports
 * IItemsCataloggerProgressInfo, with HasLastOperations beside the undo method.
 */
using System;
using System.Threading.Tasks;

namespace Connecter.Model.ItemsCatalogger
{
  public interface IItemsCatalogger
  {
    #region Properties

    bool HasLastOperations
    { get; }

    #endregion


    #region Methods

    Task CatalogueItemsAsync(CatalogueItemsActionParams prms, IProgress<IItemsCataloggerProgressInfo> progress);

    Task UndoLastOperationsAsync();

    #endregion
  }
}
