/*
 * Contract for a filtering stage of the items view pipeline: after Initialize it raises change
 * events for items, file descriptions, file format data and the item collection itself.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio;

namespace Connecter.ViewModels
{
  internal interface IItemsViewPipelineFilteringStage
  {
    event ObjectChangeEventHandler<IBaseItem> ItemChanging;
    event ObjectChangeEventHandler<IBaseItem> ItemChanged;
    event ObjectChangeEventHandler<FileDescription> FileDescriptionChanged;
    event ObjectChangeEventHandler<FileFormatData> FileFormatDataChanged;
    event SingleValueArgsEventHandler<ItemsViewPipelineFilteringStageItemsChange> ItemsChanged;
    void Initialize();
  }
}
