/*
 * Carries three plugin paths as settable properties. The parameterless constructor leaves all
 * three null, so a serializer can fill them in through the setters.
 */
using System.Collections.Immutable;
using Newtonsoft.Json;

namespace Connecter.Model.Components.Rhino
{
    internal class RhinoPluginConfig
    {
        public string TagsFilePath { get; set; }

        public string RootFoldersFilePath { get; set; }

        public string MessagesDirectoryPath { get; set; }

        public RhinoPluginConfig()
        {
        }

        /// <summary>
        /// The arguments come in the order messages directory, tags file, root folders file, which
        /// differs from the order the properties are declared in.
        /// </summary>
        public RhinoPluginConfig(string messagesDirectoryPath, string tagsFilePath, string rootFoldersFilePath)
        {
            MessagesDirectoryPath = messagesDirectoryPath;
            RootFoldersFilePath = rootFoldersFilePath;
            TagsFilePath = tagsFilePath;
        }
    }
}
