/*
 * Exported through MEF as a non-shared shutdown condition that can hold off closing the
 * application while version control work is still running. If any action in the version control
 * system has not finished, it shows a warning question. The "wait" answer stops the shutdown, and
 * any other answer lets it continue. If no actions are pending, no dialog is shown and shutdown
 * continues.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem
{
   using System.ComponentModel.Composition;
   using System.Linq;
   using System.Threading.Tasks;
   using Connecter.Model.Items;
   using Connecter.Services;
   using Connecter.Extensibility;

   [Export(typeof(IShutDownCondition))]
   [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
   internal class VersionControlShutdownCondition : IShutDownCondition
   {
      private readonly IMessageDialog mMessageDialog;
      private readonly IVersionControlSystem mVersionControlSystem;

      [ImportingConstructor]
      public VersionControlShutdownCondition(IMessageDialog messageDialog, IVersionControlSystem versionControlSystem)
      {
         mMessageDialog = messageDialog;
         mVersionControlSystem = versionControlSystem;
      }

      public async Task<ShutdownAction> ExecuteAsync()
      {
         // Any stops at the first unfinished action; an empty action list yields false, so
         // shutdown continues without asking.
         if (mVersionControlSystem.Actions.Any(a => a.HasFinishedExecution() == false))
         {
            var result = await mMessageDialog.ShowQuestionWithWarningAsync(
               "Ongoing Version Control processes will be aborted if you close Connecter now!" +
               "\n\nClick the \"OK, I’ll wait\" button to stay in Connecter and let the processes finish." +
               "\n\nClick \"Ignore and close\" to leave Connecter.", 
               "OK, I’ll wait", 
               "Ignore and close").ConfigureAwait(false);
            
            if (result == MessageDialogResult.Yes)
            {
               return ShutdownAction.StopShutdown;
            }
         }
         return ShutdownAction.ContinueShutdown;
      }
   }
}
