/*
 * Holds one named action with a string payload; the two-argument constructor stamps a fresh GUID
 * string, while the empty constructor leaves all three properties null.
 */
using System;

namespace Connecter.Extensibility.PluginManagement
{
    internal class ActionInfo
    {
        public ActionInfo()
        {
            
        }

        public ActionInfo(string name, string data)
        {
            Guid = GuidGenerator.NewStringGuid(false);
            Name = name;
            Data = data;
        }

        public string Guid { get; set; }

        public string Name { get; set; }

        public string Data { get; set; }
    }
}
