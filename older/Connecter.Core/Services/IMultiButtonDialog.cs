/*
 * Declares a captioned dialog whose buttons callers replace with SetButtons, extend with
 * AddButtons or empty with ClearButtons. Set and Add each take a params array or an enumerable.
 * CloseOnButtonClick and Close govern how it is dismissed.
 */
using System.Collections.Generic;

namespace Connecter.Services
{
	public interface IMultiButtonDialog : IDispatcherObject<IMultiButtonDialog>, IDialog
	{
		string Caption { get; set; }
		bool CloseOnButtonClick { get; set; }

		IEnumerable<IButtonInfo> Buttons { get; }

		void SetButtons(params IButtonInfo[] buttons);

		void SetButtons(IEnumerable<IButtonInfo> buttons);

		void AddButtons(params IButtonInfo[] buttons);

		void AddButtons(IEnumerable<IButtonInfo> buttons);

		void ClearButtons();

		void Close();
	}
}
