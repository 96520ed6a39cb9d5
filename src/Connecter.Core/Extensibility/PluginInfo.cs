/*
 * Two small records whose properties are read-only from outside: one holds a plugin name alone,
 * and the other pairs a name with a status text, which PluginManager sets to "Active" or
 * "Inactive".
 */
namespace Connecter.Extensibility
{
    public class PluginInfo
    {
        public string Name { get; private set; }

        public PluginInfo(string name)
        {
            Name = name;
        }
    }

    public class PluginStatus
    {
        public string Name { get; private set; }
        public string Status { get; private set; }

        public PluginStatus(string name, string status)
        {
            Name = name;
            Status = status;
        }
    }
}
