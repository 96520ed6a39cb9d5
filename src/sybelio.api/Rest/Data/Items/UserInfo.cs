namespace sybelio.api.Rest.Data.Items {
    /// <summary>
    /// Class describe the user information of the logged in user.
    /// </summary>
    public class UserInfo {
        /// <summary>
        /// Stores the users unique ID.
        /// </summary>
        public long userID { get; set; }
        /// <summary>
        /// Stores the users name.
        /// </summary>
        public string name { get; set; }
    }
}
