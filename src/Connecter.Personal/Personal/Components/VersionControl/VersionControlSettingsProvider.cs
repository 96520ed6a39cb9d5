/*
 * A single shared MEF export that holds three window-settings objects; each is a plain
 * auto-property with no default, so it stays null until something assigns it.
 */
using Connecter.Model.Items;
using System.ComponentModel.Composition;

namespace Connecter.Personal.Components.VersionControl
{
  [Export(typeof(IVersionControlSettingsProvider))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  class VersionControlSettingsProvider : IVersionControlSettingsProvider
  {
    public SyncQueueWindowSettings SyncQueueWindowSettings  { get; set; }

    public VersionHistoryWindowSettings VersionHistoryWindowSettings  { get; set; }

    public VersionVariantsWindowSettings VersionVariantsWindowSettings  { get; set; }
  }
}
