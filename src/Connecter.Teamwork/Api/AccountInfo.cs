namespace Connecter.Teamwork
{
    /// <summary>
    /// The account the hosted workspace service signed in, with the access token it issued.
    /// </summary>
    internal class AccountInfo : IAccountInfo
    {
        public long ID { get; private set; }
        public string Guid { get; private set; }
        public string Name { get; private set; }
        public string Email { get; private set; }
        public string AccessToken { get; private set; }

        public AccountInfo(long id, string guid, string name, string accessToken, string email)
        {
            ID = id;
            Guid = guid;
            Name = name;
            AccessToken = accessToken;
            Email = email;
        }
    }
}
