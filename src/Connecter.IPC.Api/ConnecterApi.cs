/*
 * Acts as a client-side proxy: it forwards item-info requests to a local named-pipe WCF service
 * and turns failures into status codes instead of exceptions. The constructor opens the first
 * channel. GetItemInfo calls through that channel, and after a communication fault it rebuilds the
 * channel and tries again.
 */
using System;
using System.ServiceModel;

namespace Connecter.IPC.Api
{
    public class ConnecterApi : IConnecterApi
    {
        #region Private members

        /// <summary>
        /// Channel to the service. ResetApi replaces it on each communication retry.
        /// </summary>
        private IConnecterApi mApi;

        #endregion

        #region IConnecterApi members

        public ConnecterApi()
        {
            ResetApi();
        }

        public ItemInfoResult GetItemInfo(String itemFullPath)
        {
            // Example: three CommunicationExceptions in a row give three retries, each on a fresh
            // channel. A fourth leaves retry false, so the loop ends and CommunicationError is
            // returned. That makes at most four calls.
            int comErrorCounter = 0;
            bool retry = false;

            do
            {
                // Cleared on each pass so that only a new communication fault starts another
                // attempt.
                retry = false;

                try
                {
                    return mApi.GetItemInfo(itemFullPath);
                }
                catch (EndpointNotFoundException)
                {
                    // EndpointNotFoundException derives from CommunicationException, so it has to
                    // be caught first. A missing endpoint is reported at once, without retrying.
                    return new ItemInfoResult(ErrorCodes.ApiUnavailable);
                }
                catch (CommunicationException)
                {
                    if (comErrorCounter < 3)
                    {
                        comErrorCounter++;
                        retry = true;
                        ResetApi();
                    }
                }
                catch (Exception)
                {
                    return new ItemInfoResult(ErrorCodes.GeneralError);
                }
            } while (retry);

            return new ItemInfoResult(ErrorCodes.CommunicationError);
        }

        #endregion

        #region Others

        private void ResetApi()
        {
            EndpointAddress address = new EndpointAddress(ApiConfiguration.EndpoinAddress);
            // No transport security is applied on the pipe.
            NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);

            mApi = ChannelFactory<IConnecterApi>.CreateChannel(binding, address);
        } 

        #endregion
    }
}
