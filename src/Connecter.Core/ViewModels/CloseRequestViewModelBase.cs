namespace Connecter.ViewModels
{
	using System.Diagnostics.Contracts;
	using Connecter.Common;

	/// <summary>
	/// The Base ViewModel class for ViewModel that has close request.
	/// </summary>
	public abstract class CloseRequestViewModelBase : BaseViewModel, ICloseRequestViewModel
	{
		#region Members

		/// <summary>
		/// Created once in the constructor and never replaced, so listeners to CloseRequest stay
		/// attached for the object's life.
		/// </summary>
		private readonly ViewModelRequest mCloseRequest;

		#endregion


		#region Properties

		/// <summary>
		/// Gets close request object.
		/// </summary>
		public IViewModelRequest CloseRequest { get { return mCloseRequest; } }


		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of CloseRequestViewModelBase.
		/// </summary>
		public CloseRequestViewModelBase()
		{
			// The request is tied to this instance so raising it identifies which view-model wants
			// its window closed.
			mCloseRequest = new ViewModelRequest( this );
		}

		#endregion

		#region Methods

		/// <summary>
		/// Closes the window.
		/// </summary>
		public void CloseWindow()
		{
			RaiseCloseRequest();
		}

		/// <summary>
		/// Raises the close request.
		/// </summary>
		protected void RaiseCloseRequest()
		{
			// The request is raised before the hook runs, so listeners react before derived
			// classes do their own close work.
			mCloseRequest.Raise();
			OnCloseRequestRaised();
		}

		/// <summary>
		/// Allows derived-classes to do something when close request is raised.
		/// </summary>
		protected virtual void OnCloseRequestRaised() { }

		#endregion
	}
}
