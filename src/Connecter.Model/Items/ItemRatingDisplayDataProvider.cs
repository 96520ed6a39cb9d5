/*
 * Builds, once per instance, a fixed table that pairs each item rating with an icon geometry, a
 * white foreground, a background color and a number, and answers lookups from that table. The
 * constructor fetches every geometry and color from the application resources provider by resource
 * ID. It then assembles the ordered DiplayDataList and indexes that same list by rating into a
 * dictionary. GetIconData reads only the dictionary, so the list and the lookup always hand out
 * the same entry objects. Nothing is changed after construction.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Connecter.Model.Items;
using System.ComponentModel.Composition;
using Connecter.Model.BusinessObjects;
using System.Windows.Media;

namespace Connecter.Model.Items
{
    /// <summary>
    /// The shared creation policy makes the composition container supply a single instance. The
    /// resource lookups in the constructor therefore run once per container, and every importer
    /// sees the same table.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemRatingDisplayDataProvider))]
    class ItemRatingDisplayDataProvider : IItemRatingDisplayDataProvider
    {
        /// <summary>
        /// Built from DiplayDataList at the end of the constructor and keyed by each entry's
        /// Rating, so each rating may appear in the list only once.
        /// </summary>
        private readonly ImmutableDictionary<ItemRating, ItemRatingDisplayData> mItemRatingDisplayDataMap;
        /// <summary>
        /// Each geometry is stored exactly as the resources provider returned it for its ID, and is
        /// used only to build the entries below.
        /// </summary>
        private readonly Geometry mOneStarIconGeometry, mTwoStarsIconGeometry, mThreeStarsIconGeometry, mFourStarsIconGeometry,
            mFiveStarsIconGeometry, mErrorFaceIconGeometry, mSadFaceIconGeometry, mDontCareFaceIconGeometry, mSmileyFaceIconGeometry,
            mHappierFaceIconGeometry, mThumbsUpIconGeometry, mThumbsDownIconGeometry, mOneDownArrowIconGeometry, 
            mTwoDownArrowsIconGeometry, mThreeDownArrowsIconGeometry, mXIconGeometry, mMedalIconGeometry, mDiamondIconGeometry,
            mCrownIconGeometry, mCheckMarkIconGeometry;
        /// <summary>
        /// The five background colors are reused across entries. In the table below, the first
        /// fifteen ratings cycle red, purple, yellow, blue, green in that order.
        /// </summary>
        private readonly Color mRedBackgroundColor, mGreenBackgroundColor, mBlueBackgroundColor, mPurpleBackgroundColor, 
            mYellowBackgroundColor;

        /// <summary>
        /// Entries keep the order in which the constructor creates them, which is not the order of
        /// the geometry fields; for example, ThumsbUp comes after ThreeDownArrows.
        /// </summary>
        public IReadOnlyList<ItemRatingDisplayData> DiplayDataList { get; private set; }

        [ImportingConstructor]
        public ItemRatingDisplayDataProvider(IApplicationResourcesProvider appResourcesProvider)
        {
            mOneStarIconGeometry = appResourcesProvider.TryGetIconByID("OneStarFileRatingGeometry");
            mTwoStarsIconGeometry = appResourcesProvider.TryGetIconByID("TwoStarsFileRatingGeometry");
            mThreeStarsIconGeometry = appResourcesProvider.TryGetIconByID("ThreeStarsFileRatingGeometry");
            mFourStarsIconGeometry = appResourcesProvider.TryGetIconByID("FourStarsFileRatingGeometry");
            mFiveStarsIconGeometry = appResourcesProvider.TryGetIconByID("FiveStarsFileRatingGeometry");
            mErrorFaceIconGeometry = appResourcesProvider.TryGetIconByID("ErrorFaceFileRatingGeometry");
            mSadFaceIconGeometry = appResourcesProvider.TryGetIconByID("SadFaceFileRatingGeometry");
            mDontCareFaceIconGeometry = appResourcesProvider.TryGetIconByID("DontCareFaceFileRatingGeometry");
            mSmileyFaceIconGeometry = appResourcesProvider.TryGetIconByID("SmileyFaceFileRatingGeometry");
            mHappierFaceIconGeometry = appResourcesProvider.TryGetIconByID("HappierFaceFileRatingGeometry");
            mThumbsUpIconGeometry = appResourcesProvider.TryGetIconByID("ThumbsUpFileRatingGeometry");
            mThumbsDownIconGeometry = appResourcesProvider.TryGetIconByID("ThumbsDownFileRatingGeometry");
            mOneDownArrowIconGeometry = appResourcesProvider.TryGetIconByID("OneDownArrowFileRatingGeometry");
            mTwoDownArrowsIconGeometry = appResourcesProvider.TryGetIconByID("TwoDownArrowsFileRatingGeometry");
            mThreeDownArrowsIconGeometry = appResourcesProvider.TryGetIconByID("ThreeDownArrowsFileRatingGeometry");
            mXIconGeometry = appResourcesProvider.TryGetIconByID("XFileRatingGeometry");
            mMedalIconGeometry = appResourcesProvider.TryGetIconByID("MedalFileRatingGeometry");
            mDiamondIconGeometry = appResourcesProvider.TryGetIconByID("DiamondFileRatingGeometry");
            mCrownIconGeometry = appResourcesProvider.TryGetIconByID("CrownFileRatingGeometry");
            mCheckMarkIconGeometry = appResourcesProvider.TryGetIconByID("CheckMarkFileRatingGeometry");

            // Each color result is unwrapped with .Value at once, unlike the icon geometries,
            // which are kept as returned.
            mRedBackgroundColor = appResourcesProvider.TryGetColorByID("RedFileRatingBackgroundColor").Value;
            mGreenBackgroundColor = appResourcesProvider.TryGetColorByID("GreenFileRatingBackgroundColor").Value;
            mBlueBackgroundColor = appResourcesProvider.TryGetColorByID("BlueFileRatingBackgroundColor").Value;
            mPurpleBackgroundColor = appResourcesProvider.TryGetColorByID("PurpleFileRatingBackgroundColor").Value;
            mYellowBackgroundColor = appResourcesProvider.TryGetColorByID("YellowFileRatingBackgroundColor").Value;

            // The last argument rises by 50 per entry, from 50 for OneStar to 1000 for CheckMark.
            // X breaks the color cycle with red, and the last four entries all use green. A rating
            // with no entry here makes GetIconData throw for it.
            DiplayDataList = ImmutableArray.Create(
                new ItemRatingDisplayData(ItemRating.OneStar, mOneStarIconGeometry, Colors.White, mRedBackgroundColor, 50),
                new ItemRatingDisplayData(ItemRating.TwoStars, mTwoStarsIconGeometry, Colors.White, mPurpleBackgroundColor, 100),
                new ItemRatingDisplayData(ItemRating.ThreeStars, mThreeStarsIconGeometry, Colors.White, mYellowBackgroundColor, 150),
                new ItemRatingDisplayData(ItemRating.FourStars, mFourStarsIconGeometry, Colors.White, mBlueBackgroundColor, 200),
                new ItemRatingDisplayData(ItemRating.FiveStars, mFiveStarsIconGeometry, Colors.White, mGreenBackgroundColor, 250),
                new ItemRatingDisplayData(ItemRating.ErrorFace, mErrorFaceIconGeometry, Colors.White, mRedBackgroundColor, 300),
                new ItemRatingDisplayData(ItemRating.SadFace, mSadFaceIconGeometry, Colors.White, mPurpleBackgroundColor, 350),
                new ItemRatingDisplayData(ItemRating.DontCareFace, mDontCareFaceIconGeometry, Colors.White, mYellowBackgroundColor, 400),
                new ItemRatingDisplayData(ItemRating.SmileyFace, mSmileyFaceIconGeometry, Colors.White, mBlueBackgroundColor, 450),
                new ItemRatingDisplayData(ItemRating.HappierFace, mHappierFaceIconGeometry, Colors.White, mGreenBackgroundColor, 500),
                new ItemRatingDisplayData(ItemRating.ThumbsDown, mThumbsDownIconGeometry, Colors.White, mRedBackgroundColor, 550),
                new ItemRatingDisplayData(ItemRating.OneDownArrow, mOneDownArrowIconGeometry, Colors.White, mPurpleBackgroundColor, 600),
                new ItemRatingDisplayData(ItemRating.TwoDownArrows, mTwoDownArrowsIconGeometry, Colors.White, mYellowBackgroundColor, 650),
                new ItemRatingDisplayData(ItemRating.ThreeDownArrows, mThreeDownArrowsIconGeometry, Colors.White, mBlueBackgroundColor, 700),
                new ItemRatingDisplayData(ItemRating.ThumsbUp, mThumbsUpIconGeometry, Colors.White, mGreenBackgroundColor, 750),
                new ItemRatingDisplayData(ItemRating.X, mXIconGeometry, Colors.White, mRedBackgroundColor, 800),
                new ItemRatingDisplayData(ItemRating.Medal, mMedalIconGeometry, Colors.White, mGreenBackgroundColor, 850),
                new ItemRatingDisplayData(ItemRating.Diamond, mDiamondIconGeometry, Colors.White, mGreenBackgroundColor, 900),
                new ItemRatingDisplayData(ItemRating.Crown, mCrownIconGeometry, Colors.White, mGreenBackgroundColor, 950),
                new ItemRatingDisplayData(ItemRating.CheckMark, mCheckMarkIconGeometry, Colors.White, mGreenBackgroundColor, 1000));
            // ToImmutableDictionary throws ArgumentException on a duplicate key, so a second entry
            // for an existing rating makes construction fail.
            mItemRatingDisplayDataMap = DiplayDataList.ToImmutableDictionary(d => d.Rating);
        }

        /// <summary>
        /// Returns the same entry object that DiplayDataList holds for the given rating.
        /// </summary>
        public ItemRatingDisplayData GetIconData(ItemRating rating)
        {
            // None has no entry in the table, so it is answered with null before the dictionary is
            // consulted, and callers must handle a null result.
            if (rating == ItemRating.None)
            {
                return null;
            }
            // The indexer throws KeyNotFoundException for any other rating that has no entry in
            // the table.
            return mItemRatingDisplayDataMap[rating];
        }
    }
}
