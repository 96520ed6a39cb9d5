/*
 * Groups the values needed to launch a process: the executable path, the startup option flags,
 * optional extra arguments and a script file path. All properties are set only in the
 * constructors.
 */
using Connecter.IO;

namespace Connecter.Components.Integration.MaxIntegration
{
    internal class MaxProcessStartInfo
    {
        public FilePath ProcessPath { get; private set; }
        public string AdditonalArgs { get; private set; }
        public MaxStartupOptions StartupOptions { get; private set; }
        public FilePath ScriptFilePath { get; private set; }

        public MaxProcessStartInfo(FilePath processPath, MaxStartupOptions startupOptions, string additionalArgs, FilePath scriptFilePath)
        {
            ProcessPath = processPath;
            AdditonalArgs = additionalArgs;
            StartupOptions = startupOptions;
            ScriptFilePath = scriptFilePath;
        }

        /// <summary>
        /// This overload leaves AdditonalArgs null, so code that reads it must allow for that.
        /// </summary>
        public MaxProcessStartInfo(FilePath processPath, MaxStartupOptions startupOptions, FilePath scriptFilePath)
        {
            ProcessPath = processPath;
            StartupOptions = startupOptions;
            ScriptFilePath = scriptFilePath;
        }
    }
}
