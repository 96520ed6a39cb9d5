/*
 * An internal-only background-process command that asks the user to confirm, then tells the
 * dispatcher's current SyncFromEventsStep to delete all previews from storage. GetStatus hides the
 * command unless internal features are enabled. It is enabled only while the current step is a
 * started SyncFromEventsStep that is not already deleting previews. After the confirmation,
 * Execute reads the current step again and repeats the type and deleting checks, because the step
 * may have changed while the dialog was open.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
   using System;
   using Connecter.Extensibility;
   using Connecter.Model;
   using Services;

   internal class DeletePreviewsFromStorageCommand : IBackgroundProcessCommand
   {
      private const string Title = "(INT) Delete All Previews";
      private readonly WebCatalogsEventDispatcher mWebCatalogsEventDispatcher;

      private IMessageDialog MessageDialog
      {
         get { return mWebCatalogsEventDispatcher.MessageDialog; }
      }
      
      public ElementType CommandType
      {
         get { return ElementType.Emtpy; }
      }

      public double OrderingPriority { get; private set; }

      public event EventHandler RequiresRefresh;

      public DeletePreviewsFromStorageCommand(WebCatalogsEventDispatcher webCatalogsEventDispatcher, double orderingPriority)
      {
         mWebCatalogsEventDispatcher = webCatalogsEventDispatcher;
         OrderingPriority = orderingPriority;
      }

      /// <summary>
      /// The internal-features check comes first, so NotAvailable wins over the enabled and
      /// disabled states.
      /// </summary>
      public CommandStatus GetStatus()
      {
         if (!InternalFeaturesState.AreInternalFeaturesEnabled)
         {
            return CommandStatus.NotAvailable;
         }

         if (IsAvailable())
         {
            return CommandStatus.Enabled(Title);
         }

         return CommandStatus.Disabled(Title);
      }

      /// <summary>
      /// Being async void, Execute returns to its caller as soon as the dialog is awaited; deletion
      /// happens later, if at all.
      /// </summary>
      public async void Execute()
      {
         var result = await MessageDialog.ShowQuestionWithWarningAsync(
            "This will delete all previews from the storage and they will\nnot be visible in the Web catalog!!!" +
            "\n\nAre you sure?!?!?",
            "Yes, Delete", "Cancel");
         
         if (result == MessageDialogResult.Yes)
         {
            // Execute does not re-check Status == Started; it only guards against a different step
            // type and a delete already in progress.
            var syncFromEventsStep = mWebCatalogsEventDispatcher.CurrentStep as SyncFromEventsStep;

            if (syncFromEventsStep != null && !syncFromEventsStep.IsDeletingPreviews)
            {
               syncFromEventsStep.DeleteAllPreviews();
            }
         }
      }

      /// <summary>
      /// True only for a SyncFromEventsStep that is Started and not deleting; a null or other step
      /// type gives false.
      /// </summary>
      private bool IsAvailable()
      {
         var syncFromEventsStep = mWebCatalogsEventDispatcher.CurrentStep as SyncFromEventsStep;
         if (syncFromEventsStep != null && syncFromEventsStep.Status == StepStatus.Started && !syncFromEventsStep.IsDeletingPreviews)
         {
            return true;
         }

         return false;
      }
   }
}
