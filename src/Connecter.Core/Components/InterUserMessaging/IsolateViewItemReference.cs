/*
 * Identifies one item for an isolate-view message, either by catalogue ID or by file path, and
 * reports which of the two applies.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Newtonsoft.Json;
using System;

namespace Connecter.Components.InterUserMessaging
{
    public class IsolateViewItemReference : IEquatable<IsolateViewItemReference>
    {
        public static IsolateViewItemReference FromItem(IBaseItem item)
        {
            // ID is copied only when positive and Path only for uncatalogued items, so a
            // catalogued item with ID 0 gives an Invalid reference.
            var itemReference = new IsolateViewItemReference();
            if (item.ID > 0)
                itemReference.ID = item.ID;

            if (!item.IsCatalogued)
                itemReference.Path = item.FilePath;

            return itemReference;
        }


        public long? ID { get; set; }
        public FilePath Path { get; set; }
        [JsonIgnore]
        public IsolateViewItemReferenceType Type
        {
            get
            {
                // A positive ID wins even when a path is also set.
                if (ID.HasValue && ID > 0 && ID.HasValue)
                    return IsolateViewItemReferenceType.ByID;

                if (Path.IsNotNullOrEmpty())
                    return IsolateViewItemReferenceType.ByPath;

                return IsolateViewItemReferenceType.Invalid;
            }
        }


        public bool Equals(IsolateViewItemReference other)
        {
            return ID == other.ID && Path == other.Path;
        }
    }
}
