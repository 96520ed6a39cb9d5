/*
 * A status text object with shared Empty, Error and Finished instances, plus factories for plain
 * and formatted text; Message can only be set through the constructor.
 */
using Connecter.IO;

namespace Connecter.Services
{
	public class LoadingDialogStatusMessage
	{
		public static LoadingDialogStatusMessage Empty = new LoadingDialogStatusMessage(string.Empty);

		public static LoadingDialogStatusMessage Error = new LoadingDialogStatusMessage("ERROR");

		public static LoadingDialogStatusMessage Finished = new LoadingDialogStatusMessage("FINISHED");

		public static LoadingDialogStatusMessage Create(string message)
		{
			return new LoadingDialogStatusMessage(message);
		}

		/// <summary>
		/// Goes through string.Format, so a placeholder index beyond args throws FormatException.
		/// Text containing literal braces should use the single-argument Create instead.
		/// </summary>
		public static LoadingDialogStatusMessage Create(string format, params object[] args)
		{
			return new LoadingDialogStatusMessage(string.Format(format, args));
		}

		public string Message { get; private set; }
		
		public LoadingDialogStatusMessage(string message)
		{
			this.Message = message;
		}
	}
}
