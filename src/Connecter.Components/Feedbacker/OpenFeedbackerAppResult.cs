/*
 * Outcome of starting the feedback application, built only through Failed or Successful. Success
 * means Exception is null, and callers read FeedbackerProcess only when HasFailed is false.
 */
using System;
using System.Diagnostics;

namespace Connecter.Components.Feedbacker
{
	internal class OpenFeedbackerAppResult
	{
		public static OpenFeedbackerAppResult Failed(Exception exception)
		{
			return new OpenFeedbackerAppResult
			{
				Exception = exception
			};
		}

		public static OpenFeedbackerAppResult Successful(Process feedbackerProcess)
		{
			return new OpenFeedbackerAppResult
			{
				FeedbackerProcess = feedbackerProcess
			};
		}

		public Process FeedbackerProcess
		{
			get;
			private set;
		}

		public Exception Exception
		{
			get;
			private set;
		}

		public bool HasFailed
		{
			get
			{
				return !IsSucessful;
			}
		}

		public bool IsSucessful
		{
			get
			{
				return Exception == null;
			}
		}

		private OpenFeedbackerAppResult()
		{
			// Do not use--use static methods
		}
	}
}
