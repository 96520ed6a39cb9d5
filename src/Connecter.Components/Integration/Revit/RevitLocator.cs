using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.Components.Integration.Revit
{
    /// <summary>
    /// Finds the Revit installations of this machine: every "Revit &lt;year&gt;" folder under
    /// Program Files\Autodesk that holds Revit.exe. The version name is the year, the name the
    /// add-in folders (Addins\&lt;year&gt;) are paired by. Written from its callers (the dedicated
    /// instance locator and the add-in installer); where there is no Program Files folder nothing
    /// is found.
    /// </summary>
    [Export(typeof(IRevitLocator))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class RevitLocator : IRevitLocator
    {
        private const string ExeName = "Revit.exe";
        private static readonly Regex RevitFolderNameRegex = new Regex(@"^Revit (?<Version>\d+)$", RegexOptions.IgnoreCase);

        private readonly IFileSystem mFileSystem;

        [ImportingConstructor]
        public RevitLocator(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;
        }

        public Task<IEnumerable<RevitInstallationInfo>> LocateAsync()
        {
            return Task.Run(() => Locate());
        }

        private IEnumerable<RevitInstallationInfo> Locate()
        {
            var result = new List<RevitInstallationInfo>();
            var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            if (string.IsNullOrEmpty(programFiles))
                return result;

            var autodeskDirectory = Path.Combine(programFiles, "Autodesk");
            if (!mFileSystem.DirectoryExists(autodeskDirectory))
                return result;

            foreach (var directory in mFileSystem.EnumerateDirectories(autodeskDirectory, SearchOption.TopDirectoryOnly))
            {
                var match = RevitFolderNameRegex.Match(Path.GetFileName(directory));
                var exeFullPath = Path.Combine(directory, ExeName);
                if (match.Success && mFileSystem.FileExists(exeFullPath))
                {
                    var versionName = match.Groups["Version"].Value;
                    result.Add(new RevitInstallationInfo(exeFullPath.ToFilePath(), string.Format("Revit {0}", versionName), versionName));
                }
            }
            return result.OrderBy(i => i.VersionName).ToList();
        }
    }
}
