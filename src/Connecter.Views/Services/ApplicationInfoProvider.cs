using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Reflection;

namespace Connecter.Services
{
    /// <summary>
    /// The running application's version and build date, read from the program's own assembly
    /// (the exe that started the process): its assembly version, and the time its file was
    /// written by the build.
    /// </summary>
    [Export(typeof(IApplicationInfoProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ApplicationInfoProvider : IApplicationInfoProvider
    {
        public ApplicationInfoProvider()
        {
            var application = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            Version = application.GetName().Version;
            BuildDate = File.GetLastWriteTime(application.Location);
        }

        public Version Version { get; private set; }

        public DateTime BuildDate { get; private set; }
    }
}
