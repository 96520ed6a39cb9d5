/*
 * Categories for items context menu commands, each with an explicit integer value from 0 to 110.
 * The values leave gaps, so CompareImages 35 sits between TileImage 30 and LocateAsset 40, and
 * Feedback 81 and VersionControl 82 follow ExternalOperations 80.
 */
using System.Diagnostics.CodeAnalysis;
using Connecter.Model.Repositories;

namespace Connecter.Model.Items
{
    public enum ItemsContextMenuCommandType
    {
        OpenAsset = 0,
        FormatSpecific = 10,
        PreviewAsset = 20,
        TileImage = 30,
        CompareImages = 35,
        LocateAsset = 40,
        ManageExternalFiles = 50,
        Tags = 60,
        ManagePreviews = 70,
        Collections = 75,
        CustomProperties = 78,
        ExternalOperations = 80,
        Feedback = 81,
        VersionControl = 82,
        ArchiveOperations = 85,
        WindowsOperations = 90,
        Other = 100,
        ContextSpecific = 110
    }
}
