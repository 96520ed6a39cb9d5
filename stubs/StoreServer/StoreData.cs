// Part of the stand-in for the store's REST server (see StoreRestServer.cs): the records it holds.
// Field names are those of the server's JSON replies.
using System.Collections.Generic;

namespace StoreServer
{
    public class StoreUser
    {
        public long userID;
        public string name;
        public string username;
        public string password;
        public List<long> purchased = new List<long>();
        public List<StoreFile> downloaded = new List<StoreFile>();
        public List<StoreNotification> notifications = new List<StoreNotification>();
    }

    public class StoreProduct
    {
        public long productID;
        public string productGUID;
        public int timestamp;
        public string dimensions = string.Empty;
        public List<long> categoryIDs = new List<long>();
        /// <summary>locale to (name, description)</summary>
        public Dictionary<string, string[]> texts = new Dictionary<string, string[]>(System.StringComparer.OrdinalIgnoreCase);
        public List<StoreFile> files = new List<StoreFile>();
        public List<StoreImage> gallery = new List<StoreImage>();
        /// <summary>What changed at each timestamp, for the update replies.</summary>
        public SortedDictionary<int, string> changes = new SortedDictionary<int, string>();
    }

    public class StoreFile
    {
        public long productID;
        public string productGUID;
        public string fileName;
        public long fileSize;
        public long resourcePackageID;
        public List<string> fileHashes = new List<string>();
    }

    public class StoreImage
    {
        public int index;
        public string small;
        public string medium;
        public string large;
        public string zoom;
    }

    public class StoreNotification
    {
        public string message;
        public int created;
        public int expires;
    }

    public class StoreCategory
    {
        public string locale;
        public long categoryID;
        public string categoryGUID;
        public string name;
        public long parentID;
        public string parentGUID;
    }

    public class StoreResourcePackage
    {
        public string locale;
        public long packageID;
        public string name;
        public string description;
        public string extensions;
    }
}
