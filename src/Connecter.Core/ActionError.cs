namespace Connecter
{
    /// <summary>
    /// The message telling why an action failed.
    /// </summary>
    public class ActionError
    {
        public string Message { get; private set; }

        public ActionError(string message)
        {
            Message = message;
        }

        public static ActionError Create(string format, params object[] args)
        {
            return new ActionError(string.Format(format, args));
        }
    }
}
