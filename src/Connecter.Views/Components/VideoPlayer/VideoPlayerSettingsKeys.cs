/*
 * Defines a 16-bit settings key constant with value 0x0001.
 */
using System;

namespace Connecter.Components.VideoPlayer
{
  internal static class VideoPlayerSettingsKeys
  {
    public const UInt16 Settings = 0x0001;
  }
}
