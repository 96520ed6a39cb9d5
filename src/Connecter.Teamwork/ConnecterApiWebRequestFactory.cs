/*
 * Provides one shared JSON web request factory that adds a clientid header to each request after
 * the base setup runs.
 */
namespace Connecter.Teamwork
{
	using sybelio.api.Rest.Web;
	using sybelio.api.Rest.Web.JSON;

	public class ConnecterApiWebRequestFactory : HttpWebRequestFactoryJSON
	{
		public static readonly ConnecterApiWebRequestFactory Instance = new ConnecterApiWebRequestFactory();

		protected override void OnRequestCreated(IWebRequest request)
		{
			base.OnRequestCreated(request);
			request.Headers.Add("clientid", "YOUR_CLIENT_ID");
		}
	}
}
