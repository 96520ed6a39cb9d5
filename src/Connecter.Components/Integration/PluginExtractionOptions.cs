/*
 * Extraction flags where None is implicitly 0 and OverwriteExisingFiles is implicitly 1, so they
 * combine bitwise.
 */
namespace Connecter.Components.Integration
{
  using System;

  [Flags]
  internal enum PluginExtractionOptions
  {
    None,
    OverwriteExisingFiles,
  }
}
