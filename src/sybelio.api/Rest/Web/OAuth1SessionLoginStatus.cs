namespace sybelio.api.Rest.Web
{
    /// <summary>
    /// Status of login process:<br/>
    /// 1- Successful
    /// 2- Failed
    /// 3- Unauthorized
    /// 4- Cancelled
    /// </summary>
    public enum OAuth1SessionLoginStatus : int
    {
        /// <summary>
        /// Well done.
        /// </summary>
        Successful = 0,

        /// <summary>
        /// A failure has occured.
        /// </summary>
        Failed = 1,

        /// <summary>
        /// The access is denied.
        /// </summary>
        Unauthorized = 2,

        /// <summary>
        /// The login prosess has been cancelled.
        /// </summary>
        Cancelled = 3
    }
}
