using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Connecter.IPC;
using Connecter.IPC.Contracts;
using Connecter.Model.Workspace.Actions;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.WorkspaceCore
{
    /// <summary>
    /// The workspace manager program (ConnecterWorkspace.exe) creating a personal workspace, with
    /// Connecter's side (013 CreateNewWorkspaceAction) answering on its IPC channel.
    /// </summary>
    public class WorkspaceHostTests : IDisposable
    {
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "wshost-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(mRoot, true);
        }

        /// <summary>
        /// Lets the test's listener hand the program's messages to Connecter's create action.
        /// </summary>
        private class ConnecterSide : CreateNewWorkspaceAction
        {
            public ConnecterSide(WorkspaceActionParams prms) : base(new FileSystem(), prms)
            {
            }

            public void Answer(IIPCMessageContext<IIPCAsyncMessageResponse> ctx)
            {
                OnIPCMessageReceived(ctx);
            }
        }

        [WindowsOnlyFact]
        public void Create_makes_the_folder_with_connecters_database_and_makes_it_the_startup_and_recent_workspace()
        {
            var newWorkspace = Path.Combine(mRoot, "my workspace");
            var settings = Path.Combine(mRoot, "settings.xml");
            Directory.CreateDirectory(mRoot);
            File.WriteAllText(settings, "<connecter><settings></settings></connecter>");
            var connecter = new ConnecterSide(new WorkspaceActionParams { NewWorkspaceFullPath = newWorkspace, SettingsFileFullPath = settings });

            int exitCode;
            using (var listener = new IPCNamedPipeMessageListner(IPCMessageChannels.Connecter))
            {
                listener.Start(connecter.Answer);
                // The arguments as Windows splits Connecter's command line (/x="""path""").
                exitCode = global::Connecter.Workspace.Program.Main(new[] { "/action=create", "/oldworkspace=\"\"",
                    "/newworkspace=\"" + newWorkspace + "\"", "/connecterexe=\"" + Path.Combine(mRoot, "Connecter.exe") + "\"",
                    "/connectersettings=\"" + settings + "\"", "/posx=10", "/posy=20" });
            }

            Assert.Equal(0, exitCode);
            Assert.Equal("SQLite format 3", new string(File.ReadAllBytes(Path.Combine(newWorkspace, "default.dcdb")).Take(15).Select(b => (char)b).ToArray()));
            // the lock of the new folder is released
            Assert.Equal(new[] { "default.dcdb" }, Directory.GetFileSystemEntries(newWorkspace).Select(Path.GetFileName));
            var values = XDocument.Load(settings).Root.Element("settings").Elements("setting").ToDictionary(e => (int)e.Attribute("key"), e => e.Value);
            Assert.Equal(newWorkspace, values[1]);
            Assert.Equal(newWorkspace, values[2]);
        }

        /// <summary>
        /// The new folder's write check (038 ValidateWorkspacesAction) reads its access rules, which
        /// Mono does not implement (Directory.GetAccessControl throws PlatformNotSupportedException).
        /// </summary>
        private sealed class WindowsOnlyFactAttribute : FactAttribute
        {
            public WindowsOnlyFactAttribute()
            {
                if (Type.GetType("Mono.Runtime") != null)
                {
                    Skip = "Mono does not implement Directory.GetAccessControl, which the new workspace's write check reads";
                }
            }
        }
    }
}
