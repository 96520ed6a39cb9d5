/*
 * Reads a revision's JSON body as a FileContentChanged record. From it, one method returns the
 * content hash and the other returns the content location, converted to the storage provider's own
 * location type.
 */
using Connecter.Cryptography;
namespace Connecter.Teamwork.Components.VersionControlSystem
{
	internal static class RevisionsHelper
	{
		public static SHA256Hash GetFileSHA256HashFromRevision( Revision commit )
		{
			var changed = VcsJSONSerializer.Deserialize<FileContentChanged>( commit.JSONBody );
			return SHA256Hash.FromString( changed.ContentSHA256Hash );
		}

		public static FileContentLocation GetContentLocationFromRevision( IStorageProvider storageProvider, Revision commit )
		{
			var changed = VcsJSONSerializer.Deserialize<FileContentChanged>( commit.JSONBody );
			// The as-cast yields null if the provider's location type does not derive from
			// FileContentLocation.
			return VcsJSONSerializer.ChangeType( changed.ContentLocation, storageProvider.ContentLocationType ) as FileContentLocation;
		}
	}
}
