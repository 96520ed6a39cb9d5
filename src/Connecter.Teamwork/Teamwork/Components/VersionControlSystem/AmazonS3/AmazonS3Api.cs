using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Connecter.Compression;

namespace Connecter.Teamwork.Components.VersionControlSystem.AmazonS3
{
    /// <summary>
    /// Client for one S3 bucket of a hosted workspace, over the AWS SDK. Object keys are the web
    /// paths without a leading slash. When S3 refuses the (temporary) credentials, fresh ones are
    /// asked for once through the refresh delegate and the call is made again.
    /// </summary>
    internal class AmazonS3Api
    {
        /// <summary>
        /// How long a shared link stays valid.
        /// </summary>
        private static readonly TimeSpan SharedLinkLifetime = TimeSpan.FromDays(7);

        private readonly IHostedTeamworkWorkspace mHostedTeamworkWorkspace;
        private readonly string mBucketName;
        private readonly Func<IHostedTeamworkWorkspace, Task<RefreshDataStorageTokenResult>> mRefreshCredentialsAction;
        private readonly object mClientLock = new object();
        private AmazonS3Client mClient;

        public AmazonS3Api(IHostedTeamworkWorkspace hostedTeamworkWorkspace, AWSStorageData storageData,
            Func<IHostedTeamworkWorkspace, Task<RefreshDataStorageTokenResult>> refreshCredentialsAction)
        {
            mHostedTeamworkWorkspace = hostedTeamworkWorkspace;
            mBucketName = storageData.BucketName;
            mRefreshCredentialsAction = refreshCredentialsAction;
            mClient = CreateClient(storageData.Credentials);
        }

        public Task<bool> FileExistsAsync(WebFilePath filePath)
        {
            return MakeRequestAsync(async client =>
            {
                try
                {
                    await client.GetObjectMetadataAsync(mBucketName, GetKey(filePath)).ConfigureAwait(false);
                    return true;
                }
                catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// The object's size in bytes, or -1 when there is no such object.
        /// </summary>
        public Task<long> GetFileSizeAsync(WebFilePath filePath)
        {
            return MakeRequestAsync(async client =>
            {
                try
                {
                    var metadata = await client.GetObjectMetadataAsync(mBucketName, GetKey(filePath)).ConfigureAwait(false);
                    return metadata.ContentLength;
                }
                catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
                {
                    return -1L;
                }
            });
        }

        public Task<global::Connecter.DownloadFileContentResult> DownloadFileAsync(WebFilePath filePath)
        {
            return DownloadFileCoreAsync(filePath, async stream =>
            {
                using (var memory = new MemoryStream())
                {
                    await stream.CopyToAsync(memory).ConfigureAwait(false);
                    return memory.ToArray();
                }
            });
        }

        /// <summary>
        /// Downloads an object that was stored compressed with the given service and hands back
        /// its decompressed content.
        /// </summary>
        public Task<global::Connecter.DownloadFileContentResult> DownloadFileAsync(WebFilePath filePath, ICompressionService compressionService)
        {
            return DownloadFileCoreAsync(filePath, stream => compressionService.DecompressAsync(stream));
        }

        public Task UploadFileAsync(WebFilePath filePath, Stream contentStream)
        {
            return MakeRequestAsync(async client =>
            {
                contentStream.Position = 0;
                await client.PutObjectAsync(new PutObjectRequest
                {
                    BucketName = mBucketName,
                    Key = GetKey(filePath),
                    InputStream = contentStream,
                    AutoCloseStream = false
                }).ConfigureAwait(false);
                return true;
            });
        }

        /// <summary>
        /// Compresses the content with the given service and stores the compressed bytes.
        /// </summary>
        public async Task UploadFileAsync(WebFilePath filePath, Stream contentStream, ICompressionService compressionService)
        {
            using (var compressed = new MemoryStream())
            {
                await compressionService.CompressAsync(contentStream, compressed).ConfigureAwait(false);
                await UploadFileAsync(filePath, compressed).ConfigureAwait(false);
            }
        }

        public Task CopyFileAsync(WebFilePath sourceFilePath, WebFilePath destinationFilePath)
        {
            return MakeRequestAsync(async client =>
            {
                await client.CopyObjectAsync(mBucketName, GetKey(sourceFilePath), mBucketName, GetKey(destinationFilePath)).ConfigureAwait(false);
                return true;
            });
        }

        /// <summary>
        /// Deleting a missing object is not an error in S3, so neither is it here.
        /// </summary>
        public Task DeleteFileAsync(WebFilePath filePath)
        {
            return MakeRequestAsync(async client =>
            {
                await client.DeleteObjectAsync(mBucketName, GetKey(filePath)).ConfigureAwait(false);
                return true;
            });
        }

        /// <summary>
        /// Deletes every object whose key lies under the folder.
        /// </summary>
        public async Task DeleteFolderAsync(WebDirectoryPath folderPath)
        {
            var objects = await ListObjectsAsync(folderPath).ConfigureAwait(false);
            // DeleteObjects takes at most 1000 keys per request.
            foreach (var batch in objects.Select((o, i) => new { o, i }).GroupBy(x => x.i / 1000, x => x.o))
            {
                await MakeRequestAsync(async client =>
                {
                    var request = new DeleteObjectsRequest { BucketName = mBucketName };
                    foreach (var o in batch)
                    {
                        request.AddKey(o.Key);
                    }
                    await client.DeleteObjectsAsync(request).ConfigureAwait(false);
                    return true;
                }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Every object under the folder, in all its subfolders; the bucket root lists them all.
        /// </summary>
        public Task<IEnumerable<AmazonS3Object>> ListObjectsAsync(WebDirectoryPath directoryPath)
        {
            return MakeRequestAsync<IEnumerable<AmazonS3Object>>(async client =>
            {
                string prefix = directoryPath == null || string.IsNullOrEmpty(directoryPath.FullPath) ? null : GetKey(directoryPath.FullPath).TrimEnd('/') + "/";
                var result = new List<AmazonS3Object>();
                var request = new ListObjectsV2Request { BucketName = mBucketName, Prefix = prefix };
                ListObjectsV2Response response;
                do
                {
                    response = await client.ListObjectsV2Async(request).ConfigureAwait(false);
                    result.AddRange(response.S3Objects.Select(AmazonS3Object.Create));
                    request.ContinuationToken = response.NextContinuationToken;
                }
                while (response.IsTruncated);
                return result;
            });
        }

        /// <summary>
        /// A link anyone can download the object through, for a limited time (a pre-signed URL).
        /// </summary>
        public Task<string> ShareFileAsync(WebFilePath filePath)
        {
            return MakeRequestAsync(client => Task.FromResult(client.GetPreSignedURL(new GetPreSignedUrlRequest
            {
                BucketName = mBucketName,
                Key = GetKey(filePath),
                Verb = HttpVerb.GET,
                Expires = DateTime.UtcNow.Add(SharedLinkLifetime)
            })));
        }

        private Task<global::Connecter.DownloadFileContentResult> DownloadFileCoreAsync(WebFilePath filePath, Func<Stream, Task<byte[]>> readContentAsync)
        {
            return MakeRequestAsync(async client =>
            {
                try
                {
                    using (var response = await client.GetObjectAsync(mBucketName, GetKey(filePath)).ConfigureAwait(false))
                    {
                        byte[] content = await readContentAsync(response.ResponseStream).ConfigureAwait(false);
                        return global::Connecter.DownloadFileContentResult.Successful(content);
                    }
                }
                catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
                {
                    return global::Connecter.DownloadFileContentResult.ContentNotFound;
                }
            });
        }

        private async Task<T> MakeRequestAsync<T>(Func<AmazonS3Client, Task<T>> request)
        {
            AmazonS3Client client;
            lock (mClientLock)
            {
                client = mClient;
            }

            try
            {
                return await request(client).ConfigureAwait(false);
            }
            catch (AmazonS3Exception ex) when (IsCredentialsError(ex))
            {
                var refreshResult = await mRefreshCredentialsAction(mHostedTeamworkWorkspace).ConfigureAwait(false);
                if (refreshResult.HasFailed || refreshResult.Credentials.AWSCredentials == null)
                {
                    throw;
                }

                client = CreateClient(refreshResult.Credentials.AWSCredentials);
                lock (mClientLock)
                {
                    mClient = client;
                }
                return await request(client).ConfigureAwait(false);
            }
        }

        private static bool IsCredentialsError(AmazonS3Exception ex)
        {
            return ex.StatusCode == HttpStatusCode.Forbidden
                || ex.ErrorCode == "ExpiredToken"
                || ex.ErrorCode == "InvalidAccessKeyId"
                || ex.ErrorCode == "InvalidToken";
        }

        private static AmazonS3Client CreateClient(AWSCredentials credentials)
        {
            var awsCredentials = string.IsNullOrEmpty(credentials.SessionToken)
                ? (Amazon.Runtime.AWSCredentials)new BasicAWSCredentials(credentials.AccessKeyId, credentials.SecretAccessKey)
                : new SessionAWSCredentials(credentials.AccessKeyId, credentials.SecretAccessKey, credentials.SessionToken);
            return new AmazonS3Client(awsCredentials, RegionEndpoint.USEast1);
        }

        private static string GetKey(WebFilePath filePath)
        {
            return GetKey(filePath.FullPath);
        }

        private static string GetKey(string fullPath)
        {
            return fullPath.Replace('\\', '/').TrimStart('/');
        }
    }
}
