/*
 * File and directory names for the Revit add-in: the DLL directory, the .addin manifest, and the
 * main DLL.
 */
namespace Connecter.Components.Integration.Revit
{
  internal static class RevitAddInNames
  {
    public const string DllsDirectoryName = "Connecter";
    public const string AddInFileName = "Connecter.Integrations.RevitPlugin.addin";
    public const string AddInMailDllFileName = "Connecter.Integrations.RevitPlugin.dll";
  }
}
