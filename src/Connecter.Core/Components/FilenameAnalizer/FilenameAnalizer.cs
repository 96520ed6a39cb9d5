/*
 * Declares the filename analysis contracts: an analyzer that turns a file name into a token list
 * using its classifier dictionaries, filters that accept or clean token sequences, and match
 * patterns that test tokens against their entries in one of two modes.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.FilenameAnalizer
{
	public enum ClassifierTypeID
	{
		Brand,
		Renderer,
		Preview,
		Texture,
		Resolution,
		Version,
		Variant,
		VariantOfVersion,
		Collection,
		Date,
		Number,
		SequentialNumber,
		/// <summary>
		/// Unclassified is the last member, so inserting members before it changes its underlying
		/// integer value.
		/// </summary>
		Unclassified
	}
	
	public interface IFilenameAnalizer
	{
		IEnumerable<ITokenClassifierDictionary> Dictionaries { get; }
		/// <summary>
		/// Returns a read-only token list for the file name, shaped by the given options.
		/// </summary>
		IReadOnlyList<Token> Analize(string fileName, AnalizeFilenameOptions options);
	}
	
	public interface ITokenSequenceFilter
	{
		IEnumerable<MatchPatternEntry> Entries { get; }
		ItemNameToPreviewNameMatch ItemNameToPreviewNameMatch { get; }

		bool PassesFilter(IReadOnlyList<Token> tokenSequence);
		IReadOnlyList<Token> CleanupTokens(IReadOnlyList<Token> previewSequenceWithoutClassifiedTokens);

		ITokenSequenceFilter Clone();
	}
	
	public interface IMatchPattern
	{
		bool IsAdjustable { get; set; }
		ItemNameToPreviewNameMatch ItemNameToPreviewNameMatch { get; set; }
		IReadOnlyList<MatchPatternEntry> MatchPatternEntries { get; }

		/// <summary>
		/// mode defaults to AllTokensShouldMatch; as a C# optional parameter, that default is
		/// compiled into each caller.
		/// </summary>
		bool IsMatch(IReadOnlyList<Token> tokens, MatchPatternMode mode = MatchPatternMode.AllTokensShouldMatch);

		void ChangeEntries(IReadOnlyList<MatchPatternEntry> matchPatternEntries);

		IMatchPattern Clone();
	}
	
	public enum MatchPatternMode
	{
		AllTokensShouldMatch,
		AnyTokenShouldMatch
	}

	public enum TokenSequenceFilterDiscardOptions
	{
		DiscardSequencesWithAssetName,
		DiscardSequencesWithoutAssetName
	}
}
