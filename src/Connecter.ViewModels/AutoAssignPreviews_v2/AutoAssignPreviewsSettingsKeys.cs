/*
 * Declares four distinct ushort keys, numbered 1 to 4, for the stored parts of the auto-assign
 * previews settings.
 */
using System;

namespace Connecter.ViewModels.AutoAssignPreviews_v2
{
  internal static class AutoAssignPreviewsSettingsKeys
  {
    public const ushort Version = 1;
    public const ushort Settings = 2;
    public const ushort PatternHistory = 3;
    public const ushort ShowInfoDialogWhenStartingTool = 4;
  }
}
