/*
 * Immutable status text for a loading dialog. It is built directly or from a format string, and
 * shared Empty, Error and Finished instances are also provided.
 */
namespace Connecter.Services {
    public sealed class LoadingDialogStatusMessage {
        public static LoadingDialogStatusMessage Create(string message) {
            return new LoadingDialogStatusMessage(message);
        }

        /// <summary>
        /// string.Format throws FormatException when the format refers to more arguments than are
        /// given, and ArgumentNullException when format is null.
        /// </summary>
        public static LoadingDialogStatusMessage Create(string format, params object[] args) {
            return new LoadingDialogStatusMessage(string.Format(format, args));
        }

        public static LoadingDialogStatusMessage Empty = new LoadingDialogStatusMessage(string.Empty);

        public static LoadingDialogStatusMessage Error = new LoadingDialogStatusMessage("ERROR");

        public static LoadingDialogStatusMessage Finished = new LoadingDialogStatusMessage("FINISHED");

        public string Message { get; private set; }

        public LoadingDialogStatusMessage(string message) {
            Message = message;
        }
    }
}
