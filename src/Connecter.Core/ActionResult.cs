using System;

namespace Connecter
{
    /// <summary>
    /// Outcome of an action: successful, or failed with the exception or message telling why.
    /// </summary>
    public class ActionResult
    {
        public ActionResultStatus Status { get; private set; }

        public Exception Exception { get; private set; }

        public string ErrorMessage { get; private set; }

        public bool IsSuccessful => Status == ActionResultStatus.Successful;

        public bool HasFailed => Status == ActionResultStatus.Failed;

        protected ActionResult(ActionResultStatus status, Exception exception, string errorMessage)
        {
            Status = status;
            Exception = exception;
            ErrorMessage = errorMessage ?? exception?.Message;
        }

        public static ActionResult Successful() => new ActionResult(ActionResultStatus.Successful, null, null);

        public static ActionResult Failed(Exception exception) => new ActionResult(ActionResultStatus.Failed, exception, null);

        public static ActionResult<T> Successful<T>(T value) => new ActionResult<T>(ActionResultStatus.Successful, value, null, null);

        /// <summary>
        /// A failed result still carries a value (the fallback the caller gives).
        /// </summary>
        public static ActionResult<T> Failed<T>(Exception exception, T value) => new ActionResult<T>(ActionResultStatus.Failed, value, exception, null);
    }

    /// <summary>
    /// Outcome of an action that gives a value.
    /// </summary>
    public class ActionResult<T> : ActionResult
    {
        public T Value { get; private set; }

        internal ActionResult(ActionResultStatus status, T value, Exception exception, string errorMessage)
            : base(status, exception, errorMessage)
        {
            Value = value;
        }

        public static ActionResult<T> Failed(string errorMessage) => new ActionResult<T>(ActionResultStatus.Failed, default(T), null, errorMessage);

        public static new ActionResult<T> Failed(Exception exception) => new ActionResult<T>(ActionResultStatus.Failed, default(T), exception, null);
    }
}
