/*
 * Defines permission identifiers as GUID strings, grouped by the object they govern: items,
 * repositories and tags. Item permissions for preview generation, custom properties, feedback and
 * version control sit in nested static classes, so callers name them together with the group, as
 * in ItemPermissions.Feedback.AddComments. Every value is a const, so it is copied into the
 * assemblies that use it at build time, and changing one means rebuilding those assemblies too.
 */
namespace Connecter.Model
{
    /// <summary>
    /// Covers item-level operations: renaming, relocating or deleting the file, merging and
    /// uncataloguing items, managing custom previews, tagging, rating, and editing descriptions.
    /// </summary>
    public static class ItemPermissions
    {
        public const string RenameItemInFS = "45954733-75b7-4494-a1b9-c9e3ce6cd53e";
        public const string UncatalogueItems = "aa985314-3149-4784-b364-9819be884c00";
        public const string MergeItems = "5d710e83-6ecd-4619-89ed-72f1270eaca4";
        public const string RelocateItem = "5d710e83-6ecd-4619-89ed-72f1270eaca4";
        public const string DeleteItemInFS = "7a8fb4d0-0b23-4614-970e-bf4f4b3502de";
        public const string AddCustomPreviews = "8d0cd632-52f4-4223-ad2f-20ea8882c255";
        public const string RemoveCustomPreviews = "da40439d-cc80-4273-bf95-24834480ecd3";
        public const string ReorderCustomPreviews = "94eba9bc-55d0-45c5-add3-e404460cc83c";
        public const string AddItemsToTag = "37210117-f7f7-4312-99cc-422a4ead4ab4";
        public const string RemoveItemsFromTag = "f162d8e9-fb4d-4fe8-b0ee-8b03b9931514";
        public const string RateItems = "65023951-bf4f-40fc-a056-8ce36248994f";
        public const string UpdateDescription = "7108dcfd-b2f1-4920-a0e4-23ddd9e644e6";

        /// <summary>
        /// Covers generating previews and managing preview studios and their folder.
        /// </summary>
        public static class GenerateCustomPreviews
        {
            public const string GeneratePreviews = "67b66fb9-e50c-4f7b-8758-cfb4edb09733";
            public const string AddAndManagePreviewStudios = "a5073a98-d5df-4b76-94c2-8353d4c96f98";
            public const string ManagePreviewStudiosFolder = "5ef85208-1b56-4284-87d3-0850227d9a90";
        }

        /// <summary>
        /// Separates managing the definitions themselves from setting property values on items.
        /// </summary>
        public static class CustomProperties
        {
            public const string ManageDefinitions = "efe388e5-097f-4562-b654-112e0f2b8f23";
            public const string ManageItemProperties = "038d97d2-f098-489d-a50a-5b545e151fb9";
        }

        /// <summary>
        /// Covers adding comments and replies, changing a comment's status, and adding or removing
        /// feedback contexts.
        /// </summary>
        public static class Feedback
        {
            public const string AddComments = "1b263931-4997-4bd9-8633-6174e8bd1dfb";
            public const string AddReplies = "f3325911-041e-472e-b441-8166e688a986";
            public const string ChangeCommentStatus = "4f7ccd2e-7ef2-4265-bf91-ac3e9db5982e";
            public const string AddRemoveFeedbackContexts = "d56b9007-b98b-4b0a-b8df-aeedd45a2f68";
        }

        /// <summary>
        /// Covers adding versions, updating to the latest version, removing items from version
        /// control, reviewing, rolling back, changing workflow status and commenting.
        /// </summary>
        public static class VersionControl
        {
            public const string AddItemVersion = "7d02c4cb-f58d-457c-a485-77e62332210a";
            public const string updateToLatestVersion = "52c4c8a5-819c-47c8-8727-a5b39d9a2b91";
            public const string RemoveFromVersionControl = "3f67eeb1-4862-4f3e-8e72-559e52017b2b";
            public const string ReviewVersion = "a56b086c-7441-431c-b79a-5808971d8d99";
            public const string RollbackToVersion = "050c7c8f-6053-406d-9c63-ec3d8257925e";
            public const string ChangeWorkflowStatus = "bbb9dfb5-51ea-4a94-b8b6-3e76f584b346";
            public const string Comment = "5088a850-799f-47ad-88db-e996c3f87fbc";
        }
    }

    /// <summary>
    /// Covers repository operations: adding roots, removing, renaming or relocating the folder,
    /// merging, and changing its colour.
    /// </summary>
    public static class RepositoryPermissions
    {
        public const string AddRootRepository = "b4f53ab6-040b-46e3-8e29-f9ae800204e1";
        public const string RemoveRepository = "0309b0fb-5fe6-49ec-a780-64450ffbb312";
        public const string RenameRepositoryInFS = "d84757b5-e9a0-47d3-a606-55d162d27524";
        public const string RelocateRepository = "7f48f65a-1a79-410c-8d81-4f8474c8239c";
        public const string MergeRepositories = "7f48f65a-1a79-410c-8d81-4f8474c8239c";
        public const string UpdateRepositoryColor = "b8e86f7d-23ba-4b05-8f5e-a26a8ed619c5";
    }

    /// <summary>
    /// Covers tag operations: adding root or child tags, deleting, renaming, and changing colour or
    /// icon.
    /// </summary>
    public static class TagPermissions
    {
        public const string AddTag = "37086e5c-a721-4e18-8641-71a68359a043";
        public const string DeleteTag = "10572539-a3ab-44c4-9e62-c97e822ca3a9";
        public const string AddChildTag = "4d85f975-0470-43d7-ba68-be2035783892";
        public const string RenamTag = "c20132f7-6279-4a36-986d-798676487b03";
        public const string UpdateTagColor = "0a131f51-4953-443a-b522-2ce051310214";
        public const string UpdateTagIcon = "e198d597-a969-4da0-b299-0eed72e9e7d1";
    }
}
