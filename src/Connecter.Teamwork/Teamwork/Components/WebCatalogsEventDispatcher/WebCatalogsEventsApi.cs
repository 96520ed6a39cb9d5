/*
 * Posts catalog events as a JSON array to a fixed local events endpoint. A single event is wrapped
 * in a one-element array, so both methods send the same shape.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using sybelio.api.Rest.Web.JSON;
using Connecter.Teamwork;
using sybelio.api.Rest.Web;
using Newtonsoft.Json;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
	class WebCatalogsEventsApi : IWebCatalogsEventsApi
	{
		private const string EventsUrl = "http://localhost:8082/events";

		public Task SendEventAsync(object evnt)
		{
			return SendEventsAsync(new[] { evnt });
		}

		public Task SendEventsAsync(IReadOnlyList<object> batch)
		{
			return HttpWebRequestFactoryJSON.Instance.CreatePostRequest(EventsUrl, batch).SendAsync();
		}
	}
}
