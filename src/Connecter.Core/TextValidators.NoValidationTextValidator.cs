/*
 * Validator that accepts every text, including null and empty strings.
 */
namespace Connecter
{
	public class NoValidationTextValidator : ITextValidator
	{
		public static readonly NoValidationTextValidator Instance = new NoValidationTextValidator();

		public NoValidationTextValidator()
		{
		}

		public bool IsValid(string text)
		{
			return true;
		}
	}
}
