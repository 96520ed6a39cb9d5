/*
 * Holds the fixed texts for commands, menu entries and buttons, grouped by #region into file,
 * plugin, help, tree view, asset, folder, version control, collection, studio and custom property
 * sections. Every member is a const string, so its value is compiled into each caller, and another
 * assembly sees an edited text only after it is rebuilt. Many texts come in pairs: a mixed-case
 * text with an all-caps twin, or a single-asset text with a multiple-asset one. Callers pick the
 * member that fits their control and selection count.
 */
namespace Connecter
{
    /// <summary>
    /// Static and never instantiated; the nested UnrealEngine class keeps its texts under the path
    /// CommandNames.UnrealEngine.
    /// </summary>
    public static class CommandNames
    {
    #region File commands

        /// <summary>
        /// Each value is the shown text itself rather than a lookup key. Renaming a member keeps
        /// its text, while editing a value changes what every user of the constant shows or
        /// compares.
        /// </summary>
        public const string Open = "Open";
        public const string OpenWith = "Open With";
        public const string Cut = "Cut";
        public const string Copy = "Copy";
        public const string Paste = "Paste";
        public const string Hide = "Hide";
        public const string Unhide = "Unhide";
        public const string Star = "Star";
        public const string Unstar = "Unstar";
        public const string Remove = "Remove";
        public const string Rename = "Rename";
        public const string Delete = "Delete";
        public const string ChangeIcon = "Change Icon";
        public const string ChangeColor = "Change Color";

    #endregion

        /// <summary>
        /// These members sit outside any region. #region only groups lines for the editor and has
        /// no effect on compilation.
        /// </summary>
        public const string Refresh = "Refresh";
        public const string Preview = "Preview";
        public const string SelectAll = "Select All";
        public const string SelectNone = "Select None";
        /// <summary>
        /// Properties and ShowFileProperties both hold "Properties", so a comparison by value
        /// cannot tell the two commands apart.
        /// </summary>
        public const string Properties = "Properties";

    #region File Actions

        public const string ShowFileProperties = "Properties";
        public const string OpenInExplorer = "Open in Explorer";
        public const string CopyPath = "Copy Path";

        /// <summary>
        /// OpenFolder and CopyPathToClipboard use sentence case, unlike OpenInExplorer and CopyPath
        /// above. Casing is set per constant, not by any shared rule.
        /// </summary>
        public const string OpenFolder = "Open folder";
        public const string CopyPathToClipboard = "Copy path to clipboard";

    #endregion

    #region Plugin commands

        public const string Install = "Install";
        public const string Uninstall = "Uninstall";
        public const string Update = "Update";
        /// <summary>
        /// GenerateUppercase stands alone: no mixed-case "Generate" constant is declared in this
        /// class.
        /// </summary>
        public const string GenerateUppercase = "GENERATE";
        public const string GenerateInstallFile = "Generate install file";
        public const string ManualInstall = "Manual install";
        public const string AutomaticInstall = "Automatic install";
        public const string InstallNewVersion = "Install New Version";
        public const string ViewInstallations = "View installations";

    #endregion

        /// <summary>
        /// From here on, a name ending in Uppercase holds its partner's words in capitals, for
        /// example ApplyChanges "Apply Changes" and ApplyChangesUppercase "APPLY CHANGES". Editing
        /// one text leaves the other unchanged, so pairs must be kept in step by hand.
        /// </summary>
        public const string ApplyChanges = "Apply Changes";
        public const string ApplyChangesUppercase = "APPLY CHANGES";
        public const string Select = "Select";
        /// <summary>
        /// RemoveUppercase is the capitals form of Remove. Remove and RemoveMissingItem both hold
        /// "Remove", so these three values differ only in case or not at all.
        /// </summary>
        public const string RemoveUppercase = "REMOVE";
        public const string LocateUppercase = "LOCATE";
        public const string SettingsUppercase = "SETTINGS";
        public const string RemoveContext = "Remove Context";

    #region Help

        /// <summary>
        /// RateConnecter and AboutConnecter carry the application name inside the text itself
        /// rather than composing it at run time.
        /// </summary>
        public const string Guide = "Guide";
        public const string Videos = "Videos";
        public const string WhatsNew = "What's New";
        public const string ProblemReport = "Report a Problem";
        public const string SendFeedback = "Send Feedback";
        public const string RateConnecter = "Rate Connecter";
        public const string AboutConnecter = "About Connecter";
        public const string ResetTooltips = "Reset Tooltips";
        public const string Feedback = "Feedback";

    #endregion

    #region Tree View

        /// <summary>
        /// The tree view texts use sentence case, while most context-menu texts further down use
        /// title case.
        /// </summary>
        public const string CollapseAll = "Collapse all";
        public const string ExpandAll = "Expand all";

    #endregion

        /// <summary>
        /// These three sit between regions; the two all-caps members here have no mixed-case
        /// partner.
        /// </summary>
        public const string ExternalReferencesView = "External References View";
        public const string ResetToDetaultUppercase = "RESET TO DEFAULT";
        public const string QueueUppercaes = "QUEUE";

    #region Investigations

        /// <summary>
        /// Both investigation texts use sentence case, matching the tree view entries.
        /// </summary>
        public const string ReinstallPlugin = "Reinstall plugin";
        public const string ViewIntegrationVersion = "View integration version";

    #endregion

    #region Items

        /// <summary>
        /// The Items region opened above encloses the nested context-menu regions and the preview
        /// removal texts, up to its #endregion after DeletePreview.
        /// </summary>
        public const string TagAssets = "Tag assets";
        public const string UtagItems = "Untag assets";
        public const string AddPreviews = "Add previews";

    #region Items (Context menu - single)

        /// <summary>
        /// PreviewAsset is the single-selection text; PreviewAssets and PreviewSelection below are
        /// the texts for multiple selections.
        /// </summary>
        public const string PreviewAsset = "Preview Asset";

    #endregion

    #region Items (Context menu - multiple)

        /// <summary>
        /// Several members come in single and multiple forms, such as
        /// AddSingleCustomPreview/AddCustomPreviews and
        /// UpdateSingleNativePreview/UpdateMultipleNativePreviews, and the texts differ only by a
        /// plural ending.
        /// </summary>
        public const string PreviewAssets = "Preview Assets";
        public const string PreviewSelection = "Preview Selection";
        public const string LocateAsset = "Locate Asset";
        /// <summary>
        /// The member names and the shown verbs differ: CopyAssetTags shows "Copy Tags" and
        /// AddAssetTags shows "Paste Tags". Search by value when tracing a menu item back to its
        /// constant.
        /// </summary>
        public const string CopyAssetTags = "Copy Tags";
        public const string AddAssetTags = "Paste Tags";
        public const string ReplaceAssetTags = "Replace Tags";
        public const string AddCustomPreviews = "Add Custom Previews";
        public const string AddSingleCustomPreview = "Add Custom Preview";
        public const string GenerateCustomPreviews = "Generate Custom Previews";
        public const string CopyFullPath = "Copy Full Path";
        public const string RemoveSingleCustomPreviewTitle = "Remove Custom Preview";
        public const string RemoveMultipleCustomPreviewsTitle = "Remove Custom Previews";
        public const string RemoveAndDeleteSingleCustomPreviewTitle = "Delete Custom Preview";
        public const string RemoveAndDeleteMultipleCustomPreviewsTitle = "Delete Custom Previews";
        public const string InteractivePreview = "Interactive Preview";
        public const string PreviewPBRMaterial = "PBR Material Preview";
        public const string RelocateMissingAsset = "Relocate Missing File";
        public const string RemoveFileFromProduct = "Remove from Product";
        /// <summary>
        /// RemoveMissingItem shows "Remove", the same text as Remove near the top of the class.
        /// </summary>
        public const string RemoveMissingItem = "Remove";
        public const string BatchRenameAssets = "Batch Rename Assets";
        public const string DeleteItemAndPreviews = "Delete Asset and Previews";
        public const string DeleteMultipleItemAndPreviews = "Delete Assets and Previews";
        public const string OpenTileViewer = "Tile Image";
        public const string OpenVideoPlayer = "Play Video";
        public const string OpenAudioPlayer = "Play Audio";
        public const string CompareImages = "Compare Images";
        public const string ManageFilesUppercase = "MANAGE FILES";
        public const string OpenManageExternalFiles = "Manage External Files";
        /// <summary>
        /// Fullscreen has two texts, one for entering it and one for leaving it.
        /// </summary>
        public const string EnterFullscreenModeTitle = "Fullscreen";
        public const string ExitFullscreenModeTitle = "Exit Fullscreen";
        public const string IsolateView = "Isolate View";
        public const string RemoveFromIsolatedView = "Remove from View";
        public const string CopyConnecterPath = "Copy Connecter Path";
        public const string ExtractAssets = "Extract Assets";
        /// <summary>
        /// The three extract texts differ only by destination: a chosen folder, the asset's own
        /// folder, or a separate folder.
        /// </summary>
        public const string ExtractToFolder = "Extract to Folder";
        public const string ExtractAssetToSameFolder = "Extract to Same Folder";
        public const string ExtractAssetsToSeparateFolder = "Extract to a Separate Folder";
        public const string ZipAsset = "Zip Asset";
        public const string ZipSelection = "Zip Selection";
        public const string ExportPBRTextures = "Export PBR Textures";
        /// <summary>
        /// The Unreal Engine load and locate texts are not in this group; they live in the nested
        /// UnrealEngine class.
        /// </summary>
        public const string LoadFamilyInProject = "Load in Project";
        public const string ImportAssetInRevit = "Import Asset in Revit";
        public const string ConvertAssetsToFamily = "Convert Assets to Family";
        public const string UpdateSingleNativePreview = "Update Native Preview";
        public const string UpdateMultipleNativePreviews = "Update Native Previews";
        public const string GenerateSingleFamilyPreview = "Generate Family Preview";
        public const string GenerateMultipleFamilyPreview = "Generate Family Previews";
        public const string DeleteTag = "Delete Tag";
        public const string CreateNewSubtag = "Create New Subtag";
        public const string ApplyOnSubtags = "Apply on Subtags";
        public const string ShowFilesInSubtags = "Show Files in Subtags";
        public const string ExportTags = "Export Tags";

    #endregion

    #region Repositories (Context menu - single)

        /// <summary>
        /// RelocateRepository and RelocateMissingRepository show "Folder", not "Repository". Member
        /// names and shown wording use different terms in this region.
        /// </summary>
        public const string PasteFiles = "Paste Files";
        public const string PasteFolder = "Paste Folder";
        public const string CreateNewFolder = "Create New Folder";
        public const string RelocateRepository = "Relocate Folder";
        public const string RelocateMissingRepository = "Relocate Missing Folder";
        public const string ShowFilesInSubfolders = "Show Files in Subfolders";
        public const string ApplyOnSubfolders = "Apply on Subfolders";

    #endregion

    #region Material (Context menu - single)

        public const string DeleteMaterial = "Delete material";

    #endregion

        /// <summary>
        /// These preview texts still lie inside the Items region. RemovePreview and DeletePreview
        /// are singular, and RemovePreviews is a plural text in sentence case.
        /// </summary>
        public const string RemovePreviews = "Remove previews";
        public const string RemovePreview = "Remove Preview";
        public const string DeletePreview = "Delete Preview";

    #endregion

        /// <summary>
        /// VersionControlSyncQueue shows only "Sync Queue", without the "Version Control" words its
        /// neighbours carry.
        /// </summary>
        public const string VersionControlDetails = "Version Control Details";
        public const string VersionControlSyncQueue = "Sync Queue";
        public const string RemoveFromVersionControl = "Remove from Version Control";
        public const string SetupVersionControl = "Setup Version Control";
        public const string VersionControl = "Version Control";

    #region Version Control (Context menu - single)

        public const string UpdateToVersion = "Update to Version";
        public const string UpdateToLatestVersion = "Update to the Latest Version";
        public const string AddToVersionControl = "Add to Version Control";

    #endregion

        /// <summary>
        /// Each Uppercase member in this group repeats its partner's words in capitals.
        /// ViewVariants shows just "Variants".
        /// </summary>
        public const string Review = "Review";
        public const string AddAsNewVersion = "Add as New Version";
        public const string Rollback = "Rollback";
        public const string RollbackUppercase = "ROLLBACK";
        public const string Back = "Back";
        public const string BackUppercase = "BACK";
        public const string AddVersion = "Add Version";
        public const string AddVersionUppercase = "ADD VERSION";
        public const string AddVariant = "Add Variant";
        public const string AddVariantUppercase = "ADD VARIANT";
        public const string AddVariants = "Add Variants";
        public const string AddVariantsUppercase = "ADD VARIANTS";
        public const string RemoveVariant = "Remove Variant";
        public const string RemoveVariantUppercase = "REMOVE VARIANT";
        public const string DownloadForReview = "Download for Review";
        public const string Activity = "Activity";
        public const string Workflows = "Workflows";
        public const string ViewVariants = "Variants";

    #region Collections (Context menu - single)

        /// <summary>
        /// CreateCollection shows "New collection", so the member's verb and its shown text differ.
        /// </summary>
        public const string CreateCollection = "New collection";
        public const string RemoveCollectionFromGroup = "Remove from group";
        public const string Ungroup = "Ungroup";
        public const string UpdateFromCurrentState = "Update from current state";

    #endregion

        /// <summary>
        /// The studio texts exist only in all-caps form.
        /// </summary>
        public const string EditStudioUppercase = "EDIT STUDIO";
        public const string GetStudiosUppercase = "GET STUDIOS";
        public const string AddStudioUppercase = "ADD STUDIO";

    #region Custom Properties

        /// <summary>
        /// AddCustomProperties shows the singular "Add Custom Property", while
        /// RemoveCustomProperties stays plural.
        /// </summary>
        public const string AddCustomProperties = "Add Custom Property";
        public const string RemoveCustomProperties = "Remove Custom Properties";

    #endregion

        /// <summary>
        /// Nesting keeps these texts apart from similar ones above, such as LocateAsset. Callers
        /// reach them as CommandNames.UnrealEngine.AddAssetsToProject and so on.
        /// </summary>
        public static class UnrealEngine
        {
            public const string AddAssetsToProject = "Load in UE Project";
            public const string LocateAssetInEditor = "Locate Asset in UE Editor";
            public const string AddAssetsToActiveProjects = "Load in Opened UE Project";
        }
    }
}
