/*
 * Declares one entry of IMultiFieldTextInputDialog.Fields, with a caption, text, visibility and a
 * password flag.
 */
namespace Connecter.Services
{
	public interface ITextField
	{
		string Caption { get; set; }
		string Text { get; set; }
		bool IsVisible { get; set; }
		bool IsPasswordField { get; set; }
	}
}
