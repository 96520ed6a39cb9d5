/*
 * Records the outcome of copying one log file: whether the copy succeeded, and the copy's path.
 * The path is kept even on failure so cleanup can still try to delete it.
 */
namespace sybelio.Feedback.Services
{
	public class CollectLogResult
	{
		public static CollectLogResult Failed(string logCopyFileFullPath)
		{
			return new CollectLogResult() {
				LogCopyFileFullPath = logCopyFileFullPath
			};
		}

		public static CollectLogResult Successful(string logCopyFileFullPath)
		{
			return new CollectLogResult() {
				IsSuccessful = true,
				LogCopyFileFullPath = logCopyFileFullPath
			};	
		}

		private CollectLogResult() 
		{
		}

		public bool IsSuccessful{ get; private set; }
		public string LogCopyFileFullPath{ get; private set; }
	}
}
