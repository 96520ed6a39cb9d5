using Connecter.Components.Feedback;
using Connecter.UndoRedo;

namespace Connecter.ViewModels
{
  /// <summary>
  /// Records the user-initiated deletion of one <see cref="VisualMarkup"/> object
  /// from a given <see cref="FeedbackCommentViewModel"/>. 
  /// </summary>
  internal class RemoveMarkupChange : UndoRedoChange
  {
    /// <summary>
    /// This markup was removed from a comment.
    /// </summary>
    public VisualMarkup Markup { get; private set; }

    /// <summary>
    /// The comment that lost the markup; Undo puts it back there.
    /// </summary>
    public FeedbackCommentViewModel CommentViewModel { get; private set; }

    /// <param name="target"><see cref="CommentViewModel"/></param>
    /// <param name="markup"><see cref="Markup"/></param>
    public RemoveMarkupChange(FeedbackCommentViewModel target, VisualMarkup markup)
    {
      CommentViewModel = target;
      Markup = markup;
    }

    /// <inheritdoc />
    public override void Undo()
    {
      // Undo re-adds the same markup instance, so Redo can remove it again by identity.
      CommentViewModel.AddMarkup(Markup);
    }

    /// <inheritdoc />
    public override void Redo()
    {
      CommentViewModel.RemoveMarkup(Markup);
    }

    /// <summary>
    /// Returns a deep copy of this object, but bound to a different
    /// <see cref="FeedbackCommentViewModel"/>.
    /// </summary>
    public RemoveMarkupChange CloneFor(FeedbackCommentViewModel vm)
    {
      // Shares the same markup instance rather than copying it.
      return new RemoveMarkupChange(vm, Markup);
    }
  }
}
