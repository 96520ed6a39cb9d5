/*
 * Builds credentials tagged by kind; each factory sets Type plus one payload, either an access
 * token or an AWSCredentials value, leaving the other null.
 */
using System;

namespace Connecter.Teamwork
{
    public class DataStorageCredentials
    {
        public static DataStorageCredentials WithAccessToken(String accessToken)
        {
            return new DataStorageCredentials(DataStorageCredentialsType.AccessToken)
            {
                AccessToken = accessToken
            };
        }

        public static DataStorageCredentials ForAWS(AWSCredentials credentials)
        {
            return new DataStorageCredentials(DataStorageCredentialsType.AWSCredentials)
            {
                AWSCredentials = credentials
            };
        }

        public DataStorageCredentialsType Type { get; private set; }
        public String AccessToken { get; private set; }
        public AWSCredentials AWSCredentials { get; private set; }

        /// <summary>
        /// Private so instances come only from the factories, keeping Type matched to the payload
        /// that was set.
        /// </summary>
        private DataStorageCredentials(DataStorageCredentialsType type)
        {
            Type = type;
        }
    }
}
