/*
 * Finds, extracts and dispatches inter-user messages, which are text snippets wrapped between the
 * prefix and suffix in InterUserMessagePrefixes. Text helpers locate these snippets, and the
 * clipboard reader turns clipboard text into a result object. ProcessMessage posts text or a
 * parsed message onto MessageBus. When the bus reports an InterUserMessageProcessed that carries a
 * path message, the static handler re-raises it as ConnecterPathProcessed.
 */
using Connecter.Composition;
using sybelio;
using System;
using System.Threading.Tasks;


namespace Connecter.Components.InterUserMessaging
{
    public static class InterUserMessageService
    {
        /// <summary>
        /// Resolved once from CompositionCore in the static constructor, when the class is first
        /// used.
        /// </summary>
        private static readonly IClipboardService mClipboardService;
        /// <summary>
        /// Raised with a null sender, since the class is static, and only for processed messages
        /// that implement IConnecterPathMessage.
        /// </summary>
        public static event SingleValueArgsEventHandler<IConnecterPathMessage> ConnecterPathProcessed;

        static InterUserMessageService()
        {
            mClipboardService = CompositionCore.Get<IClipboardService>();
            // Without this subscription ConnecterPathProcessed would never fire.
            MessageBus.RegisterEventHandler<InterUserMessageProcessed>(OnInterUserMessageProcessedEventHandler);
        }


        public static bool IsMessage(string text)
        {
            return IsMessage(ref text);
        }

        public static bool IsMessage(ref string text)
        {
            // Looks for the prefix anywhere in the text; the suffix is not checked.
            return StringUtil.IsNotNullOrEmpty(text) && text.IndexOf(InterUserMessagePrefixes.MessagePrefix) > -1;
        }

        public static bool StartsWithMessagePrefix(ref string text, int startIndex)
        {
            // Despite the name, this is true whenever the prefix occurs at or after startIndex,
            // not just at it.
            return StringUtil.IsNotNullOrEmpty(text) && text.IndexOf(InterUserMessagePrefixes.MessagePrefix, startIndex) > -1;
        }

        /// <summary>
        /// Extracts the first complete prefix-to-suffix span found at or after charIndex, including
        /// both markers; text must not be null.
        /// </summary>
        public static bool TryGetFirstMessage(ref string text, int charIndex, out string messageText)
        {
            var messageStartIndex = text.IndexOf(InterUserMessagePrefixes.MessagePrefix, charIndex);
            if(messageStartIndex > -1)
            {
                // The suffix search starts just after the found prefix, so only a suffix
                // following the prefix can be matched.
                var messageEndIndex = text.IndexOf(InterUserMessagePrefixes.MessageSuffix, messageStartIndex + InterUserMessagePrefixes.MessagePrefix.Length);
                if (messageEndIndex > -1)
                {
                    // For "ab cnctr.msg:X:endmsg" with charIndex 0, the prefix is at 3, the suffix
                    // search starts at 13 and finds it at 14, so the length is 14 + 7 - 3 = 18,
                    // giving "cnctr.msg:X:endmsg".
                    messageText = text.Substring(messageStartIndex, messageEndIndex + InterUserMessagePrefixes.MessageSuffix.Length - messageStartIndex);
                    return true;
                }
            }

            messageText = null;
            return false;
        }

        public static async Task<GetInterUserMessageFromClipboardResult> GetMessageFromClipboardAsync()
        {
            // Clipboard content holding a file drop list counts as carrying no message, and its
            // text is never read.
            var containsFilesDropList = await mClipboardService.ContainsFilesDropListAsync().ConfigureAwait(false);
            if (!containsFilesDropList)
            {
                var text = await mClipboardService.GetTextAsync().ConfigureAwait(false);
                if (InterUserMessageSerializer.CanDeserialize(text))
                {
                    // Text that passes CanDeserialize but fails to parse is reported as
                    // InvalidMessage rather than as absent.
                    var deserializeResult = await InterUserMessageSerializer.DeserializeAsync(text).ConfigureAwait(false);
                    if (deserializeResult.IsSuccessful)
                        return GetInterUserMessageFromClipboardResult.Successful(deserializeResult.Message);
                    else
                        return GetInterUserMessageFromClipboardResult.InvalidMessage();
                }
                else
                {
                    return GetInterUserMessageFromClipboardResult.MessageNotContainedInClipboard();
                }
            }
            else
            {
                return GetInterUserMessageFromClipboardResult.MessageNotContainedInClipboard();
            }
        }

        public static Task<DeserializeInterUserMessageResult> DeserializeAsync(string messageText)
        {
            return InterUserMessageSerializer.DeserializeAsync(messageText);
        }

        public static void ProcessMessage(string message)
        {
            // Posts a request onto MessageBus and returns without a result; the raw text is left
            // for bus subscribers to parse.
            MessageBus.SendMessage(new ProcessInterUserMessage(message));
        }

        public static void ProcessMessage(IInterUserAppMessage message)
        {
            MessageBus.SendMessage(new ProcessInterUserMessage(message));
        }

        private static void RaiseConnecterPathMessageProcessed(IConnecterPathMessage message)
        {
            ConnecterPathProcessed?.Invoke(null, new SingleValueEventArgs<IConnecterPathMessage>(message));
        }

        private static void OnInterUserMessageProcessedEventHandler(InterUserMessageProcessed message)
        {
            if(message.Message is IConnecterPathMessage connecterPathMessage)
            {
                RaiseConnecterPathMessageProcessed(connecterPathMessage);
            }
        }
    }

    /// <summary>
    /// Outcome of a clipboard read. Message is set only by Successful and stays null for the other
    /// two statuses.
    /// </summary>
    public class GetInterUserMessageFromClipboardResult
    {
        public static GetInterUserMessageFromClipboardResult InvalidMessage()
        {
            return new GetInterUserMessageFromClipboardResult(GetInterUserMessageFromClipboardStatus.InvalidMessage);
        }

        public static GetInterUserMessageFromClipboardResult MessageNotContainedInClipboard()
        {
            return new GetInterUserMessageFromClipboardResult(GetInterUserMessageFromClipboardStatus.MessageNotContainedInClipboard);
        }

        public static GetInterUserMessageFromClipboardResult Successful(IInterUserAppMessage message)
        {
            return new GetInterUserMessageFromClipboardResult(GetInterUserMessageFromClipboardStatus.Successful)
            {
                Message = message
            };
        }


        public bool IsSuccessful => Status == GetInterUserMessageFromClipboardStatus.Successful;
        public IInterUserAppMessage Message { get; private set; }
        public GetInterUserMessageFromClipboardStatus Status { get; private set; }


        public GetInterUserMessageFromClipboardResult(GetInterUserMessageFromClipboardStatus status)
        {
            Status = status;
        }
    }

    public class InterUserMessagePrefixes
    {
        /// <summary>
        /// A message in text runs from this prefix to the first following suffix, with both markers
        /// included.
        /// </summary>
        public const string MessagePrefix = "cnctr.msg:";
        public const string MessageSuffix = ":endmsg";
    }
}
