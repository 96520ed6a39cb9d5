using System.Collections.Generic;
using System.Linq;
using Connecter.Components.FilenameAnalizer;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.Gallery
{
    /// <summary>
    /// Stacker for separating PBR map items into stacks of textures.
    /// </summary>
    /// <seealso cref="Connecter.Components.FilenameAnalizer.IFilenameAnalizer" />
    /// <seealso cref="Connecter.ViewModels.Gallery.IItemsStacker" />
    internal class PbrMapsItemsStacker : FinameAnalyzerStackerBase
    {
        #region Constants

        private const string _ID = "df88bf0f-7605-4e72-94f2-dbf9d235675b";

        #endregion Constants

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PbrMapsItemsStacker" /> class.
        /// </summary>
        /// <param name="filenameAnalizer">The filename analyzer.</param>
        public PbrMapsItemsStacker(IFilenameAnalizer filenameAnalizer)
            : base(_ID, filenameAnalizer, ClassifierTypeID.Texture)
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
            get { return ItemsStackType.PBRTextures; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Implementation of <see cref="FinameAnalyzerStackerBase.CreateStackCore(ItemSupplyResult)" />
        /// </summary>
        /// <param name="supplyResult">The supply result.</param>
        /// <returns></returns>
        protected override ItemsStack CreateStackCore(ItemSupplyResult supplyResult)
        {
            var itemTokenSequence = supplyResult.Result.GetOrCreateCachedTokenSequence(mFilenameAnalizer);
            // This token is of the Texture classifier; its text is removed to form the title.
            var resolutionToken = itemTokenSequence.Where(t => t.IsClassified && t.ClassifierType.Type == ClassifierTypeID.Texture).FirstOrDefault();

            if (resolutionToken == null)
                return new ItemsStack(StackType, supplyResult);

            return CreateStackWithTitle(supplyResult, resolutionToken);
        }


        #region Matching patterns methods

        /// <summary>
        /// Every token is optional, so a map missing any token can still join the texture stack.
        /// </summary>
        protected override ExistenceMode GetExistenceModeForToken(Token token)
        {
            return ExistenceMode.Optional;
        }

        /// <summary>
        /// Covers a stacked item without a map type: an empty texture entry compared by exact value
        /// separates it from items that name one.
        /// </summary>
        protected override MatchPatternEntry CreateEntryForClassifier(ClassifierTypeID classifierTypeID, IReadOnlyList<Token> itemTokenSequence)
        {
            return new MatchPatternEntry(Token.EmptyWithClassifier(TextureClassifier.Empty()), ExistenceMode.Optional, ComparisonMode.Strict);
        }

        /// <summary>
        /// Maps of one texture must share a resolution: the resolution entry becomes required and
        /// is compared by exact value, so two maps of one material at different resolutions go into
        /// different stacks.
        /// </summary>
        protected override void ProcessPatternEntries(IReadOnlyList<Token> stackedItemTokenSequence, List<MatchPatternEntry> patternEntries)
        {
            var resolutionPatternEntry = patternEntries.FirstOrDefault(e => e.ClassifierType.Type == ClassifierTypeID.Resolution);

            if (resolutionPatternEntry != null)
            {
                resolutionPatternEntry.ExistenceMode = ExistenceMode.Required;
                resolutionPatternEntry.ComparisonMode = ComparisonMode.Strict;
            }
        }

        #endregion Matching patterns methods

        #region Other

        /// <summary>
        /// Creates the stack with a title of the token use for splitting.
        /// </summary>
        /// <param name="supplyResult">The supply result.</param>
        /// <param name="token">The token.</param>
        /// <returns></returns>
        private ItemsStack CreateStackWithTitle(ItemSupplyResult supplyResult, Token token)
        {
            var stackTitle = token.RemoveFromText(supplyResult.Result.FilenameWithoutExtension());

            if (stackTitle.IsNotNullOrEmpty())
                return new ItemsStack(stackTitle, StackType, supplyResult);
            else
                return new ItemsStack(StackType, supplyResult);
        } 

        #endregion Other

        #endregion Methods
    }
}
