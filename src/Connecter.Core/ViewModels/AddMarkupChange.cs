/*
 * Undo/redo entry for adding a markup to a feedback comment. Undo removes that same markup and
 * Redo adds it back. CloneFor builds the same change for another comment view model, sharing the
 * markup instance.
 */
namespace Connecter.ViewModels
{
	using Connecter.Components.Feedback;
	using Connecter.UndoRedo;

	class AddMarkupChange : UndoRedoChange
	{
		public VisualMarkup Markup { get; private set; }
		public FeedbackCommentViewModel CommentViewModel { get; private set; }

		public AddMarkupChange(FeedbackCommentViewModel target, VisualMarkup markup)
		{
			CommentViewModel = target;
			Markup = markup;
		}

		public override void Undo()
		{
			CommentViewModel.RemoveMarkup(Markup);
		}

		public override void Redo()
		{
			CommentViewModel.AddMarkup(Markup);
		}

		public AddMarkupChange CloneFor(FeedbackCommentViewModel vm)
		{
			return new AddMarkupChange(vm, Markup);
		}
	}
}
