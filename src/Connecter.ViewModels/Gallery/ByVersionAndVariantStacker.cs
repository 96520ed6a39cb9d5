using System.Collections.Generic;
using System.Linq;
using Connecter.Components.FilenameAnalizer;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.Gallery
{
    /// <summary>
    /// Stacker for separating items by version and variant they have.
    /// </summary>
    /// <seealso cref="Connecter.Components.FilenameAnalizer.IFilenameAnalizer" />
    /// <seealso cref="Connecter.ViewModels.Gallery.IItemsStacker" />
    internal class ByVersionAndVariantStacker : FinameAnalyzerStackerBase
    {
        #region Constants

        private const string _ID = "95bc64b1-e4d5-469a-8404-7f850838e58b";

        #endregion Constants

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ByVersionAndVariantStacker" /> class.
        /// </summary>
        /// <param name="filenameAnalizer">The filename analyzer.</param>
        public ByVersionAndVariantStacker(IFilenameAnalizer filenameAnalizer)
            : base(_ID, filenameAnalizer, ClassifierTypeID.Variant, ClassifierTypeID.Version)
        { }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets from which stacking method the stack was create from.
        /// </summary>
        /// <value>
        /// From which stacking method the stack was create from.
        /// </value>
        public override ItemsStackType StackType
        {
            get { return ItemsStackType.VersionsAndVariants; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Implementation of <see cref="FinameAnalyzerStackerBase.CreateStackCore(ItemSupplyResult)" />
        /// </summary>
        /// <param name="supplyResult">The supply result.</param>
        protected override ItemsStack CreateStackCore(ItemSupplyResult supplyResult)
        {
            var itemTokenSequence = supplyResult.Result.GetOrCreateCachedTokenSequence(mFilenameAnalizer);
            // Both version and variant tokens are collected, and every one of them is removed to
            // form the title.
            var variationTokens = itemTokenSequence.Where(t => t.IsClassified && mClassifierTypes.Contains(t.ClassifierType.Type))
                                                   .ToArray();

            if (variationTokens.IsEmpty())
                return new ItemsStack(StackType, supplyResult);

            return CreateStackWithTitle(supplyResult, variationTokens);
        }

        #region Matching pattern methods

        /// <summary>
        /// Any type other than Variant gets a version entry, which with the two types
        /// this stacker passes means Version.
        /// </summary>
        protected override MatchPatternEntry CreateEntryForClassifier(ClassifierTypeID classifierTypeID, IReadOnlyList<Token> itemTokenSequence)
        {
            if (classifierTypeID == ClassifierTypeID.Variant)
                return CreateVarianEntryForClassifier();
            
            return CreateVersionEntryForClassifier();
        }

        /// <summary>
        /// Creates the version pattern entry.
        /// </summary>
        /// <returns></returns>
        private MatchPatternEntry CreateVersionEntryForClassifier()
        {
            // Stands in for a version the stacked item lacks; being required and compared by exact
            // value, it keeps items with a real version out of that item's stack.
            var versionToken = new Token("var1");
            versionToken.AssignClassifier(ClassifierTypes.Version);

            return new MatchPatternEntry(versionToken, ExistenceMode.Required, ComparisonMode.Strict);
        }

        /// <summary>
        /// Creates the variant pattern entry.
        /// </summary>
        /// <returns></returns>
        private MatchPatternEntry CreateVarianEntryForClassifier()
        {
            // Stands in for a variant the stacked item lacks, with the same effect as the version
            // entry for items that have a variant.
            var variantToken = new Token("01a");
            variantToken.AssignClassifier(ClassifierTypes.VariantSequential);

            return new MatchPatternEntry(variantToken, ExistenceMode.Required, ComparisonMode.Strict);
        } 

        #endregion Matching pattern methods

        #region Other

        /// <summary>
        /// Creates the stack with a title of the token use for splitting.
        /// </summary>
        /// <param name="supplyResult">The supply result.</param>
        /// <param name="matchedTokens">The matched tokens.</param>
        /// <returns></returns>
        private ItemsStack CreateStackWithTitle(ItemSupplyResult supplyResult, IEnumerable<Token> matchedTokens)
        {
            // Each matched token is removed in turn, so the title keeps only the name shared
            // across versions and variants.
            var stackTitle = supplyResult.Result.FilenameWithoutExtension();

            foreach (var token in matchedTokens)
            {
                stackTitle = token.RemoveFromText(stackTitle);
            }

            if (stackTitle.IsNotNullOrEmpty())
                return new ItemsStack(stackTitle, StackType, supplyResult);
            else
                return new ItemsStack(StackType, supplyResult);
        }    

        #endregion Other

        #endregion Methods
    }
}
