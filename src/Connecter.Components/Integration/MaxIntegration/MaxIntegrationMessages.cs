/*
 * Plain property bags for the Max integration messages: a preview path, an error text, a status
 * string, and a TCP address and port.
 */
using Connecter.IO;

namespace Connecter.Components.Integration.MaxIntegration
{
	public class Preview
	{
		public string FullPath { get; set; }

		/// <summary>
		/// Recomputed from FullPath on every read, so it follows later changes to FullPath.
		/// </summary>
		public FilePath FilePath
		{
			get { return FilePath.Create(FullPath); }
		}

		public DirectoryPath DirectoryPath
		{
			get { return this.FilePath.DirectoryPath; }
		}
	}

	public class ErrorResponse
	{
		public string ErrorMessage { get; set; }

		public ErrorResponse()
		{
		}

		public ErrorResponse(string errorMessage)
		{
			this.ErrorMessage = errorMessage;
		}
	}

	public class GenericResponse
	{
		public string Status { get; set; }
	}

	public class StartTcpCommunication : IMessage
	{
		public string ID { get; set; }
		public string Address { get; set; }
		public int Port { get; set; }
	}
}
