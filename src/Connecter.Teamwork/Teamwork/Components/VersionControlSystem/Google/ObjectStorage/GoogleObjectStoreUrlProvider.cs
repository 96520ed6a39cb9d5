/*
 * Builds the REST URLs for one Google Cloud Storage bucket, either on the public API host or on a
 * local test endpoint. The constructor fixes the host and bucket. Each getter then composes a URL
 * for bucket lookup, bucket creation, upload, listing, single-object access, object ACL or object
 * copy. The object URLs build on one another, each adding a suffix to the previous one.
 */
using Connecter;
using sybelio.api.Rest.Utility;

namespace Connecter.Teamwork.Components.VersionControlSystem.Google.ObjectStorage
{
    internal class GoogleObjectStoreUrlProvider
    {
        private const string TestContainerBaseUrl = "http://localhost:8086";
        private const string PublicApiBaseUrl = "https://storage.googleapis.com";    

        private readonly string mBucketsBaseUrl;
        private readonly string mUploadObjectBaseUrl;

        public static GoogleObjectStoreUrlProvider FakeGcpTestContainer()
        {
            // Points at the fixed local endpoint with a fixed bucket name.
            return new GoogleObjectStoreUrlProvider(TestContainerBaseUrl, "connecter.versioncontrolrepository");
        }

        public static GoogleObjectStoreUrlProvider FoBucket(string bucketName)
        {
            return new GoogleObjectStoreUrlProvider(PublicApiBaseUrl, bucketName);
        }

        public string BucketName { get; private set; }

        /// <summary>
        /// Both prefixes are computed here, so later URLs always use this host and bucket.
        /// </summary>
        public GoogleObjectStoreUrlProvider(string baseUrl, string bucketName)
        {
            mBucketsBaseUrl = $"{baseUrl}/storage/v1/b";
            mUploadObjectBaseUrl = $"{baseUrl}/upload/storage/v1/b/{bucketName}/o";

            BucketName = bucketName;
        }

        public string GetCurrentBucketUrl()
        {
            return $"{mBucketsBaseUrl}/{BucketName}";
        }

        public string GetCreateBucketUrl()
        {
            // Bucket creation posts to the bucket collection itself, so no bucket name is
            // appended.
            return $"{mBucketsBaseUrl}";
        }

        public string GetUploadObjectUrl()
        {
            return $"{mUploadObjectBaseUrl}";
        }

        public string GetListObjectsUrl()
        {
            return $"{GetCurrentBucketUrl()}/o";
        }

        public string GetObjectUrl(WebFilePath objectName)
        {
            // The object name is URL-encoded before it is appended after /o/.
            return $"{GetCurrentBucketUrl()}/o/{WebRequestParameterEncoder.UrlEncode(objectName.ToString())}";
        }

        public string GetObjectAclUrl(WebFilePath objectName)
        {
            return $"{GetObjectUrl(objectName)}/acl";
        }

        public string GetCopyObjectUrl(WebFilePath srcObjectName, WebFilePath destObjectName)
        {
            // The destination is always the same bucket, and its name is encoded like the
            // source's.
            return $"{GetObjectUrl(srcObjectName)}/copyTo/b/{BucketName}/o/{WebRequestParameterEncoder.UrlEncode(destObjectName.ToString())}";
        }
    }
}
