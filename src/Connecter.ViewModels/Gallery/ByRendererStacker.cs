using System.Collections.Generic;
using System.Linq;
using Connecter.Components.FilenameAnalizer;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.Gallery
{
    /// <summary>
    /// Stacker for separating items by renderer they have.
    /// </summary>
    /// <seealso cref="Connecter.Components.FilenameAnalizer.IFilenameAnalizer" />
    /// <seealso cref="Connecter.ViewModels.Gallery.IItemsStacker" />
    internal class ByRendererStacker : FinameAnalyzerStackerBase
    {
        #region Constants

        private const string _ID = "259799b0-a655-4e8d-ae00-7f391566bf38";

        #endregion Constants

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ByRendererStacker"/> class.
        /// </summary>
        /// <param name="filenameAnalizer">The filename analyzer.</param>
        public ByRendererStacker(IFilenameAnalizer filenameAnalizer)
            : base(_ID, filenameAnalizer, ClassifierTypeID.Renderer)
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
            get { return ItemsStackType.Other; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Implementation of <see cref="FinameAnalyzerStackerBase.CreateStackCore(ItemSupplyResult)"/>
        /// </summary>
        /// <param name="supplyResult">The supply result.</param>
        protected override ItemsStack CreateStackCore(ItemSupplyResult supplyResult)
        {
            var itemTokenSequence = supplyResult.Result.GetOrCreateCachedTokenSequence(mFilenameAnalizer);
            var rendererToken = itemTokenSequence.Where(t => t.IsClassified && t.ClassifierType.Type == ClassifierTypeID.Renderer).FirstOrDefault();

            if (rendererToken == null)
                return new ItemsStack(StackType, supplyResult);

            return CreateStackWithTitle(supplyResult, rendererToken);
        }


        #region Matching pattern methods

        /// <summary>
        /// Every token is optional; the renderer entry is still compared by exact value, so only
        /// the renderer value splits items.
        /// </summary>
        protected override ExistenceMode GetExistenceModeForToken(Token token)
        {
            return ExistenceMode.Optional;
        }

        /// <summary>
        /// Covers a stacked item without a renderer: an empty renderer entry compared by exact
        /// value keeps items that name a renderer out of its stack.
        /// </summary>
        protected override MatchPatternEntry CreateEntryForClassifier(ClassifierTypeID classifierTypeID, IReadOnlyList<Token> itemTokenSequence)
        {
            return new MatchPatternEntry(Token.EmptyWithClassifier(RendererClassifier.Empty()), ExistenceMode.Optional, ComparisonMode.Strict);
        }

        #endregion Matching pattern methods

        #region Other

        /// <summary>
        /// Creates the stack with a title of the token use for splitting.
        /// </summary>
        /// <param name="supplyResult">The supply result.</param>
        /// <param name="token">The token.</param>
        /// <returns></returns>
        private ItemsStack CreateStackWithTitle(ItemSupplyResult supplyResult, Token token)
        {
            // The title is the file name without the renderer token; an empty result gives an
            // untitled stack.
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
