/*
 * Serves the "move" workspace action by answering the launched workspace app's IPC messages on the
 * dispatcher thread. A Close message sends an application shutdown message, and every message is
 * answered OK. If the dispatched work throws, the error is logged and Fail is sent.
 */
using System;
using Connecter.Messaging;
using Connecter.IPC.Contracts;
using Connecter.Personal;
using Connecter.Services;
using sybelio.Diagnostics;
using IPCMessages = Connecter.IPC.Contracts.IPCMessages;

namespace Connecter.Model.Workspace.Actions
{
   internal class MoveWorkspaceAction : WorkspaceActionBase
   {
      private readonly IDispatcherService mDispatcher;
      private readonly IMessageMediator mMessageMediator;

      public override string Action
      {
         get
         {
            return "move";
         }
      }

      public MoveWorkspaceAction(IDispatcherService dispatcher, IMessageMediator messageMediator, WorkspaceActionParams prms)
         : base(prms)
      {
         mDispatcher = dispatcher;
         mMessageMediator = messageMediator;
      }

      protected override void OnIPCMessageReceived(IIPCMessageContext<IIPCAsyncMessageResponse> ctx)
      {
         try
         {
            // The shutdown message and the response both run through the dispatcher, so they
            // happen on its thread. The reply is set only after the shutdown message has been
            // sent.
            mDispatcher.Invoke(() =>
            {
               if (ctx.Message == IPCMessages.Close)
               {
                  mMessageMediator.SendMessage<string>("ShutdownApplicationMessage");
               }

               ctx.SetResponce(Connecter.IPC.Contracts.IPCMessageResponse.OK);
            });
         }
         catch (Exception ex)
         {
            Log.Error(ex, "Error while moving workspace");
            ctx.SetResponce(Connecter.IPC.Contracts.IPCMessageResponse.Fail);
         }
      }
   }
}
