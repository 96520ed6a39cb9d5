namespace Connecter.Components.AutoAssignPreviews
{
	/// <summary>
	/// Raised when the auto-assigning previews has finished.
	/// </summary>
	public class AutoAssignPreviewsActionFinished : IDomainEvent
	{
	}
}
