/*
 * Declares a dialog made of several text fields, which callers read by index through Fields and
 * can reset all at once.
 */
using System.Collections.Generic;

namespace Connecter.Services
{
	public interface IMultiFieldTextInputDialog : IDispatcherObject<IMultiFieldTextInputDialog>, IDialog<TextInputDialogResult>
	{
		IReadOnlyList<ITextField> Fields { get; }

		void ResetAllFields();
	}
}
