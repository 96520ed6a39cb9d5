/*
 * Holds settable settings for the sync queue, version history and version variants windows.
 */
using Connecter.IO;

namespace Connecter.Model.Items
{
  public interface IVersionControlSettingsProvider
  {
    SyncQueueWindowSettings SyncQueueWindowSettings { get; set; }
    
    VersionHistoryWindowSettings VersionHistoryWindowSettings { get; set; }
    
    VersionVariantsWindowSettings VersionVariantsWindowSettings { get; set; }
  }
}
