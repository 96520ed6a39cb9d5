using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using Connecter;
using Connecter.Composition;
using Xunit;

namespace Connecter.Tests.App
{
    /// <summary>
    /// Composition the start makes (EvleVolication.InitializeComposition: a DirsComposer over the
    /// modules directories and the assemblies of the lib folder) over the exe's own build output.
    /// Only the catalog is read: no part is created, so no WPF type is touched. The lib folder's
    /// files stand for the fixed list EvleVolication.GetDllsFromLibFolder names (private there).
    /// </summary>
    public class StartCompositionTests
    {
        /// <summary>
        /// The exe's output beside this test's: bin/Connecter/&lt;pivot&gt; with --artifacts-path,
        /// build/Connecter/bin/&lt;config&gt;/net48 otherwise.
        /// </summary>
        private static string FindExeOutput()
        {
            var testDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            var pivot = Path.GetFileName(testDir);
            var candidates = new[]
            {
                Path.Combine(testDir, "..", "..", "Connecter", pivot),
                Path.Combine(testDir, "..", "..", "..", "..", "..", "build", "Connecter", "bin", Path.GetFileName(Path.GetDirectoryName(testDir)), pivot)
            };
            return Path.GetFullPath(candidates.First(d => File.Exists(Path.Combine(d, "Connecter.exe"))));
        }

        private static AggregateCatalog ComposeLikeTheStart(string exeDir)
        {
            var folders = new StartFolders(exeDir, Path.GetTempPath(), Path.GetTempPath());
            var libAssemblies = Directory.GetFiles(folders.LibDirectory, "*.dll");
            var composerType = typeof(CompositionContainerInitializer).Assembly.GetType("Connecter.DirsComposer", true);
            var composer = (IComposer)Activator.CreateInstance(composerType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new object[] { folders.ModulesDirectories, libAssemblies }, null);
            return (AggregateCatalog)composer.InitializeContainer();
        }

        /// <summary>
        /// Every Connecter and Sybelio assembly of the solution (this test references them all).
        /// </summary>
        private static string[] SolutionAssemblies()
        {
            return Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll")
                .Select(Path.GetFileNameWithoutExtension)
                .Where(n => n.StartsWith("Connecter.", StringComparison.OrdinalIgnoreCase) && n != "Connecter.Tests"
                    || n.StartsWith("sybelio", StringComparison.OrdinalIgnoreCase) || n == "FilePreviewGeneratorLibrary")
                .OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Discovering parts reflects over every member, which needs WPF for most assemblies: under
        /// Mono the check is made on the catalogs' assemblies; the store client's export is read
        /// from its lib-folder catalog, whose types need no WPF.
        /// </summary>
        [Fact]
        public void Exe_output_gives_the_composer_every_solution_assembly_once_with_the_lib_ones_from_the_lib_folder()
        {
            var exeDir = FindExeOutput();
            var lib = Path.Combine(exeDir, StartFolders.LibFolderName);

            var catalog = ComposeLikeTheStart(exeDir);

            var modules = catalog.Catalogs.OfType<DirectoryCatalog>().SelectMany(c => c.LoadedFiles).ToArray();
            var fromLib = catalog.Catalogs.OfType<AssemblyCatalog>().ToArray();
            var composed = modules.Concat(fromLib.Select(c => c.Assembly.Location))
                .Select(Path.GetFileNameWithoutExtension)
                .Where(n => SolutionAssemblies().Contains(n))
                .OrderBy(n => n, StringComparer.Ordinal).ToArray();
            Assert.Equal(SolutionAssemblies(), composed);

            foreach (var name in new[] { "sybelio.api", "sybelio.FileFormats.C4D", "Sybelio.FileFormats.Dwg", "Sybelio.FileFormats.Revit", "Sybelio.FileFormats.OpenNURBS" })
            {
                Assert.True(File.Exists(Path.Combine(lib, name + ".dll")), name + " in lib");
                Assert.DoesNotContain(name, modules.Select(Path.GetFileNameWithoutExtension));
            }
            var api = fromLib.Single(c => c.Assembly.GetName().Name == "sybelio.api");
            var contract = AttributedModelServices.GetContractName(typeof(sybelio.api.Rest.DC.IDcRestAPI));
            Assert.Single(api.Parts.SelectMany(p => p.ExportDefinitions), e => e.ContractName == contract);
        }
    }
}
