/*
 * Message type names; nameof makes each value equal its constant's name.
 */
namespace Connecter.Components.InterUserMessaging
{
	public static class MessageTypes
	{
		public const string IsolateViewMessage = nameof(IsolateViewMessage);
		public const string SelectRepositoryMessage = nameof(SelectRepositoryMessage);
	}
}
