/*
 * Converts workspace events to and from UTF-16 JSON bytes. Type names are written for every object
 * and resolved through CustomBinder, so the concrete event type is restored on reading.
 */
using System.Text;
using Newtonsoft.Json;


namespace Connecter.Teamwork
{

	/// <summary>
	/// Serializador para eventos de workspace.
	/// </summary>
	public static class WorkspaceEventsSerializer
	{
		private static readonly JSONSerializer mSerializer;


		static WorkspaceEventsSerializer()
		{
			// A single binder serves all calls, so its type-name cache lasts as long as the class.
			mSerializer = new JSONSerializer(Encoding.Unicode, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All, SerializationBinder = new CustomBinder() });
		}

		public static IWorkspaceEvent DeserializeFromBytes(byte[] eventData)
		{
			// Returns null when the deserialized object is not an IWorkspaceEvent.
			return mSerializer.DeserializeFromBytes(eventData) as IWorkspaceEvent;
		}


		public static byte[] SerializeToBytes(IWorkspaceEvent workspaceEvent)
		{
			return mSerializer.SerializeToBytes(workspaceEvent);
		}
	}

}
