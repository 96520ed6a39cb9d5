/*
 * Carries the target package path and the raw package bytes into GenerateRhiAction, with both
 * values set only in the constructor.
 */
using Connecter.IO;

namespace Connecter.Model.Components.Rhino
{
    internal class GenerateRhiActionParams
    {
        public FilePath RhiFilePath { get; private set; }

        public byte[] PluginPackageBytes { get; private set; }

        public GenerateRhiActionParams(FilePath rhiFilePath,
                                       byte[]   pluginPackageBytes)
        {
            RhiFilePath             = rhiFilePath;
            PluginPackageBytes      = pluginPackageBytes;
        }
    }
}
