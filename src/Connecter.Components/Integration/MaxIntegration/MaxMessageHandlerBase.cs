/*
 * Base class for 3ds Max message handlers. A handler accepts a message only when its type is the
 * fixed Max type and its name equals the subclass's name. HandleAsync queues the subclass's
 * processing and returns at once with no response. Failures are logged later. Only UserException
 * failures are shown to the user.
 */
using System;
using System.Threading.Tasks;
using Connecter.Integration;
using Connecter.Services;
using Connecter.Threading;
using sybelio.Diagnostics;

namespace Connecter.Components.Integration.MaxIntegration
{
public abstract class MaxMessageHandlerBase<TMessageContent> : IMessageHandler
	where TMessageContent : class
{
	/// <summary>
	/// The field is static in a generic class, so there is one queue per content type, shared by
	/// the handlers for that type.
	/// </summary>
	private static readonly AsyncDelegateQueue mAsyncHandlersQueue = new AsyncDelegateQueue();
	private const string MessageType = "3dsmax_message";

	protected readonly IMessageDialog mMessageDialog;

	protected abstract string MessageName { get; }

	protected MaxMessageHandlerBase(IMessageDialog messageDialog)
	{
		mMessageDialog = messageDialog;
	}

	public bool CanHandle(MessageMetadata messageMetadata)
	{
		// Both checks ignore case. For example, type "3DSMAX_MESSAGE" with name "ADD_PREVIEWS"
		// still matches the previews handler.
		return string.Equals(messageMetadata.Type, MessageType, StringComparison.OrdinalIgnoreCase) &&
			string.Equals(messageMetadata.Name, MessageName, StringComparison.OrdinalIgnoreCase);
	}

	public Type ExpectedContentBodyType(MessageMetadata messageMetadata)
	{
		return typeof(TMessageContent);
	}

	public async Task<HandleMessageResult> HandleAsync(Message message)
	{
		// run in background to avoid deadlock if the handler uses an active window, which can happen if the message
		// content opens a modal (dialog, popup) for example
		var messageContent = message.Content as TMessageContent;
		// A content object of another type becomes null through the cast and is still passed to
		// the subclass.
		mAsyncHandlersQueue.Enqueue(() => ProcessMessageContentAsync(messageContent), ex =>
		{
			Log.Error(ex, "Error while handling max message {0}", message.Metadata.Name);

			var innerEx = ex.UnwrapAggregateException();
			// After aggregate exceptions are unwrapped, only user-facing errors reach the dialog;
			// the dialog task is not awaited.
			if(innerEx is UserException)
			{
				mMessageDialog.ShowErrorAsync(innerEx.Message);
			}
		});

		// Returns before processing ends, so the sender never sees processing errors.
		return HandleMessageResult.WithoutResponse;
	}

	protected abstract Task ProcessMessageContentAsync(TMessageContent content);
}
}
