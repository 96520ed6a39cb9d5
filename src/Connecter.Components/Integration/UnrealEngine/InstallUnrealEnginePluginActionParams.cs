/*
 * Input for plugin installation holding the raw package bytes; the array reference is stored as
 * given, not copied.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.Integration.UnrealEngine
{
    internal class InstallUnrealEnginePluginActionParams
    {
        public byte[] PackageBytes
        {
            get;
            private set;
        }

        public InstallUnrealEnginePluginActionParams(byte[] packageBytes)
            : base ()
        {
            this.PackageBytes = packageBytes;
        }
    }
}
