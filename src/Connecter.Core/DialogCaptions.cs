/*
 * Holds caption strings for dialog buttons and options as compile-time constants, grouped into
 * regions and nested classes by feature, such as version control, Unreal Engine, plugins, feedback
 * and preview studios. Several captions come in a normal and an Uppercase variant with the same
 * words, for places that show the text in capitals. Because these are const, their values are
 * copied into every assembly that references them, so after changing a value every consumer must
 * be rebuilt to pick up the new text. One helper method builds a caption from a name at runtime.
 */
namespace Connecter
{
	public static class DialogCaptions
	{
		#region General
		/// <summary>
		/// Undo and UndoUppercase carry the same word, once in normal case and once in capitals;
		/// keep such pairs in step when editing.
		/// </summary>
		public const string Undo = "Undo";
		public const string UndoUppercase = "UNDO";
		public const string Redo = "Redo";
		public const string SelectWorkspace = "SELECT WORKSPACE";
		public const string NeverAskAgain = "Never ask me again";
		public const string DontAskAgain = "Don't ask me again";
		public const string DontShowAgainOption = "Don't show again";
		public const string AlwaysDontShowAgain = "Always, don't show again";
        public const string NeverDontShowAgain = "Never, don't show again";

		//Actions
		public const string Add = "Add";
		public const string AddUppercase = "ADD";
		public const string OK = "OK";
		public const string Yes = "Yes";
		public const string No = "No";
		public const string Cancel = "Cancel";
		public const string CancelUppercase = "CANCEL";
		public const string GotIt = "Got it";
        public const string IGotIt = "I got it";
		public const string AutoSetup = "Auto setup";
		public const string ManualSetup = "Manual setup";
		public const string Stop = "Stop";
		public const string Exit = "Exit";
		public const string YesExtract = "Yes, Extract";
		/// <summary>
		/// DeleteRepositoriesFromFSMessageBuilder uses Delete as its default Yes caption, together
		/// with No, Cancel, SendToRecycleBin and OkProceed.
		/// </summary>
		public const string Delete = "Delete";	
		public const string Proceed = "Proceed";
		public const string OkProceed = "OK, Proceed";
		public const string Restart = "Restart";
		public const string DoNotRestart = "Do not restart";
		public const string ShowMore = "Show more";
		public const string Remove = "Remove";
		public const string OkDelete = "OK, delete";
		public const string YesRemove = "Yes, remove";
		public const string YesDelete = "Yes, Delete";
		public const string YesCopy = "Yes, Copy";
		public const string DontRemove = "Don't remove";
		public const string MergeFolder = "Merge folder";
		public const string SendToRecycleBin = "Send to recycle bin";
		public const string ContactOurSupport = "Contact Our Support";
		public const string GoToFolder = "Go to folder";
		public const string Override = "Override";
		public const string Continue = "Continue";
		public const string LogErrorsAndSendFeedback = "Log errors and send feedback";
		public const string ImageFiles = "Image files";
		public const string ExportUppercase = "EXPORT";
		public const string SelectProject = "Select project";
		public const string DontCopy = "Don't Copy";
		public const string CopyAndReplace = "Copy And Replace";
		public const string ApplyToAllFiles = "Apply to all files";
		public const string IncludeFilesFromSubfolders = "Include files from subfolders";
		public const string SelectContentFolder = "Select content folder";
		public const string SaveUppercase = "SAVE";
		public const string SeeDetails = "See details";
		public const string SeeDetailsUppercase = "SEE DETAILS";
		public const string LearnMore = "Learn more";
		public const string Close = "Close";
		public const string LetMeCheck = "Let me check!";
		public const string IgnoreAndClose = "Ignore and close";
		/// <summary>
		/// This string and ImNotInterested use a typographic apostrophe (’), not the ASCII one, so
		/// any code comparing caption text must use the same character.
		/// </summary>
		public const string OkIllWait = "OK, I’ll wait";
		public const string SelectFile = "Select file";
		public const string SelectFolder = "Select folder";
		public const string OpenTheQueue = "Open the Queue";
		public const string OKShowMeMore = "OK, Show me more";
		public const string ImNotInterested = "I’m not interestred";

		/// <summary>
		/// Formats the given name after the word "Dedicated"; for example, "Studio" becomes
		/// "Dedicated Studio". A null name gives "Dedicated " with nothing after the space.
		/// </summary>
		public static string DedicatedInstnceActionCaption(string name)
		{
			return string.Format("Dedicated {0}", name);
		}
		#endregion

		/// <summary>
		/// The nested classes are plain classes used only as namespaces for constants, reached as,
		/// for example, DialogCaptions.VersionControl.Rollback.
		/// </summary>
		public class VersionControl
		{
			public const string AddToVersionControl = "Add to Version Control";
            public const string AddNewVariant = "Add New Variant";
            public const string AddNewVariants = "Add Variants";
			public const string RollbackToVersion = "Rollback to Version";
			public const string Rollback = "Rollback";
		}

		#region UnrealEngine
		public class UnrealEngine
		{
            public const string SelectEngineVersion = "Select engine version";
			public const string InstallToAll = "Install to all";
		}
		#endregion

		#region Plugins
		/// <summary>
		/// Plugin captions, three of them in upper case as well.
		/// </summary>
		public class Plugins
		{	
			public const string SelectPlugin = "Select plugin";
			public const string SelectPluginUppercase = "SELECT PLUGIN";
			public const string ManagePluginsUppercase = "MANAGE PLUGINS";
			public const string InstallPluginUpperCase = "INSTALL PLUGIN";
			public const string UninstallPluginUpperCase = "UNINSTALL PLUGIN";
			public const string ViewPluginsUppercase = "VIEW PLUGINS";
			public const string EnterPluginName = "Enter plugin name";
			public const string PluginsTextUppercase = "PLUGINS";
			public const string AvailablePlugins = "Available plugins";
		}
		#endregion

		#region Feedback
		public class Feedback
		{
			public const string LeaveContext = "Leave Context";
			public const string OKCreateContext = "OK, Create Context";
			public const string BrowseToAddContext = "Browse to add Context";
		}
		#endregion

		#region Previews with studios
		public class PreviewsWithStudios
		{
			public const string OpenStudioFolder = "Open studio folder";
		}
		#endregion
	}
}
