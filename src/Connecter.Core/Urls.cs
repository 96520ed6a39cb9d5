using System;

namespace Connecter
{
    /// <summary>
    /// Fixed web addresses opened from the app. They are used as is and are not built from parts.
    /// </summary>
    public static class Urls
    {
        public const string SybeLio = "https://www.vendor.example";
        public const string SybeLioSignUp = "https://www.vendor.example/partner/ref/REFERRAL_ID";

        public const string ConnecterHome = "https://www.vendor.example/connecter";
        public const string ConnecterGuide = "https://www.vendor.example/connecter/guide/";
        public const string ConnecterDevelopmentBlog = "https://blog.product.example/";

        public const string InstructionalVideos = "https://www.youtube.com/channel/UCcy7T7EiVBo1-bm00LW1LIw";
        public const string MaxSmartMergeVideo = "https://www.youtube.com/watch?v=UVJDgXazgQU";
        public const string ShowFilesInSubfoldersVideo = "https://www.youtube.com/watch?v=GbflgKV_Dr0";
        public const string ItemFiltersVideo = "https://www.youtube.com/watch?v=6m6uk6JZKY8&list=PLjOj8wdu3KTeBMgRbDXJ5IZYUbY0VpDeo&index=5";
        public const string FilterByFileFormatVideo = "https://www.youtube.com/watch?v=5medpboi7NE";
        public const string FilterByMaxVersionandRendererVideo = "https://www.youtube.com/watch?v=cIpS3m3T7Sw";
        public const string ManageExternalFilesVideos = "https://www.youtube.com/watch?v=OdWmhLKtN6k&ab_channel=Connecter";

        public const string TeamworkWebPortal = "https://teamwork.product.example";
        public const string WebCatalogs = "https://webcatalogs.product.example";

        public const string ConnecterAppFeedbackForm = "https://www.vendor.example/connecter#feedback";
        public const string ConnecterServer = "https://www.vendor.example/connecter/server/";

        public const String FeedbackGuide = "https://paper.dropbox.com/doc/Feedback-tool--BtFHx1wNiZ2TeupkPk4lKBTvAQ-mgU3PeQXSQdyTmLPy0vhR";
        public const String CollectionsGuide = "https://paper.dropbox.com/doc/Collections--BtEO125EQ1H0j9YYgrZAKDvBAQ-BnPHjmmibuN8kZ8PQnGnM";
        public const String DynamicSubsetsGuide = "https://paper.dropbox.com/doc/Dynamic-Subsets--BtHxvNyceE0gQfe9YXy256DJAQ-xIUUnNZhHetC7gVPD7G39";
        public const String PreferencesGuide = "https://paper.dropbox.com/doc/Connecter-Preferences--BtHC87UVQMBI8fvpYIBa8I06Ag-8lToSG8RC0XiOxFwW5Gkn";
        public const String AssetTypesGuide = "https://paper.dropbox.com/doc/Asset-types-and-extensions--BtFbcLgMwCdBv8m1RP_8TebEAQ-myomco0VHfWW6aAB8p9XH";
        public const String CustomPropertiesGuide = "https://paper.dropbox.com/doc/Custom-Properties--BtEqC1EpxbCe2wlzZwf5BCH7AQ-CXh8uss2MnqjH0j432GFo";
        public const String GenerateCustomPreviewsGuide = "https://paper.dropbox.com/doc/Generate-Custom-Previews--BtGpXaN9GiVSbit4LAg5FlS0AQ-qEzqMGr46uNdGOKZu00B8";
        public const String WorkspacesGuide = "https://paper.dropbox.com/doc/Connecter-Workspaces--BtGw3iUfD8Hn8jFWWO1MGRnRAg-KcgzN9t2lyTBAia3B0oKK";
    }
}
