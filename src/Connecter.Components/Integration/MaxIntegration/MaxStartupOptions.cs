/*
 * Combinable bit flags for Max startup; for example, NoSplash | Minimized equals 1 + 4 = 5.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
  using System;

  [Flags]
  internal enum MaxStartupOptions
  {
    None = 0,
    NoSplash = 1 << 0,
    Silent = 1 << 1,
    Minimized = 1 << 2,
    Server = 1 << 3,
  }
}
