/*
 * Loads item-type brushes and icon geometries from the running WPF application's resources once,
 * in the static constructor, and serves them by numeric item type id. The brush and geometry
 * arrays are parallel, ten slots each, so one id selects the matching colour and icon. Both
 * lookups are plain array indexing, and the enum overloads only cast to ushort and forward. A slot
 * holds null when `TryFindResource` finds no resource under that key or the resource is not of the
 * expected type, so callers can receive null.
 */
using System.Windows.Media;

namespace Connecter
{
    public static class ItemStylingProvider
    {
        /// <summary>
        /// Each brush is resolved once and reused for every lookup; it is null if the key is
        /// missing or the resource is not a Brush.
        /// </summary>
        private static readonly Brush mModelFiletypeBrush;
        private static readonly Brush mMaterialFiletypeBrush;
        private static readonly Brush mImageFileTypeBrush;
        private static readonly Brush mVideoFileTypeBrush;
        private static readonly Brush mOtherFiletypeBrush;
        private static readonly Brush mAudioFileTypeBrush;
        private static readonly Brush mBimFileTypeBrush;
        private static readonly Brush mCadFileTypeBrush;
        private static readonly Brush mScriptFileTypeBrush;


        /// <summary>
        /// Indexed by the numeric item type id; slot order must match mItemTypeGeometries so that
        /// one id gives a consistent brush and icon.
        /// </summary>
        private static readonly Brush[] mItemTypeBrushes;
        private static readonly Geometry[] mItemTypeGeometries;

        /// <summary>
        /// Runs once, before first use of any member, and reads `Application.Current`, so it needs
        /// a running WPF application; if that is null, the first call fails with a
        /// TypeInitializationException.
        /// </summary>
        static ItemStylingProvider()
        {
            mModelFiletypeBrush = System.Windows.Application.Current.TryFindResource("ModelFiletypeBrush") as System.Windows.Media.Brush;
            mMaterialFiletypeBrush = System.Windows.Application.Current.TryFindResource("MaterialFiletypeBrush") as System.Windows.Media.Brush;
            mImageFileTypeBrush = System.Windows.Application.Current.TryFindResource("ImageFiletypeBrush") as System.Windows.Media.Brush;
            mVideoFileTypeBrush = System.Windows.Application.Current.TryFindResource("VideoFileTypeBrush") as System.Windows.Media.Brush;
            mOtherFiletypeBrush = System.Windows.Application.Current.TryFindResource("OtherFiletypeBrush") as System.Windows.Media.Brush;
            mAudioFileTypeBrush = System.Windows.Application.Current.TryFindResource("AudioFiletypeBrush") as System.Windows.Media.Brush;
            mBimFileTypeBrush = System.Windows.Application.Current.TryFindResource("BimFiletypeBrush") as System.Windows.Media.Brush;
            mCadFileTypeBrush = System.Windows.Application.Current.TryFindResource("CadFiletypeBrush") as System.Windows.Media.Brush;
            mScriptFileTypeBrush = System.Windows.Application.Current.TryFindResource("ScriptFiletypeBrush") as System.Windows.Media.Brush;

            // A slot's position is the id it serves: id 5 gives mVideoFileTypeBrush, and both id 0
            // and id 4 give mOtherFiletypeBrush.
            mItemTypeBrushes = new System.Windows.Media.Brush[10]
            {
                mOtherFiletypeBrush,
                mModelFiletypeBrush,
                mMaterialFiletypeBrush,
                mImageFileTypeBrush,
                mOtherFiletypeBrush,
                mVideoFileTypeBrush,
                mAudioFileTypeBrush,
                mBimFileTypeBrush,
                mCadFileTypeBrush,
                mScriptFileTypeBrush
            };

            // Same ten positions as the brush array, with slots 0 and 4 both resolving the
            // "OtherItemTypeIconGeometry" resource.
            mItemTypeGeometries = new System.Windows.Media.Geometry[10]
            {
                System.Windows.Application.Current.TryFindResource("OtherItemTypeIconGeometry") as System.Windows.Media.Geometry,
                System.Windows.Application.Current.TryFindResource("ModelItemTypeIconGeometry") as System.Windows.Media.Geometry,
                System.Windows.Application.Current.TryFindResource("MaterialItemTypeIconGeometry") as System.Windows.Media.Geometry,
                System.Windows.Application.Current.TryFindResource("ImageItemTypeIcon") as System.Windows.Media.Geometry,
                System.Windows.Application.Current.TryFindResource("OtherItemTypeIconGeometry") as System.Windows.Media.Geometry,
                System.Windows.Application.Current.TryFindResource("VideoItemTypeIconGeometry") as System.Windows.Media.Geometry,
                System.Windows.Application.Current.TryFindResource("AudioItemTypeIconGeometry") as System.Windows.Media.Geometry,
                System.Windows.Application.Current.TryFindResource("BimItemTypeIconGeometry") as System.Windows.Media.Geometry,
                System.Windows.Application.Current.TryFindResource("CadItemTypeIconGeometry") as System.Windows.Media.Geometry,
                System.Windows.Application.Current.TryFindResource("ScriptItemTypeIconGeometry") as System.Windows.Media.Geometry
            };
        }

        /// <summary>
        /// No bounds check is made, so an id of 10 or more throws IndexOutOfRangeException.
        /// </summary>
        public static System.Windows.Media.Brush GetBrushForFileType(ushort itemTypeId) => mItemTypeBrushes[itemTypeId];
        /// <summary>
        /// The enum's underlying value becomes the array index directly.
        /// </summary>
        public static System.Windows.Media.Brush GetBrushForFileType(Connecter.Model.ItemTypeID itemTypeId) => GetBrushForFileType((ushort)itemTypeId);

        /// <summary>
        /// Same indexing and bounds rule as the brush lookup.
        /// </summary>
        public static System.Windows.Media.Geometry GetGeometryForFileType(ushort itemTypeId) => mItemTypeGeometries[itemTypeId];
        public static System.Windows.Media.Geometry GetGeometryForFileType(Connecter.Model.ItemTypeID itemTypeId) => GetGeometryForFileType((ushort)itemTypeId);
    }
}
