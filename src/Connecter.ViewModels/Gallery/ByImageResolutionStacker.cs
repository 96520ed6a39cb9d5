using System.Collections.Generic;
using System.Linq;
using Connecter.Components.FilenameAnalizer;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.Gallery
{
    /// <summary>
    /// Stacker for separating items by the image resolution they are representing.
    /// </summary>
    /// <seealso cref="Connecter.Components.FilenameAnalizer.IFilenameAnalizer" />
    /// <seealso cref="Connecter.ViewModels.Gallery.IItemsStacker" />
    internal class ByImageResolutionStacker : FinameAnalyzerStackerBase
    {
        #region Constants

        private const string _ID = "01dca330-31bc-4d7a-a3c0-d24ca8ec25ce";

        #endregion Constants

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ByImageResolutionStacker" /> class.
        /// </summary>
        /// <param name="filenameAnalizer">The filename analyzer.</param>
        public ByImageResolutionStacker(IFilenameAnalizer filenameAnalizer)
            : base(_ID, filenameAnalizer, ClassifierTypeID.Resolution)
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
            get { return ItemsStackType.ImageResolution; }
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
            var resolutionToken = itemTokenSequence.Where(t => t.IsClassified && t.ClassifierType.Type == ClassifierTypeID.Resolution).FirstOrDefault();

            if (resolutionToken == null)
                return new ItemsStack(StackType, supplyResult);

            return CreateStackWithTitle(supplyResult, resolutionToken);
        }

        #region Matching patterns methods

        /// <summary>
        /// Every token is optional, so an item whose name lacks a resolution or any other token can
        /// still join the stack.
        /// </summary>
        protected override ExistenceMode GetExistenceModeForToken(Token token)
        {
            return ExistenceMode.Optional;
        }

        /// <summary>
        /// Covers a stacked item without a resolution: its pattern gets an empty resolution entry
        /// compared by exact value, so items with a resolution are kept apart from it.
        /// </summary>
        protected override MatchPatternEntry CreateEntryForClassifier(ClassifierTypeID classifierTypeID, IReadOnlyList<Token> itemTokenSequence)
        {
            return new MatchPatternEntry(Token.EmptyWithClassifier(ResolutionClassifier.Empty()), ExistenceMode.Optional, ComparisonMode.Strict);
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
            // The title is the file name with the resolution token removed, so files differing
            // only by resolution share it.
            var stackTitle = token.RemoveFromText(supplyResult.Result.FilenameWithoutExtension());

            // If nothing remains once the token is removed, the stack gets no title.
            if (stackTitle.IsNotNullOrEmpty())
                return new ItemsStack(stackTitle, StackType, supplyResult);
            else
                return new ItemsStack(StackType, supplyResult);
        } 

        #endregion Other

        #endregion Methods
    }
}
