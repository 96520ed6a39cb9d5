/*
 * Change tracking for undo: begin tracking, commit the changes, and query the state.
 */
namespace Connecter.UndoRedo
{
    public interface ISupportUndo
    {
        bool IsTrackingChanges { get; }
        void BeginTrackChanges();
        void CommitTrackedChanges();
    }
}
