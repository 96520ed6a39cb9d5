using System.ServiceModel;

namespace Connecter.IPC.Api
{
    /// <summary>
    /// Connecter API.
    /// </summary>
    [ServiceContract(Namespace = "https://sybelio.com")]
    public interface IConnecterApi
    {
        /// <summary>
        /// Returns information about an item.
        /// </summary>
        [OperationContract]
        ItemInfoResult GetItemInfo(string itemFullPath);
    }

    /// <summary>
    /// API configuration.
    /// </summary>
    public static class ApiConfiguration
    {
        /// <summary>
        /// Both client and service must use this same local named-pipe address.
        /// </summary>
        public const string EndpoinAddress = "net.pipe://localhost/sybelio/connecteripcapi";
    }

    /// <summary>
    /// Error codes.
    /// </summary>
    public static class ErrorCodes
    {
        /// <summary>
        /// These values are carried in ItemInfoResult.StatusCode, so changing them breaks agreement
        /// with existing callers.
        /// </summary>
        public const int ApiUnavailable = 100;
        public const int CommunicationError = 120;
        public const int GeneralError = 130;
    }
}
