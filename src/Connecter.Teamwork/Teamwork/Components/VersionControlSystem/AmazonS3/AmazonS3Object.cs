/*
 * Adapts an AWS SDK S3Object listing entry into a record whose properties are set only by its
 * constructor, copying bucket, key, timestamp and size and deriving a WebFilePath from the key.
 */
using System;
using Amazon.S3.Model;

namespace Connecter.Teamwork.Components.VersionControlSystem.AmazonS3
{
    internal class AmazonS3Object
    {
        internal static AmazonS3Object Create(S3Object s)
        {
            return new AmazonS3Object(s.BucketName, s.Key, s.LastModified, s.Size);
        }

        public string BucketName { get; private set; }
        public string Key { get; private set; }
        public WebFilePath FilePath { get; private set; }
        public long Size { get; private set; }
        public DateTime LastModified { get; private set; }

        public AmazonS3Object(string bucketName, string key, DateTime lastModified, long size) 
        {
            BucketName = bucketName;
            Key = key;
            LastModified = lastModified;
            Size = size;

            // Built from Key after Key is assigned, so FilePath always matches the stored key.
            FilePath = new WebFilePath(Key);
        }
    }
}
