using System.Threading;

namespace Connecter.Components.AutoAssignPreviews
{
	/// <summary>
	/// Raised when the auto-assigning has started.
	/// </summary>
	public class AutoAssignPreviewsActionStarted : IDomainEvent
	{
		/// <summary>
		/// Gets the CancellationTokenSource.
		/// </summary>
		/// <value>The CancellationTokenSource.</value>
		public CancellationTokenSource CancellationTokenSource { get; private set; }

		/// <summary>
		/// Initializes a new instance of the AutoAssignPreviewsActionStarted class.
		/// </summary>
		/// <param name="cancellationTokenSource">The cancellationTokenSource.</param>
		public AutoAssignPreviewsActionStarted(CancellationTokenSource cancellationTokenSource)
		{
			// The same token source is stored, so listeners that cancel it cancel the running
			// auto-assign.
			CancellationTokenSource = cancellationTokenSource;
		}
	}
}
