/*
 * Declares a single text-input dialog with a caption, optionally multiline text and button
 * captions, ending in OK or Cancel.
 */
namespace Connecter.Services
{
	public interface ITextInputDialog : IDialog<TextInputDialogResult>, IDispatcherObject
	{
		string Text { get; set; }
		string Caption { get; set; }
		bool IsMultiline { get; set; }
		string OKButtonCaption { get; set; }
		string CancelButtonCaption { get; set; }

		/// <summary>
		/// Takes a start and a length, not an end index.
		/// </summary>
		void SelectRange(int from, int length);
	}

	public enum TextInputDialogResult
	{
		OK,
		Cancel,
	}
}
