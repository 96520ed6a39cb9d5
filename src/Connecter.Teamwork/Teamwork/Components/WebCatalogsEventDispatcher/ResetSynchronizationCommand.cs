/*
 * An internal-only background-process command that calls ResetSynchronization on the dispatcher.
 * Unlike the preview commands, it is enabled whenever internal features are on, whatever the
 * current step is, and it runs without asking for confirmation.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
   using System;
   using Connecter.Extensibility;
   using Connecter.Model;

   internal class ResetSynchronizationCommand : IBackgroundProcessCommand
   {
      private const string Title = "(INT) Reset Synchronization";
      private readonly WebCatalogsEventDispatcher mWebCatalogsEventDispatcher;

      public ElementType CommandType
      {
         get { return ElementType.Emtpy; }
      }

      public double OrderingPriority { get; private set; }

      public event EventHandler RequiresRefresh;

      public ResetSynchronizationCommand(WebCatalogsEventDispatcher webCatalogsEventDispatcher, double orderingPriority)
      {
         mWebCatalogsEventDispatcher = webCatalogsEventDispatcher;
         OrderingPriority = orderingPriority;
      }

      /// <summary>
      /// Only the internal-features flag is consulted; there is no disabled state.
      /// </summary>
      public CommandStatus GetStatus()
      {
         if (!InternalFeaturesState.AreInternalFeaturesEnabled)
         {
            return CommandStatus.NotAvailable;
         }

         return CommandStatus.Enabled(Title);
      }

      /// <summary>
      /// Runs synchronously on the caller's thread with no dialog, so choosing the command resets
      /// at once.
      /// </summary>
      public void Execute()
      {
         mWebCatalogsEventDispatcher.ResetSynchronization();
      }
   }
}
