/*
 * Carries one tag's guid as a string for event payloads. ForTag reads it from an ITag, and the
 * parameterless constructor leaves it null.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class IntegrationEventTagData
    {
        public static IntegrationEventTagData ForTag(ITag tag)
        {
            return new IntegrationEventTagData(tag.Guid.ToString());
        }

        public string Guid { get; set; }

        public IntegrationEventTagData()
        {

        }

        public IntegrationEventTagData(string guid)
        {
            Guid = guid;
        }
    }
}
