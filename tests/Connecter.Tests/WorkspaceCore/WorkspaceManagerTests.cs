using System;
using System.Collections.Generic;
using System.IO;
using Connecter.Workspace.Core;
using Xunit;

namespace Connecter.Tests.WorkspaceCore
{
    using WorkspaceType = global::Connecter.Workspace.Core.WorkspaceType;
    using WorkspaceNotFoundException = global::Connecter.Workspace.Core.WorkspaceNotFoundException;

    /// <summary>
    /// A move that its validation refuses: the operation stops before anything is touched, the
    /// failure goes to the subscription and the operation is still ended.
    /// </summary>
    public class WorkspaceManagerTests : IDisposable
    {
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "wscore-" + Guid.NewGuid().ToString("N"));

        public WorkspaceManagerTests()
        {
            Directory.CreateDirectory(Path.Combine(mRoot, "current"));
            File.WriteAllText(Path.Combine(mRoot, "current", "default.dcdb"), "db");
            File.WriteAllText(Path.Combine(mRoot, "connecter.cfg"), "<root><settings /></root>");
        }

        public void Dispose()
        {
            Directory.Delete(mRoot, true);
        }

        public static IEnumerable<object[]> RefusedMoves()
        {
            // the same folder, spelt in another case
            yield return new object[] { "current", "CURRENT", typeof(CurrentWorkspaceEqualsNewWorkspaceException) };
            yield return new object[] { "current", "new;folder", typeof(InvalidWorkspacePathException) };
            yield return new object[] { "current", "new=folder", typeof(InvalidWorkspacePathException) };
            // a folder without its main database is no workspace
            yield return new object[] { "missing", "new", typeof(WorkspaceNotFoundException) };
        }

        [Theory]
        [MemberData(nameof(RefusedMoves))]
        public void A_refused_move_reports_the_validation_failure_and_touches_nothing(string current, string target, Type expected)
        {
            var currentPath = Path.Combine(mRoot, current);
            var targetPath = Path.Combine(mRoot, target);
            var context = new ActionContext(Path.Combine(mRoot, "Connecter.exe"), new ConnecterWorkspace(currentPath),
                new ConnecterWorkspace(targetPath), Path.Combine(mRoot, "connecter.cfg"));
            var started = new List<string>();
            IAction failedAction = null;
            Exception failure = null;
            IAction endingAction = null;
            context.OperationFinished += (s, e) => endingAction = e.Action;

            new WorkspaceManager().MoveConnecterWorkspace(
                new WorkspaceSubscription(a => started.Add(a.Name), (a, ex) => { failedAction = a; failure = ex; }), context);

            Assert.Equal(new[] { WorkspaceActions.ValidateWorkspace }, started);
            Assert.IsType(expected, failure);
            Assert.Same(failedAction, endingAction);
            Assert.True(File.Exists(Path.Combine(mRoot, "current", "default.dcdb")));
            Assert.Equal("<root><settings /></root>", File.ReadAllText(Path.Combine(mRoot, "connecter.cfg")));
            if (!string.Equals(target, "current", StringComparison.OrdinalIgnoreCase))
                Assert.False(Directory.Exists(targetPath));
            if (failure is WorkspaceNotFoundException notFound)
                Assert.Equal(WorkspaceType.CurrentWorkspace, notFound.WorkspaceType);
        }

        [Fact]
        public void Copying_a_workspace_skips_its_missing_optional_files()
        {
            // The current workspace holds only its database: no settings.xml, no cache databases.
            var context = new ActionContext(Path.Combine(mRoot, "Connecter.exe"), new ConnecterWorkspace(Path.Combine(mRoot, "current")),
                new ConnecterWorkspace(Path.Combine(mRoot, "new")), Path.Combine(mRoot, "connecter.cfg"));
            var copy = (ActionBase)Activator.CreateInstance(typeof(ActionBase).Assembly.GetType("Connecter.Workspace.Core.CopyWorkspaceAction"), true);

            copy.Execute(WorkspaceOperation.Move, context);

            Assert.Equal("db", File.ReadAllText(Path.Combine(mRoot, "new", "default.dcdb")));
        }
    }
}
