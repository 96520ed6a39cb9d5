using System;
using System.Threading.Tasks;
using Connecter.Input;
using Connecter.Model;
using Moq;
using Xunit;

namespace Connecter.Tests.Model
{
    /// <summary>
    /// The application's undo history (Ctrl+Z / Ctrl+Y).
    /// </summary>
    public class UndoTests
    {
        private static Mock<IUndoAction> Action(string name)
        {
            var action = new Mock<IUndoAction>();
            action.Setup(a => a.ActionInfo).Returns(new UndoActionInfo(name));
            action.Setup(a => a.UndoAsync()).Returns(Task.CompletedTask);
            action.Setup(a => a.RedoAsync()).Returns(Task.CompletedTask);
            return action;
        }

        [Fact]
        public void OnlyTheTopActionIsUndone_AndAFailedUndoStaysInTheHistory()
        {
            var manager = new UndoManager(new Mock<IKeyboardService>().Object, new Mock<IPopupNotificationsQueue>().Object);
            var rename = Action("rename");
            var tag = Action("tag");
            manager.RegisterActionAsync(rename.Object).GetAwaiter().GetResult();
            manager.RegisterActionAsync(tag.Object).GetAwaiter().GetResult();

            manager.UndoIfActionMatchesAsync(rename.Object.ActionInfo).GetAwaiter().GetResult();
            rename.Verify(a => a.UndoAsync(), Times.Never());

            manager.UndoAsync().GetAwaiter().GetResult();
            tag.Verify(a => a.UndoAsync(), Times.Once());
            Assert.True(manager.CanRedo);
            Assert.Same(rename.Object.ActionInfo, manager.NextUndoActionInfo);

            rename.Setup(a => a.UndoAsync()).Returns(Task.FromException(new InvalidOperationException()));
            manager.UndoAsync().GetAwaiter().GetResult();
            Assert.Same(rename.Object.ActionInfo, manager.NextUndoActionInfo);

            manager.RedoAsync().GetAwaiter().GetResult();
            tag.Verify(a => a.RedoAsync(), Times.Once());
            Assert.Same(tag.Object.ActionInfo, manager.NextUndoActionInfo);
        }

        [Fact]
        public void ANewActionAfterAnUndo_ClearsTheRedoHistory()
        {
            var manager = new UndoManager(new Mock<IKeyboardService>().Object, new Mock<IPopupNotificationsQueue>().Object);
            var rename = Action("rename");
            var tag = Action("tag");
            manager.RegisterActionAsync(rename.Object).GetAwaiter().GetResult();
            manager.UndoAsync().GetAwaiter().GetResult();
            manager.RegisterActionAsync(tag.Object).GetAwaiter().GetResult();

            Assert.False(manager.CanRedo);
            manager.RedoAsync().GetAwaiter().GetResult();
            rename.Verify(a => a.RedoAsync(), Times.Never());
            Assert.Same(tag.Object.ActionInfo, manager.NextUndoActionInfo);
        }
    }
}
