using System;

namespace Connecter.IO
{
	public interface IFileSystemWatcher
	{
		/// <summary>
		/// Gets the folder being watched.
		/// </summary>
		/// <value>
		/// The folder.
		/// </value>
		string Folder { get; }

		/// <summary>
		/// Gets the flag for watching from subfolders.
		/// </summary>
		/// <value>
		///   <c>true</c> if [include subfolders]; otherwise, <c>false</c>.
		/// </value>
		bool IncludeSubfolders { get; }

		/// <summary>
		/// Occurs when [item created].
		/// </summary>
		event FileSystemItemCreatedEventHandler ItemCreated;

		/// <summary>
		/// Occurs when [item deleted].
		/// </summary>
		event FileSystemItemDeletedEventHandler ItemDeleted;

		/// <summary>
		/// Occurs when [item changed].
		/// </summary>
		event FileSystemItemChangedEventHandler ItemChanged;

		/// <summary>
		/// Occurs when [error occured].
		/// </summary>
		event EventHandler ErrorOccured;

		/// <summary>
		/// Starts this instance.
		/// </summary>
		void Start();

		/// <summary>
		/// Declared here rather than inherited from IDisposable, so a using statement cannot take a
		/// variable of this type.
		/// </summary>
		void Dispose();
	}
}
