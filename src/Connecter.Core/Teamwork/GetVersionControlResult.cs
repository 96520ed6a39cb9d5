/*
 * Result and data types for teamwork services. GetVersionControlResult has three outcomes; each
 * factory calls the private constructor and then sets Status in an object initializer.
 * WebCatalogDetails is a settable record of a catalogue's guid, name and creation time.
 * RefreshDataStorageTokenResult carries credentials on success, or a status and error message on
 * failure.
 */
using Connecter.IO;
using System;

namespace Connecter.Teamwork
{
    public class GetVersionControlResult
    {
        public static GetVersionControlResult NotAvailable()
        {
            // With nothing available, the result carries Guid.Empty and a null DataStoreInfo.
            return new GetVersionControlResult(Guid.Empty, null)
            {
                Status = GetVersionControlStatus.NotAvailable
            };
        }

        public static GetVersionControlResult NoPermissions(Guid versionControlGuid)
        {
            // The version-control Guid is kept, but no data-store info is attached.
            return new GetVersionControlResult(versionControlGuid, null)
            {
                Status = GetVersionControlStatus.NoPermissions
            };
        }

        public static GetVersionControlResult Available(Guid versionControlGuid, WorkspaceDataStoreInfo dataStoreInfo)
        {
            // Available is the only outcome that carries DataStoreInfo.
            return new GetVersionControlResult(versionControlGuid, dataStoreInfo)
            {
                Status = GetVersionControlStatus.Available
            };
        }

        public GetVersionControlStatus Status { get; private set; }

        public Guid VersionControlGuid { get; private set; }
        public WorkspaceDataStoreInfo DataStoreInfo { get; private set; }

        private GetVersionControlResult(Guid versionControlGuid, WorkspaceDataStoreInfo dataStoreInfo)
        {
            VersionControlGuid = versionControlGuid;
            DataStoreInfo = dataStoreInfo;
        }
    }

    public class WebCatalogDetails
    {
        public string Guid { get; set; }

        public string Name { get; set; }

        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// The parameterless constructor plus public setters let the object be filled in property
        /// by property.
        /// </summary>
        public WebCatalogDetails()
        {
        }

        public WebCatalogDetails(string guid, string name, DateTime createdAt)
        {
            this.Guid = guid;
            this.Name = name;
            this.CreatedAt = createdAt;
        }
    }    

    public class RefreshDataStorageTokenResult
    {
        public static RefreshDataStorageTokenResult Successful(DataStorageCredentials credentials)
        {
            // On success ErrorMessage is null.
            return new RefreshDataStorageTokenResult(RefreshDataStorageTokenStatus.Successful, credentials, null);
        }

        public static RefreshDataStorageTokenResult Failed(RefreshDataStorageTokenStatus status, string errorMessage)
        {
            // On failure Credentials is null, and the status is stored exactly as the caller
            // passes it.
            return new RefreshDataStorageTokenResult(status, null, errorMessage);
        }
        
        public RefreshDataStorageTokenStatus Status { get; private set; }
        public DataStorageCredentials Credentials { get; private set; }
        public string ErrorMessage { get; private set; }
        
        /// <summary>
        /// Only the Successful status counts as success; every other status makes HasFailed true.
        /// </summary>
        public bool IsSuccessful => Status == RefreshDataStorageTokenStatus.Successful;

        public bool HasFailed => !IsSuccessful;

        private RefreshDataStorageTokenResult(RefreshDataStorageTokenStatus status, DataStorageCredentials credentials, string errorMessage)
        {
            Status = status;
            Credentials = credentials;
            ErrorMessage = errorMessage;
        }
    }    
}
