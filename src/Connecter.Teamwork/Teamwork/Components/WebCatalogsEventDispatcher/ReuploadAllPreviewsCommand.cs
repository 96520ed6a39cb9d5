/*
 * A background-process command that asks for confirmation and then tells the dispatcher's current
 * SyncFromEventsStep to reupload every image preview. It is shown to all users. It is enabled only
 * while the current step is a started SyncFromEventsStep that is not already reuploading. After
 * the dialog, Execute reads the current step again and repeats the type and reupload checks, since
 * the step may have changed in the meantime.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
   using System;
   using Connecter.Extensibility;
   using Connecter.Model;
   using Services;

   internal class ReuploadAllPreviewsCommand : IBackgroundProcessCommand
   {
      private const string Title = "Reupload All Previews";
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

      public ReuploadAllPreviewsCommand(WebCatalogsEventDispatcher webCatalogsEventDispatcher, double orderingPriority)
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

      /// <summary>
      /// As async void, Execute returns when the dialog is awaited; the reupload starts only after
      /// the user answers.
      /// </summary>
      public async void Execute()
      {
         var result = await mWebCatalogsEventDispatcher.MessageDialog.ShowQuestionWithWarningAsync(
            "This process will reupload all image previews for all asset so it may take a while!" +
            "\n\nAre you sure you want to continue?",
            "Continue", "Cancel");

         // Yes is treated as "Continue"; any other result leaves the previews untouched.
         if (result == MessageDialogResult.Yes)
         {
            var syncFromEventsStep = mWebCatalogsEventDispatcher.CurrentStep as SyncFromEventsStep;
            // The step is read again after the await, and a reupload already in progress is not
            // started twice.
            if (syncFromEventsStep != null && !syncFromEventsStep.IsReuploadingPreviews)
            {
               syncFromEventsStep.ReuploadAllPreviews();
            }
         }
      }

      /// <summary>
      /// True only for a SyncFromEventsStep that is Started and not reuploading; null or another
      /// step type gives false.
      /// </summary>
      private bool IsAvailable()
      {
         var syncFromEventsStep = mWebCatalogsEventDispatcher.CurrentStep as SyncFromEventsStep;
         if (syncFromEventsStep != null && syncFromEventsStep.Status == StepStatus.Started && !syncFromEventsStep.IsReuploadingPreviews)
         {
            return true;
         }

         return false;
      }
   }
}
