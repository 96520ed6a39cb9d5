/*
 * Declares an awaitable POST that sends an object as a JSON body to a URL.
 */
using System.Threading.Tasks;
using Connecter.Services;

namespace Connecter.Web
{
	public interface IWebClient
	{
		Task SendPostRequestJsonAsync(string url, object body);
	}
}
