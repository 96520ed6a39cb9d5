/*
 * A background-process command that tells the dispatcher's current SyncFromEventsStep to resync
 * tagged items. It has no internal-features gate and no confirmation dialog. It is enabled only
 * while the current step is a started SyncFromEventsStep that is not already resyncing. Execute
 * repeats the type and resync checks but not the Started check.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
   using System;
   using Connecter.Extensibility;
   using Connecter.Model;

   internal class ResyncTaggedItemsCommand : IBackgroundProcessCommand
   {
      private const string Title = "Resync Tagged Assets";
      private readonly WebCatalogsEventDispatcher mWebCatalogsEventDispatcher;

      public ElementType CommandType
      {
         get { return ElementType.Emtpy; }
      }

      public double OrderingPriority { get; private set; }

      public event EventHandler RequiresRefresh;

      public ResyncTaggedItemsCommand(WebCatalogsEventDispatcher webCatalogsEventDispatcher, double orderingPriority)
      {
         mWebCatalogsEventDispatcher = webCatalogsEventDispatcher;
         OrderingPriority = orderingPriority;
      }

      public CommandStatus GetStatus()
      {
         if (IsAvailable())
         {
            return CommandStatus.Enabled(Title);
         }

         return CommandStatus.Disabled(Title);
      }

      public void Execute()
      {
         // The cast yields null when there is no current step or it is another step type, and then
         // nothing happens.
         var syncFromEventsStep = mWebCatalogsEventDispatcher.CurrentStep as SyncFromEventsStep;
         if (syncFromEventsStep != null && !syncFromEventsStep.IsResyncingTaggedItems)
         {
            syncFromEventsStep.ResyncTaggedItems();
         }
      }

      /// <summary>
      /// True only for a SyncFromEventsStep that is Started and not already resyncing; any other
      /// case shows the command as disabled.
      /// </summary>
      private bool IsAvailable()
      {
         var syncFromEventsStep = mWebCatalogsEventDispatcher.CurrentStep as SyncFromEventsStep;
         if (syncFromEventsStep != null && syncFromEventsStep.Status == StepStatus.Started && !syncFromEventsStep.IsResyncingTaggedItems)
         {
            return true;
         }

         return false;
      }
   }
}
