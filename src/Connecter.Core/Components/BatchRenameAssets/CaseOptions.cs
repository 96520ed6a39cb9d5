/*
 * Case change for batch rename. Each Description spells the rule in its own casing, values 0–5 are
 * explicit, and None is the default.
 */
namespace Connecter.Components.BatchRenameAssets
{
	public enum CaseOptions
	{
		[System.ComponentModel.Description("None")]
		None = 0,
		[System.ComponentModel.Description("lower case")]
		LowerCase = 1,
		[System.ComponentModel.Description("UPPER CASE")]
		UpperCase = 2,
		[System.ComponentModel.Description("iNVERT cASE")]
		InvertCase = 3,
		[System.ComponentModel.Description("First letter capital")]
		FirstLetterCapital = 4,
		[System.ComponentModel.Description("Capitalize Words")]
		CapitalizeWords = 5
	}
}
