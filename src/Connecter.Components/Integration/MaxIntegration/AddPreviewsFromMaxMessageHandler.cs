/*
 * Handles "add_previews" messages by finding the item for the message's file path and attaching
 * the listed preview files to it. The shared base class matches the message and queues the work.
 * The work then moves to a thread-pool task, where it builds parameters from the message content
 * and runs an add-previews action. That action also gets the message content's auto-hide and
 * remove-old flags. The content class is the type the base class reports as the expected message
 * body.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using sybelio.IO;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Integration;
using Connecter.Services;

namespace Connecter.Components.Integration.MaxIntegration
{
/// <summary>
/// MEF exports one shared instance as a message handler, so this same object serves every matching
/// message.
/// </summary>
[Export(typeof(Connecter.Integration.IMessageHandler))]
[PartCreationPolicy(CreationPolicy.Shared)]
class AddPreviewsFromMaxMessageHandler : MaxMessageHandlerBase<AddPreviewsFromMaxMessageContent>
{
	private readonly IFileSystem mFileSystem;
	private readonly IItemsManager mItemsManager;
	private readonly ISettingsManager mSettingsManager;
	private readonly IItemPreviewsManager mItemPreviewsManager;

	protected override string MessageName
	{
		// The base CanHandle compares this name with the message name, ignoring case.
		get { return "add_previews"; }
	}

	[ImportingConstructor]
	public AddPreviewsFromMaxMessageHandler(
		IFileSystem fileSystem,
		IItemsManager itemsManager,
		ISettingsManager settingsManager,
		IItemPreviewsManager itemPreviewsManager,
		IMessageDialog messageDialog)
		: base(messageDialog)
	{
		mFileSystem = fileSystem;
		mItemsManager = itemsManager;
		mSettingsManager = settingsManager;
		mItemPreviewsManager = itemPreviewsManager;
	}

	protected override Task ProcessMessageContentAsync(AddPreviewsFromMaxMessageContent content)
	{
		// Item lookup and the action run on a thread-pool thread rather than the thread that
		// dequeued the message.
		return Task.Run(async () =>
		{
			var item = mItemsManager.GetItemFor(content.FileFullPath);
			await AddPreviewsToItemAsync(item, content).ConfigureAwait(false);
		});
	}

	private async Task AddPreviewsToItemAsync(IBaseItem item, AddPreviewsFromMaxMessageContent content)
	{
		// Preview paths are converted to file paths once, in message order, and copied into an
		// array before the action is built.
		var actionParams = new AddPreviewsToItemActionParams(item, content.Previews.Select(p => p.FullPath.ToFilePath()).ToArray(), content.AutoHidePreviews, content.RemoveOldPreviews);
		var action = new AddPreviewsToItemAction(mFileSystem, mMessageDialog, mSettingsManager, mItemPreviewsManager, actionParams);

		await action.ExecuteAsync().ConfigureAwait(false);
	}
}

/// <summary>
/// Body type returned by ExpectedContentBodyType, so the incoming message content is expected in
/// this shape.
/// </summary>
public class AddPreviewsFromMaxMessageContent
{
	public string FileFullPath { get; set; }
	public bool AutoHidePreviews { get; set; }
	public bool RemoveOldPreviews { get; set; }
	public Preview[] Previews { get; set; }
}
}
