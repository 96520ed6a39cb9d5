/*
 * An immutable carrier for an event row's ID, originator and raw event bytes. The constructor
 * takes eventData before originatorName.
 */
namespace Connecter.Teamwork
{
    internal class WorkspaceEventEntryEntityDetails
    {
        public long ID { get; private set; }

        public string OriginatorID { get; private set; }

        public string OriginatorName { get; private set; }

        public byte[] EventData { get; private set; }

        public WorkspaceEventEntryEntityDetails(long id, string originatorID, byte[] eventData, string originatorName)
        {
            ID = id;
            OriginatorID = originatorID;
            EventData = eventData;
            OriginatorName = originatorName;
        }
    }
}
