/*
 * Lets a view model raise a request event, with or without a typed value. Both classes pass the
 * view model given at construction as the event sender, not the request itself, and do nothing
 * when there are no subscribers.
 */
using sybelio;
using System;

namespace Connecter.ViewModels
{
	public class ViewModelRequest : IViewModelRequest
	{
		private readonly object mViewModel;

        public event EventHandler Raised;

        public ViewModelRequest(object viewModel)
		{
			mViewModel = viewModel;
		}

		public void Raise()
		{
			var handler = this.Raised;
			if( handler != null )
				handler( mViewModel, EventArgs.Empty );
		}
	}

	public class ViewModelRequest<T> : IViewModelRequest<T>
	{
		private readonly object mViewModel;

        public event SingleValueArgsEventHandler<T> Raised;

        public ViewModelRequest( object viewModel )
		{
			mViewModel = viewModel;
		}

		public void Raise( T value )
		{
			var handler = this.Raised;
			if( handler != null )
				handler( mViewModel, new SingleValueEventArgs<T>( value ) );
		}
	}
}
