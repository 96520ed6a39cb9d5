namespace Connecter.ViewModels.ExternalFiles
{
	/// <summary>
	/// Provides a list of settings keys used for the external files plugin.
	/// </summary>
	internal static class ExternalFilesSettingsKeys
	{
		/// <summary>
		/// The saved directories used to find modified files in. (List&lt;DirectoryInfo&gt;)
		/// </summary>
		public const ushort DirectoriesForSearch = 1;

		/// <summary>
		/// Whether to search in subfolders. (bool)
		/// </summary>
		public const ushort SearchInSubfolders = 2;

		/// <summary>
		/// Whether to relink discovered files. (bool)
		/// </summary>
		public const ushort RelinkDiscoveredFiles = 3;

		/// <summary>
		/// Whether to use the first found path for relinking. (bool)
		/// </summary>
		public const ushort UseFirstFoundPaths = 4;

		/// <summary>
		/// The selected options for copying external files. (CopyExternalFilesOptions)
		/// </summary>
		public const ushort CopyExternalFilesOptions = 5;

		/// <summary>
		/// Whether to only search for missing files. (bool)
		/// </summary>
		public const ushort SearchMissingFilesOnly = 6;

		/// <summary>
		/// Whether to apply the changes to all file instances in project. (bool)
		/// </summary>
		public const ushort ApplyChangesToAllFileInstances = 7;

		/// <summary>
		/// The last used width of the MEF window. (double)
		/// </summary>
		public const ushort WindowWidth = 8;

		/// <summary>
		/// The last used height of the MEF window. (double)
		/// </summary>
		public const ushort WindowHeight = 9;

		/// <summary>
		/// The saved column widths of the MEF window. (double[])
		/// </summary>
		public const ushort MEFWindowSettings = 10;
	}
}
