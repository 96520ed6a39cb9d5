/*
 * Plain settable pairing of a SHA256Hash with a FileIdentityDTO, with one constructor that sets
 * both.
 */
using sybelio.IO;
using Connecter.Cryptography;

namespace Connecter.DataAccess.Cache
{
	internal class Sha256HashDTO
	{
		#region Properties

		public SHA256Hash Hash { get; set; }

		public FileIdentityDTO FileIdentity { get; set; }

		#endregion

		#region Initialization

		public Sha256HashDTO()
		{

		}

		public Sha256HashDTO(SHA256Hash hash, FileIdentityDTO fileIdentity)
		{
			Hash = hash;
			FileIdentity = fileIdentity;
		}
		#endregion
	}
}
