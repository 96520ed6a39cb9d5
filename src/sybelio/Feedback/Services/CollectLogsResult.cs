/*
 * Reports the outcome of one collection run: the per-file results, the temporary directory holding
 * the copies, and an error message when the run failed.
 */
using System.Collections.Generic;
using System.Linq;

namespace sybelio.Feedback.Services
{
	public class CollectLogsResult
	{
		public static CollectLogsResult Failed(string errorMessage)
		{
			return new CollectLogsResult() {
				ErrorMessage = errorMessage,
				CollectLogResults = Enumerable.Empty<CollectLogResult>()
			};
		}

		public static CollectLogsResult WithoutLogs()
		{
			return new CollectLogsResult() {
				CollectLogResults = Enumerable.Empty<CollectLogResult>()
			};
		}

		public static CollectLogsResult Create(IEnumerable<CollectLogResult> logs, string tempDirPath)
		{
			return new CollectLogsResult() {
				CollectLogResults = logs,
				TempDirPath = tempDirPath
			};
		}

		private CollectLogsResult() { }

		public bool HasFailed
		{
			get
			{
				return !IsSuccessful;
			}
		}

		public bool IsSuccessful
		{
			get
			{
				// Success depends only on ErrorMessage, so WithoutLogs and Create results both
				// count as successful even when individual copies failed.
				return string.IsNullOrEmpty(ErrorMessage);
			}
		}

		public string ErrorMessage {get; private set;}
		/// <summary>
		/// Null for Failed and WithoutLogs results, which tells cleanup there is no directory to
		/// remove.
		/// </summary>
		public string TempDirPath {get; private set;}
		public IEnumerable<CollectLogResult> CollectLogResults {get; private set;}
	}
}
