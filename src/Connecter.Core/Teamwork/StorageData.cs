namespace Connecter.Teamwork
{
    /// <summary>
    /// Where a hosted workspace keeps its files in a Google object storage: the bucket and the
    /// access token for it.
    /// </summary>
    public sealed class GoogleObjectStorageData
    {
        public string BucketName { get; private set; }

        public string AccessToken { get; private set; }

        public GoogleObjectStorageData(string bucketName, string accessToken)
        {
            BucketName = bucketName;
            AccessToken = accessToken;
        }
    }

    /// <summary>
    /// Where a hosted workspace keeps its files in Amazon S3: the bucket and the credentials for it.
    /// </summary>
    public sealed class AWSStorageData
    {
        public string BucketName { get; private set; }

        public AWSCredentials Credentials { get; private set; }

        public AWSStorageData(string bucketName, AWSCredentials credentials)
        {
            BucketName = bucketName;
            Credentials = credentials;
        }
    }

    /// <summary>
    /// Temporary credentials for Amazon S3.
    /// </summary>
    public sealed class AWSCredentials
    {
        public string AccessKeyId { get; private set; }

        public string SecretAccessKey { get; private set; }

        public string SessionToken { get; private set; }

        public AWSCredentials(string accessKeyId, string secretAccessKey, string sessionToken)
        {
            AccessKeyId = accessKeyId;
            SecretAccessKey = secretAccessKey;
            SessionToken = sessionToken;
        }
    }
}
