/*
 * Storage backends numbered from Dropbox = 1 through AmazonS3 = 7; no member has the value zero.
 */
namespace Connecter.Teamwork
{
    public enum WorkspaceDataStoreType
    {
        Dropbox = 1,
        OneDrive,
        Local,
        GoogleDrive,
        AzureBlobStore,
        GoogleObjectStore,
        AmazonS3
    }
}
