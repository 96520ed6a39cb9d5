// Written for the build: the start of ConnecterWorkspace.exe, the workspace manager program that
// Connecter runs from its own folder to create or move a personal workspace (013
// WorkspaceActionBase: /action=create|move /oldworkspace= /newworkspace= /connecterexe=
// /connectersettings= /posx= /posy=). The work is WorkspaceManager's (038); the actions talk to
// Connecter through its IPC listener while this program runs.
using System;
using System.Collections.Generic;
using Connecter.Workspace.Core;

namespace Connecter.Workspace
{
    public static class Program
    {
        /// <summary>
        /// Returns 0 when the operation is done, 1 when one of its actions failed (written to the
        /// error output) and 2 when the arguments do not name an operation. /posx and /posy place
        /// a window; this program shows none, it writes each step to the console.
        /// </summary>
        public static int Main(string[] args)
        {
            var arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var arg in args)
            {
                var separator = arg.IndexOf('=');
                if (!arg.StartsWith("/") || separator < 0)
                {
                    Console.Error.WriteLine("Unknown argument: " + arg);
                    return 2;
                }
                // /name="""path""" comes in as /name="path" (or /name=path): the quotes only keep
                // a path with spaces in one argument.
                arguments[arg.Substring(1, separator - 1)] = arg.Substring(separator + 1).Trim('"');
            }

            Func<string, string> value = name => arguments.TryGetValue(name, out var found) ? found : string.Empty;
            ActionContext context;
            try
            {
                // A new workspace has no current one (empty /oldworkspace).
                var oldWorkspace = value("oldworkspace");
                context = new ActionContext(value("connecterexe"), oldWorkspace.Length == 0 ? null : new ConnecterWorkspace(oldWorkspace),
                    new ConnecterWorkspace(value("newworkspace")), value("connectersettings"));
            }
            catch (ArgumentException ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 2;
            }

            var failed = false;
            var subscription = new WorkspaceSubscription(action => Console.WriteLine(action.DisplayMessage), (action, ex) =>
            {
                failed = true;
                Console.Error.WriteLine("{0} failed: {1}", action.Name, ex.Message);
            });

            var manager = new WorkspaceManager();
            switch (value("action").ToLowerInvariant())
            {
                case "create":
                    manager.CreateNewConnecterWorkspace(subscription, context);
                    break;
                case "move":
                    manager.MoveConnecterWorkspace(subscription, context);
                    break;
                default:
                    Console.Error.WriteLine("Unknown action: " + value("action"));
                    return 2;
            }

            return failed ? 1 : 0;
        }
    }
}
