/*
 * Sends a single-byte message on the Connecter IPC channel and returns its response, retrying
 * failed sends up to a given count.
 */
using Connecter.IPC;
using System;

namespace Connecter.Workspace.Core
{
    static class ActionsHelper
    {
        #region Public Methods

        public static IPC.Contracts.IIPCMessageResponse SendMessageToConnecter(byte message, bool throwOnError = true, int retriesCount = 3)
        {
            var ipcMessage = new IPCMessage() { ChannelID = IPCMessageChannels.Connecter, Message = message };
            IPC.Contracts.IIPCMessageResponse result = null;
            // With the default of 3, attempts run at i = 0, 1 and 2; a count of zero or less sends
            // nothing and returns null.
            for (var i = 0; i < retriesCount; i++)
            {
                try
                {
                    result = ipcMessage.SendMessage();
                }
                catch (Exception)
                {
                    // Only the last failure can propagate; earlier failures, and every failure
                    // when throwOnError is false, fall through, so the result may be null.
                    if (i == (retriesCount - 1) && throwOnError)
                    {
                        // Try to send the message multiple time, need to be 
                        // sure Connecter is down
                        throw;
                    }
                    else
                    {
                        continue;
                    }
                }
                // Reached only after a send succeeds, ending the retries.
                break;
            }

            return result;
        }


        #endregion
    }
}
