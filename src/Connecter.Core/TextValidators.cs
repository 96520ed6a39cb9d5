/*
 * Shares one instance of each built-in validator, typed as ITextValidator.
 */
namespace Connecter
{
	public static class TextValidators
	{
		/// <summary>
		/// The namespace prefix is needed because inside this class the bare name would bind to the
		/// field itself.
		/// </summary>
		public static readonly ITextValidator NoValidationTextValidator = Connecter.NoValidationTextValidator.Instance;
		public static readonly ITextValidator FileSystemItemNameTextValidator = Connecter.FileSystemItemNameTextValidator.Instance;
	}
}
