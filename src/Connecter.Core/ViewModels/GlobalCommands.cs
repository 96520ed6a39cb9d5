/*
 * Exposes an application-wide command that opens the URL passed as its command parameter and
 * ignores null or empty parameters.
 */
using System.Windows.Input;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
	public static class GlobalCommands
	{
		public static ICommand OpenUrl => mOpenUrl;

		private static readonly DelegateCommand<string> mOpenUrl;

		static GlobalCommands()
		{
			mOpenUrl = new DelegateCommand<string>( url =>
			{
				if ( url.IsNotNullOrEmpty() )
				{
					WindowsUtils.TryOpenUrl( url );
				}
			} );
		}
	}
}
