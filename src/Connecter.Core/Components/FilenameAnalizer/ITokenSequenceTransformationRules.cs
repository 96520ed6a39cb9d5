/*
 * Enums for token sequence transformations, plus a rules contract that gives a strict or loose
 * comparison mode per classifier type.
 */
namespace Connecter.Components.FilenameAnalizer
{
	public enum TokenSequenceTransformationType
	{
		KeepToken,
		RemoveToken,
		InsertToken,
	}

	public interface ITokenSequenceTransformationRules
	{
		ComparisonMode GetComparisonMode(ClassifierTypeID classifierTypeID);
	}

	public enum ComparisonMode
	{
		Strict,
		Loose
	}

	public enum ExistenceMode
	{
		Optional,
		Required
	}
}
