using Connecter;

namespace Connecter.Model
{
	/// <summary>
	/// This signals that loading the data for the workspace has finished
	/// </summary>
	public class LoadWorkspaceDataFinished : IDomainEvent
	{
		/// <summary>
		/// Always the inverse of IsSuccessful. There is no third state.
		/// </summary>
		public bool HasFailed { get { return !IsSuccessful; } }

		public bool IsSuccessful { get; private set; }

		/// <summary>
		/// Pass false when loading failed, so that listeners can react to the failure.
		/// </summary>
		public LoadWorkspaceDataFinished(bool isSuccessful)
		{
			IsSuccessful = isSuccessful;
		}
	}
}
