/*
 * Error reply implementing IMessageResponse: an integer code plus an optional message, printable
 * as one line.
 */
using Connecter.Integration;

namespace Connecter.Components.Integration
{
	public class ErrorResponse : IMessageResponse
	{
		public ErrorResponse()
		{ }

		public ErrorResponse(int errorCode, string errorMessage)
		{
			ErrorCode = errorCode;
			ErrorMessage = errorMessage;
		}

		public int ErrorCode { get; set; }

		public string? ErrorMessage { get; set; }

		public override string ToString()
		{
			// A null ErrorMessage prints as empty text, so code 5 gives "ErrorCode: 5,
			// ErrorMessage: ".
			return string.Format("ErrorCode: {0}, ErrorMessage: {1}", ErrorCode, ErrorMessage);
		}
	}
}
