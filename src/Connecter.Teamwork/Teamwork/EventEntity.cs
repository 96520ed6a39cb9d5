/*
 * Defines an event record that pairs an application GUID string with raw event bytes.
 */
namespace Connecter.Teamwork
{
    using System.Data.Entity;

    internal class EventEntity
    {
        public int ID { get; set; }

        public string ApplicationGuid { get; set; }

        public byte[] EventData { get; set; }
    }
}
