/*
 * Gives WorkspaceAccessException a subtype whose parameterless constructor supplies a default
 * message about the workspace user limit; the other constructors pass straight to the base, and
 * the protected one serves serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Connecter
{
    [Serializable]
	public class WorkspaceUsersLimitReachedException : WorkspaceAccessException
	{
		public WorkspaceUsersLimitReachedException() : base("Max workspace users limit is reached") { }
		public WorkspaceUsersLimitReachedException(string message) : base(message) { }
		public WorkspaceUsersLimitReachedException(string message, Exception inner) : base(message, inner) { }
		protected WorkspaceUsersLimitReachedException(
		  SerializationInfo info,
		  StreamingContext context) : base(info, context) { }
	}
}
