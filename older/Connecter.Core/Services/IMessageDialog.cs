/*
 * Declares a message dialog with a type, a button set, an escape target and button captions, along
 * with the enums for type, buttons and result.
 */
using System;

namespace Connecter.Services
{
	public interface IMessageDialog : IDispatcherObject<IMessageDialog>, IDialog<MessageDialogResult>
	{
		string Message { get; set; }
		MessageDialogType MessageType { get; set; }
		MessageDialogOption Options { get; set; }
		EscapeButtonTarget EscapeButtonTarget { get; set; }
		string YesButtonCaption { get; set; }
		string NoButtonCaption { get; set; }
		string CancelButtonCaption { get; set; }

		MessageDialogResult ShowDialog(TimeSpan duration);
	}

	public enum MessageDialogType
	{
		Information,
		Question,
		Warning,
		Error,
	}

	public enum MessageDialogOption
	{
		OK,
		OKCancel,
		YesNo,
		YesNoCancel,
	}

	public enum MessageDialogResult
	{
		/// <summary>
		/// None is member zero, so an unassigned MessageDialogResult reads as None.
		/// </summary>
		None,
		Yes,
		No,
		Cancel,
	}
}
