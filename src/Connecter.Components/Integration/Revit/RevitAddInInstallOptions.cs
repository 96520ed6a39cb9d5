/*
 * Flags for Revit add-in installs; ReplaceExistingInstallation is the value 1.
 */
namespace Connecter.Components.Integration.Revit
{
  using System;

  [Flags]
  internal enum RevitAddInInstallOptions
  {
    None = 0,
    ReplaceExistingInstallation = 1
  }
}
