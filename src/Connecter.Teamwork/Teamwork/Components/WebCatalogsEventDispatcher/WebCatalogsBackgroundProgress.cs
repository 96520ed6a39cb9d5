/*
 * Reports progress for the web catalogs synchronization as a manually started background process.
 * Once AutoreportFromStorage supplies a progress store, GetProgressAsync reads the stored sync
 * progress and maps it to a BackgroundProcessProgress, turning stored errors into text activities.
 * Until then, it falls back to the base reporter. It also offers two commands that act on the
 * dispatcher passed in at construction.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Connecter;
using Connecter.Extensibility;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
	class WebCatalogsBackgroundProgress : BackgroundProcessReporter, IWebCatalogsProgressReporter
	{
		readonly WebCatalogsEventDispatcher mWebCatalogsEventDispatcher;

		IProgressStorage mProgressStorage;

		public WebCatalogsBackgroundProgress(WebCatalogsEventDispatcher webCatalogsEventDispatcher) 
			: base("Web Catalogs Synchronizer", 
			"Synchronizes WebCatalogs",
			BackgroundProcessStartupType.Manual, false, false, false, 20, null, null)
		{
			this.mWebCatalogsEventDispatcher = webCatalogsEventDispatcher;
		}

		/// <summary>
		/// Until this is called, progress comes from the base reporter. Passing null returns to
		/// that behaviour.
		/// </summary>
		public void AutoreportFromStorage(IProgressStorage progressStorage)
		{
			this.mProgressStorage = progressStorage;
		}

		public async override Task<BackgroundProcessProgress> GetProgressAsync()
		{
			BackgroundProcessProgress result = null;
			if (mProgressStorage!=null)
			{
				try
				{
					WebCatalogSyncProgress progress = await mProgressStorage.GetSyncProgressAsync().ConfigureAwait(false);
					// When no stored progress exists, the status is Finished. Any exception while
					// reading storage gives Errored instead of being thrown on.
					result = progress != null
						? CreateProgressFromSyncProgress(progress)
						: BackgroundProcessProgress.Create(Name, BackgroundProcessStatus.Finished);

				}
				catch (System.Exception)
				{
					result = BackgroundProcessProgress.Create(Name, BackgroundProcessStatus.Errored);
				}
			}
			else
			{
				result = await base.GetProgressAsync().ConfigureAwait(false);
			}
			return result;
		}

		public async override Task<IEnumerable<IBackgroundProcessCommand>> GetCommandsAsync()
		{
			return new IBackgroundProcessCommand[] {
				new ResyncTaggedItemsCommand(mWebCatalogsEventDispatcher, 1),
				new ReuploadAllPreviewsCommand(mWebCatalogsEventDispatcher, 2)
			};
		}

		/// <summary>
		/// The status is Errored when there are errors, else this reporter's own Status. Stored
		/// sync errors come first, followed by this reporter's own Errors.
		/// </summary>
		BackgroundProcessProgress CreateProgressFromSyncProgress(WebCatalogSyncProgress progress)
		{
			var activities = new List<ProcessActivity>();
			if (progress.Error != null)
			{
				activities.AddRange(CreateErrors(progress));
			}
			if (this.Errors.Any())
			{
				activities.AddRange(this.Errors);
			}
			return new BackgroundProcessProgress(
				Name, GetMessage(progress),
				activities.Any() ? BackgroundProcessStatus.Errored : Status,
				activities, Activities);
		}


		static IEnumerable<ProcessActivity> CreateErrors(WebCatalogSyncProgress progress)
		{
			return progress.Error.Errors.Select(e =>
				CreateError(progress.Error, e)
			);
		}

		static ProcessActivity CreateError(ProgressError error, ErrorInfo e)
		{
			var info = GetErrorInfo(error, e);
			// The activity is dated by the error's first recorded occurrence, or by the current
			// UTC time when there is none. Every ErrorInfo of one ProgressError gets this same
			// date.
			var date = error.Occurrences.Any() ? error.Occurrences.First().OccurredAt : System.DateTime.UtcNow;
			return new ProcessActivity(info, date);
		}

		static string GetMessage(WebCatalogSyncProgress progress)
		{
			// Uses the current operation's status message when there is one, and otherwise the
			// display name of the current step type.
			return progress.OperationInfo != null
				? progress.OperationInfo.StatusMessage
				: progress.CurrentStepType.DisplayName;
		}

		static string GetErrorInfo(ProgressError progressError, ErrorInfo error)
		{
			var errorInfo = new StringBuilder();
			// For example, MissingPreview with an entity and an operation name gives
			// "MissingPreview error occured for Entity: ... during operation: ...". Codes not
			// listed here become "Unknown error".
			switch (error.ErrorCode)
			{
				case ErrorCode.UnexpectedError:
					errorInfo.Append("Unexpected error");
					break;
				case ErrorCode.MissingPreview:
					errorInfo.Append("MissingPreview error");
					break;
				case ErrorCode.PreviewNotReadable:
					errorInfo.Append("PreviewNotReadable error");
					break;
				default:
					errorInfo.Append("Unknown error");
					break;
			}
			errorInfo.Append(" occured");
			if (error.EntityInfo != null)
			{
				errorInfo.AppendFormat(" for Entity: {0}", error.EntityInfo.ToString());
			}
			// The operation name comes from the enclosing ProgressError, so it is the same for
			// every ErrorInfo within it.
			if (StringUtil.IsNotNullOrEmpty(progressError.OperationName))
			{
				errorInfo.AppendFormat(" during operation: {0}", progressError.OperationName);
			}
			if (error.ExceptionInfo != null)
			{
				errorInfo.AppendFormat(" Exception: {0}", error.ExceptionInfo.ToString());
			}
			return errorInfo.ToString();
		}
	}
}
