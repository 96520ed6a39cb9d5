using System;
using System.Collections.Generic;
using Connecter.Components.FilenameAnalizer;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System.Linq;

namespace Connecter.ViewModels.Gallery
{
    /// <summary>
    /// Base class for a <see cref="IItemsStacker"/> that uses <see cref="IFilenameAnalizer"/>.
    /// </summary>
    /// <seealso cref="Connecter.Components.FilenameAnalizer.IFilenameAnalizer" />
    /// <seealso cref="Connecter.ViewModels.Gallery.IItemsStacker" />
    internal abstract class FinameAnalyzerStackerBase : IItemsStacker
    {
        #region Fields 

        protected readonly IFilenameAnalizer mFilenameAnalizer;
        protected readonly IEnumerable<ClassifierTypeID> mClassifierTypes;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FinameAnalyzerStackerBase"/> class.
        /// </summary>
        /// <param name="id">The unique identifier of this stacker.</param>
        /// <param name="filenameAnalizer">The filename analyzer.</param>
        /// <param name="classifierTypeIDs">The  classifier types that will be split by this stacker.</param>
        public FinameAnalyzerStackerBase(string id, IFilenameAnalizer filenameAnalizer, params ClassifierTypeID[] classifierTypeIDs)
        {
            ID = id;
            mFilenameAnalizer = filenameAnalizer;
            mClassifierTypes = classifierTypeIDs;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets from which stacking method the stack was create from.
        /// </summary>
        /// <value>
        /// From which stacking method the stack was create from.
        /// </value>
        public abstract ItemsStackType StackType { get; }

        /// <summary>
        /// Gets the unique identifier of this stacker.
        /// </summary>
        /// <value>
        /// The unique identifier of this stacker.
        /// </value>
        public string ID { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Creates the stack from a <see cref="ItemSupplyResult"/>.
        /// </summary>
        /// <param name="supplyResult">The supply result.</param>
        /// <returns>
        /// A new instance of a <see cref="ItemsStack"/>.
        /// </returns>
        public ItemsStack CreateStack(ItemSupplyResult supplyResult)
        {
            // Any failure while building the stack, including a failed name analysis, is swallowed
            // here so that an item always gets a stack; it then gets an untitled stack of this
            // stacker's type.
            var stack = default(ItemsStack);
            try
            {
                stack = CreateStackCore(supplyResult);
            }
            catch (Exception)
            {
                stack = new ItemsStack(StackType, supplyResult);
            }
            return stack;
        }

        /// <summary>
        /// Tries to stack the item.
        /// </summary>
        /// <param name="supplyResult">The supply result.</param>
        /// <param name="stacks">The stacks.</param>
        /// <returns>
        /// True if the item was stacked; otherwise false.
        /// </returns>
        public bool TryStackItem(ItemSupplyResult supplyResult, IEnumerable<ItemsStack> stacks)
        {
            // The item's name is analysed once and cached on the item, so every stack it is
            // compared against reuses the same token sequence.
            var itemTokenSequence = supplyResult.Result.GetOrCreateCachedTokenSequence(mFilenameAnalizer);

            // Stacks are tried in the given order and the item joins only the first one that
            // matches, so duplicates across stacks never arise from this call.
            foreach (var currentStack in stacks)
            {
                // Only the first item of a stack is compared, which assumes every stack holds at
                // least one item; an empty stack would make First() throw.
                if (ItemMatchesStackedItem(itemTokenSequence, currentStack.Items.First().Result))
                {
                    currentStack.AddItem(supplyResult);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Implementation of <see cref="CreateStack(ItemSupplyResult)"/>
        /// </summary>
        /// <param name="supplyResult">The supply result.</param>
        /// <returns></returns>
        protected abstract ItemsStack CreateStackCore(ItemSupplyResult supplyResult);

        /// <summary>
        /// Tries to stack the item.
        /// </summary>
        /// <param name="itemTokenSequence">The item token sequence.</param>
        /// <param name="currentStackedItem">The current stacked item.</param>
        /// <returns></returns>
        private bool ItemMatchesStackedItem(IReadOnlyList<Token> itemTokenSequence, IBaseItem currentStackedItem)
        {
            // The pattern is cached on the stacked item under this stacker's ID, so each stacker
            // keeps its own pattern for the same item.
            var matchPattern = currentStackedItem.GetOrGenerateCachedMatchPattern(mFilenameAnalizer, 
                                                                                  ID,
                                                                                  GenerateMatchPattern);
            return matchPattern.IsMatch(itemTokenSequence, MatchPatternMode.AllTokensShouldMatch);
        }

        /// <summary>
        /// Generates the <see cref="IMatchPattern"/> for this stacker.
        /// </summary>
        /// <param name="stackedItemTokenSequence">The stacked item token sequence.</param>
        /// <returns></returns>
        private IMatchPattern GenerateMatchPattern(IReadOnlyList<Token> stackedItemTokenSequence)
        {
            // Every token of the stacked item becomes an entry; tokens of this stacker's
            // classifier types must exist and match exactly, while the others default to any value
            // of the same classifier.
            var matchPatternEntries = stackedItemTokenSequence.Select(token => CreateMatchPatternEntry(token)).ToList();

            // A classifier type the stacked item's name lacks gets an entry added here, so items
            // that have it do not fall through the pattern unchecked; a null entry adds nothing.
            foreach (var classifierTypeID in mClassifierTypes)
            {
                if (!matchPatternEntries.Any(e => e.ClassifierType.Type == classifierTypeID))
                {
                    var entryForClassifier = CreateEntryForClassifier(classifierTypeID, stackedItemTokenSequence);
                    if (entryForClassifier != null)
                        matchPatternEntries.Add(entryForClassifier);
                }
            }

            // Runs after the entries are complete, so overrides see both the token entries and the
            // added classifier entries.
            ProcessPatternEntries(stackedItemTokenSequence, matchPatternEntries);

            return new MatchPattern(matchPatternEntries, true);
        }

        /// <summary>
        /// Processes the pattern entries.
        /// </summary>
        /// <param name="stackedItemTokenSequence">The stacked item token sequence.</param>
        /// <param name="patternEntries">The pattern entries.</param>
        protected virtual void ProcessPatternEntries(IReadOnlyList<Token> stackedItemTokenSequence, List<MatchPatternEntry> patternEntries)
        { }


        /// <summary>
        /// Creates the match pattern entry for a given token.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns></returns>
        private MatchPatternEntry CreateMatchPatternEntry(Token token)
        {
            return new MatchPatternEntry(token, GetExistenceModeForToken(token), GetComparisonModeForToken(token));
        }

        /// <summary>
        /// Gets the comparison mode for token.
        /// </summary>
        /// <param name="token">The token.</param>
        protected virtual ComparisonMode GetComparisonModeForToken(Token token)
        {
            if (mClassifierTypes.Contains(token.ClassifierType.Type))
                return ComparisonMode.Strict;

            return ComparisonMode.Loose;
        }

        /// <summary>
        /// Gets the existence mode for token.
        /// </summary>
        /// <param name="token">The token.</param>
        protected virtual ExistenceMode GetExistenceModeForToken(Token token)
        {
            if (mClassifierTypes.Contains(token.ClassifierType.Type))
                return ExistenceMode.Required;

            return ExistenceMode.Optional;
        }

        /// <summary>
        /// Creates the entry for classifier.
        /// </summary>
        /// <param name="classifierTypeID">The classifier type identifier.</param>
        /// <param name="itemTokenSequence">The item token sequence.</param>
        /// <returns></returns>
        protected virtual MatchPatternEntry CreateEntryForClassifier(ClassifierTypeID classifierTypeID, IReadOnlyList<Token> itemTokenSequence)
        {
            return null;
        }

        #endregion Methods 
    }
}
