/*
 * Turns the lightbox presenter's callback-style Show overloads into awaitable tasks. Each
 * ShowAsync overload creates a TaskCompletionSource, queues the matching Show call through
 * SendWorkAsync at Normal dispatcher priority, and returns the source's task at once. That task
 * completes only when the presenter invokes the completion callback handed to Show, not when the
 * queued work starts or finishes.
 */
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter;
using Connecter.IO;
using Connecter.Model.BusinessObjects;


namespace Connecter.Components.Lightbox
{	
	public static class ILightboxPresenterServiceExtensions
	{
		public static Task ShowAsync(this ILightboxPresenterService presenter, FilePath filePath)
		{
			// The bool result is only a completion signal: callers receive a plain Task, and a
			// second callback would make SetResult throw InvalidOperationException.
			var tcs = new TaskCompletionSource<bool>();
			// The task that SendWorkAsync returns is discarded, so callers learn of completion
			// only through tcs.
			presenter.SendWorkAsync(delegate
			{
				presenter.Show(filePath, () => tcs.SetResult(true));
			}, DispatcherPriority.Normal);

			return tcs.Task;
		}

		public static Task ShowAsync(this ILightboxPresenterService presenter, BitmapFromFileData bitmapData)
		{
			var tcs = new TaskCompletionSource<bool>();
			presenter.SendWorkAsync(delegate
			{
				presenter.Show(bitmapData, () => tcs.SetResult(true));
			}, DispatcherPriority.Normal);

			return tcs.Task;
		}


		public static Task ShowAsync(this ILightboxPresenterService presenter, LightboxFilesSequence sequence)
		{
			var tcs = new TaskCompletionSource<bool>();
			presenter.SendWorkAsync(delegate
			{
				presenter.Show(sequence, () => tcs.SetResult(true));
			}, DispatcherPriority.Normal);

			return tcs.Task;
		}

		public static Task ShowAsync(this ILightboxPresenterService presenter, LightboxArchiveEntriesSequence sequence)
		{
			var tcs = new TaskCompletionSource<bool>();
			presenter.SendWorkAsync(delegate
			{
				presenter.Show(sequence, () => tcs.SetResult(true));
			}, DispatcherPriority.Normal);

			return tcs.Task;
		}

		public static Task ShowAsync(this ILightboxPresenterService presenter, ILightboxSequence sequence)
		{
			var tcs = new TaskCompletionSource<bool>();
			presenter.SendWorkAsync(delegate
			{
				presenter.Show(sequence, () => tcs.SetResult(true));
			}, DispatcherPriority.Normal);

			return tcs.Task;
		}
		
		public static Task ShowAsync(this ILightboxPresenterService presenter, ILightboxSequence sequence, int previewIndex)
		{
			var tcs = new TaskCompletionSource<bool>();
			presenter.SendWorkAsync(delegate
			{
				presenter.Show(sequence, previewIndex, () => tcs.SetResult(true));
			}, DispatcherPriority.Normal);

			return tcs.Task;
		}

		public static Task ShowAsync(this ILightboxPresenterService presenter, IContainsPreviews obj)
		{
			//No preview index provided, default to the first preview
			return ShowAsync(presenter, obj, 0);
		}

		/// <summary>
		/// The overload without an index passes 0 here; previewIndex goes to Show unchanged, with
		/// no range check in this method.
		/// </summary>
		public static Task ShowAsync(this ILightboxPresenterService presenter, IContainsPreviews obj, int previewIndex)
		{
			var tcs = new TaskCompletionSource<bool>();
			presenter.SendWorkAsync(delegate
			{
				presenter.Show(obj, previewIndex, () => tcs.SetResult(true));
			}, DispatcherPriority.Normal);

			return tcs.Task;
		}
	}
}
