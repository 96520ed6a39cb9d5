/*
 * Launches the ConnecterWorkspace.exe helper found next to the entry executable. It passes the
 * subclass's Action name and the paths and window position from WorkspaceActionParams as
 * command-line switches. A named-pipe listener on the Connecter channel is started first and
 * routes each incoming message to OnIPCMessageReceived, which subclasses override. The returned
 * task completes when the helper exits; the listener is then disposed and cleared, so an instance
 * serves one run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Connecter.IPC.Contracts;
using sybelio;
using sybelio.Diagnostics;
using IPCMessageChannels = Connecter.IPC.IPCMessageChannels;
using IPCMessageResponse = Connecter.IPC.Contracts.IPCMessageResponse;

namespace Connecter.Model.Workspace.Actions
{
   internal abstract class WorkspaceActionBase
   {
      public abstract string Action { get; }
      protected readonly WorkspaceActionParams mParams;
      private IIPCMessageListner<IIPCAsyncMessageResponse> mMessageListner;

      public WorkspaceActionBase(WorkspaceActionParams prms)
      {
         mParams = prms;
         mMessageListner = new Connecter.IPC.IPCNamedPipeMessageListner(IPCMessageChannels.Connecter);
      }

      public Task ExecuteAsync()
      {
         return StartWorkspaceApp();
      }

      private Task StartWorkspaceApp()
      {
         var connecterExePath = Assembly.GetEntryAssembly().Location;
         var currentDir = Path.GetDirectoryName(connecterExePath);
         var workspaceManagerAppPath = Path.Combine(currentDir, "ConnecterWorkspace.exe");

         if (!File.Exists(workspaceManagerAppPath))
         {
            Log.Error("could not find workspace manager app!");
            // A missing helper is only logged. The caller gets an already completed task, and no
            // listener is started.
            return Task.FromResult(false);
         }

         var args = CreateArgs(connecterExePath);
      
         // The listener starts before the process, so messages the helper sends right after
         // startup already have a receiver.
         mMessageListner.Start(OnIPCMessageReceived);

         var startTask = Task.Run(() =>
         {
            // WaitForExit blocks this pool thread for the helper's whole lifetime, which keeps the
            // returned task pending until the helper closes.
            var proc = Process.Start(workspaceManagerAppPath, args);
            proc.WaitForExit();
            mMessageListner.Dispose();
            mMessageListner = null;
         });

         return startTask.OnError(ex => Log.Error(ex, "could not start workspace manager!"), TaskScheduler.Default);
      }

      private string CreateArgs(string connecterExePath)
      {
         // For example, Action "move" with positions 100 and 200 gives switches ending in
         // /posx=100 /posy=200. Each path is wrapped in three double-quote characters on each
         // side.
         return string.Format("/action={0} /oldworkspace=\"\"\"{1}\"\"\" /newworkspace=\"\"\"{2}\"\"\" /connecterexe=\"\"\"{3}\"\"\" /connectersettings=\"\"\"{4}\"\"\" /posx={5} /posy={6} ",
            Action, mParams.CurrentWorkspaceFullPath, mParams.NewWorkspaceFullPath, connecterExePath, mParams.SettingsFileFullPath, mParams.WindowPosX, mParams.WindowPosY);

      }

      protected virtual void OnIPCMessageReceived(IIPCMessageContext<IIPCAsyncMessageResponse> ctx)
      {
      }
   }
  
   internal class WorkspaceActionParams
   {
      public string SettingsFileFullPath { get; set; }
      public string CurrentWorkspaceFullPath { get; set; }
      public string NewWorkspaceFullPath { get; set; }
      public int WindowPosX { get; set; }
      public int WindowPosY { get; set; }
   }
}
