using System;
using System.Text;

namespace Connecter.Integration
{
	/// <summary>
	/// The outcome of one handler for one message: a reply to send back, no reply, or a failure
	/// (which sends no reply).
	/// </summary>
	public class HandleMessageResult
	{
		public static readonly HandleMessageResult WithoutResponse = new HandleMessageResult(null, null, null);

		public static HandleMessageResult WithResponse(IMessageResponse response)
		{
			return new HandleMessageResult(response, null, null);
		}

		public static HandleMessageResult Failed(Exception exception)
		{
			return new HandleMessageResult(null, null, exception);
		}

		public IMessageResponse Response { get; private set; }

		/// <summary>
		/// Encoding of the reply; null lets the sender use its default.
		/// </summary>
		public Encoding Encoding { get; private set; }

		public Exception Exception { get; private set; }

		public bool HasResponse { get { return Response != null; } }

		private HandleMessageResult(IMessageResponse response, Encoding encoding, Exception exception)
		{
			Response = response;
			Encoding = encoding;
			Exception = exception;
		}
	}
}
