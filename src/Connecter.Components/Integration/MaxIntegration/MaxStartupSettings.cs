/*
 * Holds editable startup switches plus an argument string, and converts the switches into
 * MaxStartupOptions flags.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
    internal class MaxStartupSettings
    {
        public bool NoSplash { get; set; }
        public bool Silent { get; set; }
        public bool Minimized { get; set; }
        public bool Server { get; set; }
        public string AdditionalArgs { get; set; }
    
        /// <summary>
        /// Each true switch ORs in its flag, so NoSplash and Silent together give NoSplash |
        /// Silent, and all false gives None. AdditionalArgs is not part of the result.
        /// </summary>
        public MaxStartupOptions ToMaxStartupOptions()
        {
            var result = MaxStartupOptions.None;
            
            if (NoSplash)
                result |= MaxStartupOptions.NoSplash;

            if (Silent)
                result |= MaxStartupOptions.Silent;

            if (Minimized)
                result |= MaxStartupOptions.Minimized;

            if (Server)
                result |= MaxStartupOptions.Server;

            return result;
        }
    }
}
