/*
 * Obtains an access token by asking the app API to open a page that displays the token, then
 * prompting the user to type it into a text input dialog. The class is a shared MEF export, so one
 * instance serves every importer.
 */
using System;
using System.ComponentModel.Composition;
using sybelio.Diagnostics;
using System.Threading.Tasks;
using Connecter.Services;
namespace Connecter.Teamwork.Components.VersionControlSystem
{
	[PartCreationPolicy( CreationPolicy.Shared )]
	[Export( typeof( DropboxAuthenticationService ) )]
	internal class DropboxAuthenticationService
	{
		private readonly IMessageDialog mMessageDialog;
		private readonly IConnecterAppApi mConnecterAppApi;
		private readonly ITextInputDialog mTextInputDialog;

		[ImportingConstructor]
		public DropboxAuthenticationService( IMessageDialog messageDialog, IConnecterAppApi connecterAppApi, ITextInputDialog textInputDialog )
		{
			mMessageDialog = messageDialog;
			mConnecterAppApi = connecterAppApi;
			mTextInputDialog = textInputDialog;
		}

		public async Task<string> AcquireAccessTokenAsync()
		{
			try
			{
				await mConnecterAppApi.OpenDropboxDisplayTokenUrlAsync().ConfigureAwait( false );
			}
			catch ( Exception excp )
			{
				Log.Error( excp, "Error while opening displa token url" );
				// The error dialog task is not awaited. Returning null tells the caller that no
				// token was obtained.
				mMessageDialog.ShowErrorAsync( "Error while trying to obtain access token" );
				return null;
			}

			// Because of ConfigureAwait(false) above, this dialog call may start off the original
			// synchronization context.
			var result = await mTextInputDialog.ShowDialogAsync( "Enter token" ).ConfigureAwait( false );

			return result.Text;
		}
	}
}
