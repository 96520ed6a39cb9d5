/*
 * Holds the fixed texts shown as tooltips and panel titles in the user interface, as compile-time
 * constants. Top-level constants cover filtering, previews and asset panels. The nested classes
 * group texts for custom preview generation and for version control. Some strings contain \n line
 * breaks that split the tooltip over several lines, or \n\n for a blank line between paragraphs.
 * As with any const, a changed value reaches other assemblies only once they are rebuilt.
 */
namespace Connecter
{
	public static class TooltipMessages
	{
		public const string UseToFilterByFileTypes = "Use to filter the file types you need";
		/// <summary>
		/// The embedded line breaks put each mode on its own line, and the escaped quotes show the
		/// mode names in quotation marks.
		/// </summary>
		public const string IntersectTags = "Use this toggle to switch between the two modes:\n\"Show all\": Showing all assets in all selected tags.\n\"Show combined\": Showing only assets tagged with all selected tags.";
		/// <summary>
		/// The \n splits the text after "by", so "file format" appears on a second line.
		/// </summary>
		public const string FilterItemsByType = "Use the asset type dropdown to filter assets by\nfile format";
		public const string FilterItemsByMaxVersionAndRenderer = "Use the asset type dropdown to filter assets by\n3ds Max version or renderer";
		public const string ClickToShowFilesInSubfolders = "Click to show files in subfolders";
		public const string Open3dFileInConneter = "Use Space to open Interactive Preview";
		public const string ManageExternalFilesInConnecter = "Manage external files in Connecter(Ctrl + E) without opening the asset in 3ds Max";
		/// <summary>
		/// The \n\n pairs leave blank lines between the paragraphs of this tooltip.
		/// </summary>
		public const string DragAndDropMaxFile = "Just drag & drop in 3ds Max to start enjoying the\nstreamlined workflows of Connecter's Max integration.\n\nAlso works with materials(*.mat) assets.";
		/// <summary>
		/// From here on, the values are short titles for preview and metadata panels rather than
		/// full sentences.
		/// </summary>
		public const string MultiSelectionPreview = "Multi-selection Preview";
        public const string AssetMetadata = "Asset Metadata";
		public const string AssetPreview = "Asset Preview";
		public const string ExternalFiles = "External Files";
		public const string SubstanceMaterialParameters = "Substance Material Parameters";
		public const string InteractivePreview = "Interactive Preview";
		public const string MaterialLibraryPreviews = "Material Library Previews";
		public const string RevitFamilyTypesPreview = "Revit Family Types Preview";
		public const string RevitFamilyProperties = "Revit Family Properties";
		public const string ZipAsset = "Zip Content";
		public const string Stacks = "Stacks";
		public const string UnrealPackageAssets = "Unreal Package Assets";
		public const string PlayAnimation = "Play Animation";
		public const string StopAnimation = "Stop Animation";
		public const string ResetView = "Reset View";
		public const string SnapFilePreview = "Snap File Preview";

		/// <summary>
		/// Help texts for the custom preview generation screens: the queue, adding studios, getting
		/// studios and starting generation.
		/// </summary>
		public class GenerateCustomPreviews
		{
			public const string ActionsQueue = "Monitor the statuses of all preview generation processes added to the queue.";
			public const string AddNewStudio = "Add your custom studio scenes with specific asset preview setups.";
			public const string GetStudios = "Download studio scenes ready-to-use for great and hassle-free asset previews.";
			public const string GeneratePreviews = "Select one or multiple preview studios and click GENERATE to start the preview generation processes.";
		}

		/// <summary>
		/// Version control tooltips; several use typographic quotes (“ ”) or apostrophes (’), so
		/// text comparisons must match those characters exactly.
		/// </summary>
		public class VersionControl
		{
			public const string Locate = "Browse the asset in its folder in Connecter";
			public const string ClearQueue = "Remove all completed processes from the queue";
			public const string OpenVersionControlDetails = "Open the “Version Control Details” interface related to the selected process";
			public const string Review = "Download locally versioned content to review";
			public const string Rollback = "Rollback to a previous version by making its content the newest version";
			public const string UpdateToLatestVersionButton = "Replace the current local content with the latest versioned content";
			public const string AddToVersionControl = "Add the current local content as a new version";
			public const string RemoveFromVersionControl = "Remove the asset’s versioned content and metadata from the Version Control";
			/// <summary>
			/// Unlike the line above, this uses escaped ASCII double quotes around the interface
			/// name.
			/// </summary>
			public const string OpenSyncQueue = "Open the \"Sync Queue\" interface to monitor all version control processes";
            public const string VersionFeedback = "Version feedback";
        }
	}
}
