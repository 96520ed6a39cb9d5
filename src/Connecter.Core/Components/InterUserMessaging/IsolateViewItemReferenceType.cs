/*
 * How an isolate-view message refers to an item; Invalid is the default value.
 */
using Connecter.IO;

namespace Connecter.Components.InterUserMessaging
{
	public enum IsolateViewItemReferenceType
	{
		Invalid,
		ByID,
		ByPath
	}
}
