/*
 * Chains five stages that turn container items into view models. The first applies view filters,
 * the second applies non-output item filters, the third applies output filters, then come stacking
 * and conversion to view models. Each stage is built from the one before it. The pipeline raises
 * OperationsFinished only when a stage finishes and none is still running. Dispose detaches the
 * view filters, unsubscribes from every stage and disposes the stages.
 */
using System;
using System.Linq;
using Connecter.Model;
using System.Windows.Threading;

namespace Connecter.ViewModels
{
  internal class ItemsViewPipeline
  {
    private readonly IItemsFiltersManager mItemFiltersManager;

    public IItemsContainer ItemsContainer { get; private set; }

    public ItemsViewPipelineViewFiltersStage FirstItemsFilteringStage { get; private set; }

    public ItemsViewPipelineItemsFiltersStage SecondItemsFilteringStage { get; private set; }

    public ItemsViewPipelineItemsFiltersStage FinalItemsFilteringStage { get; private set; }

    public ItemsViewPipelineItemsStackingStage StackingStage { get; private set; }

    public ItemsViewPipelineItemsToViewModelsStage ItemsToViewModelsStage { get; private set; }

    public bool HasRunningOperations
    {
      get
      {
        // True while any of the five stages reports work in progress.
        return
          this.FirstItemsFilteringStage.HasRunningOperations ||
          this.SecondItemsFilteringStage.HasRunningOperations ||
          this.FinalItemsFilteringStage.HasRunningOperations ||
          this.ItemsToViewModelsStage.HasRunningOperations ||
          this.StackingStage.HasRunningOperations;
      }
    }

    public event EventHandler OperationsFinished;

    public ItemsViewPipeline(GalleryViewModel galleryViewModel, IItemsFiltersManager itemsFiltersManager, IItemsContainer itemsContainer, ItemsSupplyType itemsSupplyType, ItemsSelectionState selectionToRestore)
    {
      this.mItemFiltersManager = itemsFiltersManager;

      this.ItemsContainer = itemsContainer;

      //First filtering stage
      this.FirstItemsFilteringStage = new ItemsViewPipelineViewFiltersStage(itemsFiltersManager.ItemsViewFilters, itemsContainer, itemsSupplyType);
      this.FirstItemsFilteringStage.OperationsFinished += this.OnStageOperationsFinishedEventHandler;

      //Second filtering stage
      this.SecondItemsFilteringStage = new ItemsViewPipelineItemsFiltersStage(itemsFiltersManager.ItemsFilters.Where((g) => g.FilterPluginType != FilterPluginType.Output).ToArray(), this.FirstItemsFilteringStage);
      this.SecondItemsFilteringStage.OperationsFinished += this.OnStageOperationsFinishedEventHandler;

      //Final filtering stage
      this.FinalItemsFilteringStage = new ItemsViewPipelineItemsFiltersStage(itemsFiltersManager.ItemsFilters.Where((g) => g.FilterPluginType == FilterPluginType.Output).ToArray(), this.SecondItemsFilteringStage);
      this.FinalItemsFilteringStage.OperationsFinished += this.OnStageOperationsFinishedEventHandler;

      //Stacking stage
      this.StackingStage = new ItemsViewPipelineItemsStackingStage(galleryViewModel.Dispatcher, galleryViewModel.FilenameAnalizer, galleryViewModel.CurrentStateService, this.FinalItemsFilteringStage);
      this.StackingStage.OperationsFinished += this.OnStageOperationsFinishedEventHandler;

      //Transforming stage
      this.ItemsToViewModelsStage = new ItemsViewPipelineItemsToViewModelsStage(galleryViewModel, this.StackingStage, selectionToRestore);
      this.ItemsToViewModelsStage.OperationsFinished += this.OnStageOperationsFinishedEventHandler;

      foreach (IItemsViewFilterPlugin viewFilter in itemsFiltersManager.ItemsViewFilters)
      {
        // The plugins are attached only after all stages exist, and Dispose detaches them.
        viewFilter.AttachToContainer(this.ItemsContainer);
      }

      //Run stages
      this.FirstItemsFilteringStage.Initialize();
      // Each filtering stage is initialized after the stage it reads from.
      this.SecondItemsFilteringStage.Initialize();
      this.FinalItemsFilteringStage.Initialize();
      this.ItemsToViewModelsStage.Initialize();
    }

    private void RaiseOperationsFinished()
    {
      // A stage that finishes while another is still busy raises nothing, so the event fires once
      // the last running stage finishes.
      if (!this.HasRunningOperations)
      {
        // Copied to a local so that an unsubscribe between the null check and the call cannot make
        // the call fail.
        EventHandler handler = this.OperationsFinished;
        if (handler != null)
          handler(this, EventArgs.Empty);
      }
    }

    private void OnStageOperationsFinishedEventHandler(object sender, EventArgs e)
    {
      RaiseOperationsFinished();
    }

    public void Dispose()
    {
      foreach (IItemsViewFilterPlugin viewFilter in this.mItemFiltersManager.ItemsViewFilters)
      {
        viewFilter.DetachFromContainer();
      }

      // Handlers are removed before the stages are disposed, so events raised during disposal do
      // not reach this pipeline.
      this.FirstItemsFilteringStage.OperationsFinished -= this.OnStageOperationsFinishedEventHandler;
      this.SecondItemsFilteringStage.OperationsFinished -= this.OnStageOperationsFinishedEventHandler;
      this.FinalItemsFilteringStage.OperationsFinished -= this.OnStageOperationsFinishedEventHandler;
      this.ItemsToViewModelsStage.OperationsFinished -= this.OnStageOperationsFinishedEventHandler;
      this.StackingStage.OperationsFinished -= this.OnStageOperationsFinishedEventHandler;

      this.FirstItemsFilteringStage.Dispose();
      this.SecondItemsFilteringStage.Dispose();
      this.FinalItemsFilteringStage.Dispose();
      this.ItemsToViewModelsStage.Dispose();
      this.StackingStage.Dispose();
    }
  }
}
