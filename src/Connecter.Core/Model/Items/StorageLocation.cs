/*
 * Identifies where item content is stored: the root folder or a subfolder named by a Guid.
 * RootFolder is a shared instance whose subfolder value is Guid.Empty. ToString joins the type and
 * the Guid with a space.
 */
using System;

using Newtonsoft.Json;

namespace Connecter.Model.Items
{
    public class StorageLocation
    {
        public static readonly StorageLocation RootFolder = new StorageLocation(StorageLocationType.RootFolder, Guid.Empty);

        public static StorageLocation Subfolder(Guid subfolderName) => new StorageLocation(StorageLocationType.Subfolder, subfolderName);

        public StorageLocationType Type { get; private set; }
        public Guid SubfolderName { get; private set; }

        public StorageLocation(StorageLocationType type, Guid subfolderName)
        {
            Type = type;
            SubfolderName = subfolderName;
        }

        public override string ToString()
        {
            return $"{Type} {SubfolderName}";
        }
    }
}
