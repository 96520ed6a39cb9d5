/*
 * Feeds the workspace events of a hosted teamwork workspace to an EventToNotificationMapper, which
 * turns them into queued notifications. Initialize builds the mapper from the dependencies
 * captured in the constructor, or discards the handler when the active workspace is not hosted.
 * Each event is passed to the mapper synchronously, and a cached completed task is returned, so
 * callers never wait on asynchronous work.
 */
namespace Connecter.Teamwork.Model.Components.WorkspaceChangeNotifications
{
  using System.ComponentModel.Composition;
  using System.Threading.Tasks;

  using Connecter.Model;

  /// <summary>
  /// Intercepts workspace events and passes them to a mapper that queues the related notifications
  /// </summary>
  [Export(typeof(IWorkspaceEventsHandler))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  internal class WorkspaceChangeNotificationsListener : WorkspaceEventsHandlerBase
  {
    private readonly ITagsTree mTagsTree;
    private readonly IHostedTeamworkWorkspace mWorkspace;
    private readonly IHostedTeamworkWorkspaceManager mWorkspaceManager;
    private readonly Connecter.Model.Items.ICustomPropertyDefinitionsContainer mCustomPropertyDefinitionsContainer;
    /// <summary>
    /// One completed task reused for every call, so no task is allocated per event.
    /// </summary>
    private readonly Task mFinishedTask = Task.FromResult(true);
    private readonly IWorkspaceNotificationsQueue mWorkspaceNotificationsQueue;
    private readonly ICataloguedItemsContainer mCataloguedItemsContainer;
    private EventToNotificationMapper mMapper;

    public override string ID
    {
      get { return "WorkspaceChangeNotificationsListener"; }
    }

    public override double OrderingPriority
    {
      get { return 200.0; }
    }
    /// <summary>
    /// False means events raised by this same application instance are also turned into
    /// notifications.
    /// </summary>
    public override bool SkipEventsFromThisAppInstance
    {
      get { return false; }
    }

    [ImportingConstructor]
    public WorkspaceChangeNotificationsListener(ITagsTree tagsTree, 
                                                ISettingsManager settingsManager, 
                                                IWorkspaceNotificationsQueue notificationsQueue, 
                                                IHostedTeamworkWorkspaceManager workspaceManager,
                                                ICataloguedItemsContainer cataloguedItemsContainer, 
                                                Connecter.Model.Items.ICustomPropertyDefinitionsContainer customPropertyDefinitionsContainer)
    {
      mTagsTree = tagsTree;
      mWorkspaceManager = workspaceManager;
      mWorkspaceNotificationsQueue = notificationsQueue;
      mCataloguedItemsContainer = cataloguedItemsContainer;
      mCustomPropertyDefinitionsContainer = customPropertyDefinitionsContainer;
      // Null for any active workspace that is not hosted, which makes Initialize discard this
      // handler.
      mWorkspace = settingsManager.ActiveWorkspace as IHostedTeamworkWorkspace;
    }

    public override WorkspaceEventsHandlerInitResult Initialize()
    {
      if (mWorkspace == null)
        return WorkspaceEventsHandlerInitResult.Discard;

      mMapper = new EventToNotificationMapper(mTagsTree, 
                                         mWorkspace, 
                                         mWorkspaceNotificationsQueue,
                                         mWorkspaceManager,
                                         mCataloguedItemsContainer,
                                         mCustomPropertyDefinitionsContainer);
      return WorkspaceEventsHandlerInitResult.Keep;
    }

    public override Task HandleEventAsync(WorkspaceEventData eventData)
    {
      // Relies on Initialize having returned Keep; before that, mMapper is null.
      mMapper.EventReceived(eventData);
      return mFinishedTask;
    }
    public override Task HandleUnobservedEventAsync(IWorkspaceEvent evnt)
    {
      // Unobserved events produce no notifications.
      return mFinishedTask;
    }
  }
}
