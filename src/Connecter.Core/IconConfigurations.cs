/*
 * Holds fixed IconConfiguration values for file-type filters and a few preview actions as static
 * readonly fields, all assigned in one static constructor. The runtime runs that constructor
 * before any field is first read, so no field is seen unassigned and the assignment order need not
 * match the declaration order. File-type icons carry an explicit width, height and canvas offsets.
 * The action icons use WithDynamicWidth, which leaves the width as NaN and the offsets at zero.
 */
namespace Connecter
{
    public static class IconConfigurations
    {
        public static readonly IconConfiguration ModelFileType;
        public static readonly IconConfiguration MaterialFileType;
        public static readonly IconConfiguration ImageFileType;
        public static readonly IconConfiguration VideoFileType;
        public static readonly IconConfiguration OtherFileType;
        public static readonly IconConfiguration AudioFileType;
        public static readonly IconConfiguration BimFileType;
        public static readonly IconConfiguration CadFileType;
        public static readonly IconConfiguration ScriptFileType;
        public static readonly IconConfiguration TileImage;
        public static readonly IconConfiguration OpenVideoPlayer;
        public static readonly IconConfiguration AddCustomPreviews;
        public static readonly IconConfiguration InteractivePreview;

        static IconConfigurations()
        {
            // Image and video icons share the same width, height and offsets; the other, audio,
            // BIM, CAD and script icons share a second set.
            ImageFileType = new IconConfiguration("ImageFilesFilterIconGeometry", iconWidth: 24.853, iconHeight: 19.452, canvasTop: 2.774, canvasLeft: 0.073);
            MaterialFileType = new IconConfiguration("MaterialFilesFilterIconGeometry", iconWidth: 24.533, iconHeight: 24.532, canvasTop: 0.22, canvasLeft: 0.248);
            ModelFileType = new IconConfiguration("3DFilesFilterIconGeometry", iconWidth: 21.214, iconHeight: 24.905, canvasTop: 0.048, canvasLeft: 1.893);
            VideoFileType = new IconConfiguration("VideoFilesFilterIconGeometry", iconWidth: 24.853, iconHeight: 19.452, canvasTop: 2.774, canvasLeft: 0.073);
            OtherFileType = new IconConfiguration("OtherFilesFilterIconGeometry", iconWidth: 20.864, iconHeight: 24.158, canvasTop: 0.421, canvasLeft: 2.068);
            AudioFileType = new IconConfiguration("AudioItemTypeIconGeometry", iconWidth: 20.864, iconHeight: 24.158, canvasTop: 0.421, canvasLeft: 2.068);
            BimFileType = new IconConfiguration("BimItemTypeIconGeometry", iconWidth: 20.864, iconHeight: 24.158, canvasTop: 0.421, canvasLeft: 2.068);
            CadFileType = new IconConfiguration("CadItemTypeIconGeometry", iconWidth: 20.864, iconHeight: 24.158, canvasTop: 0.421, canvasLeft: 2.068);
            ScriptFileType = new IconConfiguration("ScriptItemTypeIconGeometry", iconWidth: 20.864, iconHeight: 24.158, canvasTop: 0.421, canvasLeft: 2.068);

            // Both constants are int and widen to double when passed as the height argument.
            const int iconDefaultHeight = 20;
            const int iconDefaultWidth = 30;
            TileImage = IconConfiguration.WithDynamicWidth("TileIconGeometry", iconDefaultHeight );
            OpenVideoPlayer = IconConfiguration.WithDynamicWidth("PlayHollowIconGeometry", iconDefaultHeight );
            AddCustomPreviews = IconConfiguration.WithDynamicWidth("PlusIconGeometry", iconDefaultHeight );
            // The width constant goes in as WithDynamicWidth's height argument, giving IconHeight
            // 30 and IconWidth NaN, while the three lines above get IconHeight 20.
            InteractivePreview = IconConfiguration.WithDynamicWidth("InteractivePreviewIconGeometry", iconDefaultWidth );
        }
    }
}
