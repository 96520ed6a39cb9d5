/*
 * Holds an active session in the string-based form read from JSON and turns it into an
 * ActiveSessionData. ToActiveSessionData converts the GUID strings and the format name, and passes
 * the raw SessionData object along with the caller's payload deserializer.
 */
using Connecter.Integration;
using System;
using System.Text;

namespace Connecter.Components.Integration
{
    class ActiveSessionDataDTO
    {
        public string ClientGuid { get; set; }

        public string SessionGuid { get; set; }

        public string MessageFormat { get; set; }

        public IntegrationEndpoint Endpoint { get; set; }

        public ActiveSessionEncodingDTO Encoding { get; set; }

        public Object SessionData { get; set; }


        public ActiveSessionData ToActiveSessionData(Func<Type, Object, Object> deserializePayload)
        {

            // When there is no Encoding section, null is passed as the encoding and ToEncoding is
            // not called.
            return new ActiveSessionData(this.ClientGuid.ToGuid(),
                                         this.SessionGuid.ToGuid(),
                                         Connecter.Integration.MessageFormat.GetByName(this.MessageFormat),
                                         this.Endpoint,
                                         this.Encoding != null ? this.Encoding.ToEncoding() : null,
                                         this.SessionData,
                                         deserializePayload);
        }
    }
}
