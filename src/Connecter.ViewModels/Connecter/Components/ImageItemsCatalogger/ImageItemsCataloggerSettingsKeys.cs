/*
 * Three public ushort keys, 1 to 3, for version, settings and the info-dialog flag.
 */
using System;

namespace Connecter.Components.ImageItemsCatalogger
{
  public static class ImageItemsCataloggerSettingsKeys
  {
    public const ushort Version = 1;
    public const ushort Settings = 2;
    public const ushort ShowInfoDialogWhenStartingTool = 3;
  }

}
