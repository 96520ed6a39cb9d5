/*
 * Supplies the payload callback that ActiveSessionDataDTO.ToActiveSessionData expects, through one
 * shared instance.
 */
using Connecter.Integration;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel.Composition;

namespace Connecter.Components.Integration
{
    class ActiveSessionDataDeserializer
    {
        public static readonly ActiveSessionDataDeserializer Instance = new ActiveSessionDataDeserializer();

        public object DeserializePayload(Type bodyType, object payload)
        {
            // The payload must be a JObject, so any other non-null object makes the cast throw
            // InvalidCastException; bodyType chooses the target class.
            return JSONSerializer.Instance.DeserializeFromJObject(bodyType, (JObject)payload);
        }
    }
}
