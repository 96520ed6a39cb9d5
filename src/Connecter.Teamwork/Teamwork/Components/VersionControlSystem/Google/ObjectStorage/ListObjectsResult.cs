/*
 * A listing result in which HasItems treats a null or empty Items array as empty.
 */
using System.Linq;

namespace Connecter.Teamwork.Components.VersionControlSystem.Google.ObjectStorage
{
	internal class ListObjectsResult
	{
		public StoreObject[] Items { get; set; }
		public bool HasItems => Items != null && Items.Any();
	}
}
