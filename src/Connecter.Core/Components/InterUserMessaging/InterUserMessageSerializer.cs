/*
 * Turns app messages into framed text tokens and back. To serialize, the message is turned into
 * JSON and stored as the body of a metadata object tagged with the message class's short name.
 * That metadata is turned into JSON, GZip-compressed to Base64 and wrapped in the prefix and
 * suffix. Deserializing reverses these steps: strip the framing, decompress, parse the metadata,
 * look up the type name in the registry and then deserialize the body. The registry is filled once
 * in the static constructor and only read afterwards, so only registered message types can be read
 * back.
 */
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using Connecter.Compression;
using Connecter.IO;
using Newtonsoft.Json;
using Timer = System.Threading.Timer;

namespace Connecter.Components.InterUserMessaging
{
    public static class InterUserMessageSerializer
    {
        /// <summary>
        /// These markers frame the Base64 payload so RemoveSuffixAndPrefix can cut it out of
        /// surrounding text.
        /// </summary>
        private const string MessagePrefix = "cnctr.msg:";
        private const string MessageSuffix = ":endmsg";

        private static readonly JSONSerializer mSerializer;

        /// <summary>
        /// Keys are the short class names that WrapAndEncodeMessageAsync writes into the metadata,
        /// so a received message is accepted only if its type was registered here.
        /// </summary>
        private static readonly Dictionary<string, Type> mTypeNameToObjectTypeDictionary;

        static InterUserMessageSerializer()
        {
            // Ignoring nulls leaves null properties out of both the body JSON and the metadata
            // JSON, which keeps the compressed token smaller.
            mSerializer = new JSONSerializer(new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });

            mTypeNameToObjectTypeDictionary = new Dictionary<string, Type>();
            // A new message type must be registered here to be deserializable; Dictionary.Add
            // throws if the same name is added twice.
            mTypeNameToObjectTypeDictionary.Add(nameof(IsolateViewMessage), typeof(IsolateViewMessage));
            mTypeNameToObjectTypeDictionary.Add(nameof(SelectRepositoryMessage), typeof(SelectRepositoryMessage));
        }

        public static bool CanDeserialize(string text)
        {
            return InterUserMessageService.IsMessage(text);
        }

        public static async Task<string> SerializeAsync(object message)
        {
            // ConfigureAwait(false) lets the compression continuation run without returning to the
            // caller's synchronization context.
            string encodedMessage = await WrapAndEncodeMessageAsync(message).ConfigureAwait(false);
            return AddPrefixAndSuffix(encodedMessage);
        }

        public static async Task<DeserializeInterUserMessageResult> DeserializeAsync(string text)
        {
            DeserializeInterUserMessageMetadataResult deserializeToMesageResult =
                await DeserializeToMessageAsync(text).ConfigureAwait(false);

            // A failure from any stage of unframing, decompression or metadata parsing arrives
            // here as the exception of the intermediate result.
            if (deserializeToMesageResult.IsSuccessful)
            {
                InterUserMessageMetadata interUserMessageMetadata = deserializeToMesageResult.MessageMetadata;
                
                Type messageType;
                if (mTypeNameToObjectTypeDictionary.TryGetValue(interUserMessageMetadata.Type, out messageType))
                {
                    // The body is deserialized into the registered type; if the object does not
                    // implement IInterUserAppMessage, the as cast yields null and the returned
                    // result reports neither success nor failure.
                    IInterUserAppMessage message = mSerializer.DeserializeFromString(messageType, interUserMessageMetadata.Body) as IInterUserAppMessage;
                    return DeserializeInterUserMessageResult.Successful(message);
                }
                else
                {
                    // Reached for any type name absent from the registry, even when the rest of
                    // the token decoded correctly.
                    return DeserializeInterUserMessageResult.Failed(new Exception("Message type not supported"));
                }
            }
            else
            {
                return DeserializeInterUserMessageResult.Failed(deserializeToMesageResult.Exception);
            }
        }

        private static async Task<string> WrapAndEncodeMessageAsync(object message)
        {
            // Type.Name has no namespace, so an IsolateViewMessage is tagged "IsolateViewMessage".
            // The body is already a JSON string, so it is encoded a second time as a string
            // property of the metadata.
            InterUserMessageMetadata messageMetadata = new InterUserMessageMetadata(message.GetType().Name, mSerializer.SerializeToString(message));
            string metadataJson = mSerializer.SerializeToString(messageMetadata);

            // Compression runs on the whole metadata JSON, and the Base64 form keeps the result as
            // plain text for the framing step.
            string compressedMetadata =
                await CompressionServices.GZip.CompressToBase64StringAsync(metadataJson).ConfigureAwait(false);

            return compressedMetadata;
        }

        private static async Task<DeserializeInterUserMessageMetadataResult> DeserializeToMessageAsync(string text)
        {
            DeserializeInterUserMessageMetadataResult result = null;

            // Every exception from unframing, decompression or parsing is caught and returned as a
            // failed result, so DeserializeAsync sees no exception from these steps.
            try
            {
                string encodedMessage = RemoveSuffixAndPrefix(text);
                string json = await  CompressionServices.GZip.DecompressBase64StringAsync(encodedMessage).ConfigureAwait(false);
                InterUserMessageMetadata message = mSerializer.DeserializeFromString<InterUserMessageMetadata>(json);
                result = DeserializeInterUserMessageMetadataResult.Successful(message);
            }
            catch (Exception ex)
            {
                result = DeserializeInterUserMessageMetadataResult.Failed(ex);
            }

            return result;
        }

        private static string AddPrefixAndSuffix(string encodedMessage)
        {
            // For example, an encoded payload "abc" becomes "cnctr.msg:abc:endmsg".
            return string.Format("{0}{1}{2}", MessagePrefix, encodedMessage,
                MessageSuffix);
        }

        private static string RemoveSuffixAndPrefix(string text)
        {
            // Text before the prefix is discarded. For example, with "hi cnctr.msg:abc:endmsg" the
            // prefix is at 3, so the cut starts at 13 and leaves "abc:endmsg".
            int prefixStartIndex = text.IndexOf(MessagePrefix);
            string encodedMessage = text.Substring(prefixStartIndex + MessagePrefix.Length);

            int suffixStartIndex = encodedMessage.IndexOf(MessageSuffix);
            // If the suffix is missing, the rest of the text is kept. Otherwise the suffix and
            // anything after it are dropped, so in the example the suffix at 3 leaves "abc".
            if (suffixStartIndex > -1)
            {
                encodedMessage = encodedMessage.Substring(0, suffixStartIndex);
            }

            return encodedMessage;
        }
    }

    /// <summary>
    /// Final outcome of DeserializeAsync. Each factory sets exactly one of Message or Exception,
    /// and IsSuccessful and HasFailed are derived from those two fields.
    /// </summary>
    public class DeserializeInterUserMessageResult
    {
        public static DeserializeInterUserMessageResult Failed(Exception ex)
        {
            return new DeserializeInterUserMessageResult
            {
                Exception = ex
            };
        }

        public static DeserializeInterUserMessageResult Successful(IInterUserAppMessage message)
        {
            return new DeserializeInterUserMessageResult
            {
                Message = message
            };
        }

        private DeserializeInterUserMessageResult()
        {
        }

        public bool HasFailed => Exception != null;

        public bool IsSuccessful => Message != null;

        public IInterUserAppMessage Message { get; private set; }

        public Exception Exception { get; private set; }
    }

    /// <summary>
    /// Intermediate outcome of unframing and parsing the metadata. DeserializeAsync checks it
    /// before it looks up the message type.
    /// </summary>
    public class DeserializeInterUserMessageMetadataResult
    {
        public static DeserializeInterUserMessageMetadataResult Failed(Exception ex)
        {
            return new DeserializeInterUserMessageMetadataResult
            {
                Exception = ex
            };
        }

        public static DeserializeInterUserMessageMetadataResult Successful(InterUserMessageMetadata message)
        {
            return new DeserializeInterUserMessageMetadataResult
            {
                MessageMetadata = message
            };
        }

        private DeserializeInterUserMessageMetadataResult()
        {
        }

        public bool HasFailed => Exception != null;

        public bool IsSuccessful => MessageMetadata != null;

        public InterUserMessageMetadata MessageMetadata { get; private set; }

        public Exception Exception { get; private set; }
    }
}
