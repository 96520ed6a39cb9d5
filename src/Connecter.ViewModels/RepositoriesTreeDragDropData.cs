/*
 * Holds the data object of a repository-tree drag along with whether the drop is valid and which
 * paths passed.
 */
using System.Collections.Generic;
using System.Windows;

namespace Connecter.ViewModels
{
	internal class RepositoriesTreeDragDropData
	{
		#region Data
		internal readonly DataObject Data;
		#endregion

		#region Properties
		internal readonly bool IsValid;
		internal readonly List<string> ValidPaths;
		#endregion

		#region Constructors
		internal RepositoriesTreeDragDropData( DataObject data, bool isValid, IEnumerable<string> validPaths )
		{
			Data = data;
			IsValid = isValid;
			// The paths are copied into a new list when the object is built.
			ValidPaths = new List<string>( validPaths );
		}
		#endregion
	}
}
