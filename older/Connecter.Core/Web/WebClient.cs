/*
 * Sends JSON POST requests asynchronously through a shared, MEF-exported client.
 */
using sybelio.api.Rest.Web.JSON;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Connecter.Web
{
	[Export( typeof( IWebClient ) ), PartCreationPolicy( System.ComponentModel.Composition.CreationPolicy.Shared )]
	class WebClient : IWebClient
	{
		#region Constructors

		public WebClient()
		{
		}

		#endregion

		#region Methods

		public Task SendPostRequestJsonAsync( string url, object body )
		{
			// Task.Run moves the synchronous Send off the caller's thread; any exception faults
			// the returned task.
			return Task.Run( () => HttpWebRequestFactoryJSON.Instance.CreatePostRequest( url, body ).Send() );
		}

		#endregion
	}
}
