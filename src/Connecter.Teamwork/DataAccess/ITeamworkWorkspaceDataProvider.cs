namespace Connecter.Teamwork.DataAccess
{
	/// <summary>
	/// Represents a data provider in the Connecter workspace.
	/// The provider lifetime is bound to it's operation type (inside a IWorkspaceOperationContext).
	/// </summary>
	interface ITeamworkWorkspaceDataProvider
	{
		/// <summary>
		/// Decides the order in which providers take part in saving.
		/// </summary>
		double SavingChangesOrderingPriority { get; }

		TargetResources TargetResources { get; }

		/// <summary>
		/// Called once with the owning context before any other member is used.
		/// </summary>
		void Initialize(IWorkspaceOperationContext workspaceContext);

		void SavingChanges();

		void ChangesSaved();

		void SavingChangesFailed();

		void DisposingContext();
	}
}
