/*
 * Which dialog button the Escape key maps to; Default is zero.
 */
namespace Connecter.Services
{
	public enum EscapeButtonTarget
	{
		Default,

		YesButton,

		NoButton,

		CancelButton
	}
}
