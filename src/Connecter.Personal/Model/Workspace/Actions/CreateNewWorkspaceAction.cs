/*
 * Serves the "create" workspace action. While the workspace app started by the base class is
 * running, this class answers that app's ExtractUserDB request. It writes a fresh default.dcdb
 * into the new workspace folder and replies Success, or replies Fail if anything throws. Other
 * messages get no response here.
 */
using System;
using System.IO;
using Connecter.IO;
using Connecter.IPC.Contracts;
using Connecter.Personal;
using sybelio.Diagnostics;
using sybelio.IO;
using IPCMessages = Connecter.IPC.Contracts.IPCMessages;

namespace Connecter.Model.Workspace.Actions
{
   internal class CreateNewWorkspaceAction : WorkspaceActionBase
   {
      private readonly IFileSystem mFileSystem;
      private readonly PersonalWorkspaceInitializer mPersonalWorkspaceInitializer;


      public override string Action
      {
         get
         {
            return "create";
         }
      }

      public CreateNewWorkspaceAction(IFileSystem fileSystem, WorkspaceActionParams prms)
         : base(prms)
      {
         mFileSystem = fileSystem;
         mPersonalWorkspaceInitializer = new PersonalWorkspaceInitializer(mFileSystem);
      }

      protected override void OnIPCMessageReceived(IIPCMessageContext<IIPCAsyncMessageResponse> ctx)
      {
         if (ctx.Message == IPCMessages.ExtractUserDB)
         {
            try
            {
               // The path is the new workspace folder joined with default.dcdb. For example,
               // D:\Work\New gives D:\Work\New\default.dcdb.
               var dbFilePath = StringUtil.ToFilePath(Path.Combine(mParams.NewWorkspaceFullPath, "default.dcdb"));

               // Any existing file is removed first, so the extracted database replaces it instead
               // of an earlier copy staying in place.
               if (mFileSystem.FileExists(dbFilePath))
               {
                  mFileSystem.DeleteFile(dbFilePath.FullPath, false);
               }

               mPersonalWorkspaceInitializer.ExtractDatabase(dbFilePath);
               ctx.SetResponce(Connecter.IPC.Contracts.IPCMessageResponse.Success);
            }
            catch (Exception e)
            {
               Log.Error(e, "Extracting DB failed!");
               ctx.SetResponce(Connecter.IPC.Contracts.IPCMessageResponse.Fail);
            }
         }
      }
   }
}
