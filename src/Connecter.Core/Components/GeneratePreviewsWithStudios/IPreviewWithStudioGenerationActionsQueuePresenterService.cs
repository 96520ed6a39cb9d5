/*
 * Presenter for the generation actions queue, exposing whether it is visible and events for its
 * opening and closing.
 */
using System;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
	public interface IPreviewWithStudioGenerationActionsQueuePresenterService : IDispatcherObject<IPreviewWithStudioGenerationActionsQueuePresenterService>
	{
		bool IsQueueVisible { get; }

		event EventHandler QueueOpened;
		event EventHandler QueueClosed;

		void Show();
	}
}
