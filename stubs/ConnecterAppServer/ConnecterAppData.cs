// Part of the stand-in for the hosted workspace service (see ConnecterAppRestServer.cs): the
// records it holds. Field names are those of the service's JSON replies.
using System.Collections.Generic;

namespace ConnecterAppServer
{
    public class AppAccount
    {
        public long id;
        public string guid;
        public string name;
        public string email;
        public string password;
        /// <summary>Microsoft sign-in: the access token Microsoft issued for this account.</summary>
        public string msAccessToken;
    }

    public class AppWorkspace
    {
        public long id;
        public string guid;
        public string workspace_name;
        public string server;
        public int port;
        public string database_user;
        public string password;
        public bool use_ssl;
        public string database_name;
        public int max_accounts;
        /// <summary>Account id to (status name, permissions name, custom permission guids).</summary>
        public Dictionary<long, AppMembership> members = new Dictionary<long, AppMembership>();
        public List<AppMessage> messages = new List<AppMessage>();
        public List<AppWorkflow> workflows = new List<AppWorkflow>();
        public AppDataStore web_catalog_data_store;
        public string version_control_guid;
        public AppDataStore version_control_data_store;
        /// <summary>What the token refresh of a data store answers: the next access token, or an error code.</summary>
        public string next_access_token;
        public int refresh_error;
    }

    public class AppMembership
    {
        public string status = "Available";
        public string permissions = "ReadWrite";
        public List<string> custom_permissions = new List<string>();
    }

    public class AppMessage
    {
        public string id;
        public string type;
        public string body;
    }

    public class AppWorkflow
    {
        public string name;
        public int ordering_priority;
        public List<AppStatus> statuses = new List<AppStatus>();
    }

    public class AppStatus
    {
        public string name;
        public string color;
    }

    public class AppDataStore
    {
        /// <summary>Dropbox = 1, OneDrive, Local, GoogleDrive, AzureBlobStore, GoogleObjectStore, AmazonS3.</summary>
        public int type;
        public string access_token;
        public string folder_id;
        public string storage_account_name;
        public string container_name;
        public string bucket_name;
    }
}
