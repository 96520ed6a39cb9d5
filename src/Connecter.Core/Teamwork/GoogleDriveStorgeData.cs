/*
 * Pairs a folder ID with an access token; both are set once in the constructor and cannot change.
 */
namespace Connecter.Teamwork
{
    public class GoogleDriveStorgeData 
    {
        public GoogleDriveStorgeData(string folderID, string accessToken)
        {
            FolderID = folderID;
            AccessToken = accessToken;
        }

        public string FolderID { get; private set; }
        public string AccessToken { get; private set; }
    }
}
