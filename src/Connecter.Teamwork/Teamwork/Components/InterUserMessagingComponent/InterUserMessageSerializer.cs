/*
 * Turns any object into a marked text token and back again. Serialize writes the object to JSON,
 * wraps that in an InterUserMessage along with the runtime class name, writes the envelope to JSON
 * again, encodes it with CompressionServices.GZip and adds the prefix and suffix markers.
 * Deserialize reverses the outer steps and returns the envelope; Body stays as JSON for the caller
 * to parse according to Type. CanDeserialize only looks for the prefix, so the token may sit
 * inside other text.
 */
using System;
using System.Threading.Tasks;
using Connecter.Compression;
using Newtonsoft.Json;

namespace Connecter.Teamwork.Components.InterUserMessagingComponent
{
    static class InterUserMessageSerializer
    {
        private static readonly JsonSerializerSettings mSerializerSettings;
        private const string MessagePrefix = "cnctr.msg:";
        private const string MessageSuffix = ":endmsg";

        static InterUserMessageSerializer()
        {
            // Null properties are left out of both JSON layers, which keeps the encoded text
            // shorter.
            mSerializerSettings = new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore};
        }

        public static bool CanDeserialize(string text)
        {
            return text.IsNotNullOrEmpty() && text.IndexOf(MessagePrefix) > -1;
        }

        public static async Task<string> Serialize(object message)
        {
            return AddPrefixAndSuffix(await WrapAndEncodeMessageAsync(message).ConfigureAwait(false));
        }

        /// <summary>
        /// Any exception from stripping, decoding or parsing is caught and returned as a Failed
        /// result instead of being thrown.
        /// </summary>
        public static async Task<DeserializeInterUserAppMessageResult> Deserialize(string text)
        {
            DeserializeInterUserAppMessageResult result = null;
            try
            {
                string body = RemoveSuffixAndPrefix(text);
                string json = await CompressionServices.GZip.DecompressBase64StringAsync(body).ConfigureAwait(false);
                InterUserMessage msg = JsonConvert.DeserializeObject<InterUserMessage>(json);
                result = DeserializeInterUserAppMessageResult.Successful(msg);
            }
            catch (Exception ex)
            {
                result = DeserializeInterUserAppMessageResult.Failed(ex);
            }
            return result;
        }

        private static async Task<string> WrapAndEncodeMessageAsync(object message)
        {
            // Type is the bare class name without its namespace, for example
            // SelectRepositoryMessage.
            var m = new InterUserMessage(message.GetType().Name,
                JsonConvert.SerializeObject(message, mSerializerSettings));
            var jsonMessage = JsonConvert.SerializeObject(m, mSerializerSettings);
            return await CompressionServices.GZip.CompressToBase64StringAsync(jsonMessage).ConfigureAwait(false);
        }


        private static string AddPrefixAndSuffix(string encodedMessage)
        {
            return $"{MessagePrefix}{encodedMessage}{MessageSuffix}";
        }

        /// <summary>
        /// Keeps the text after the first prefix and before the first suffix that follows it; for
        /// example, "hi cnctr.msg:ABC:endmsg bye" gives "ABC". If there is no suffix, the rest of
        /// the text is kept.
        /// </summary>
        private static string RemoveSuffixAndPrefix(string text)
        {
            int index = text.IndexOf(MessagePrefix);
            string body = text.Substring(index + MessagePrefix.Length);
            int suffixIndex = body.IndexOf(MessageSuffix);
            if (suffixIndex > -1)
                body = body.Substring(0, suffixIndex);
            return body;
        }
    }
}
