/*
 * Mirrors a CachedFileFormatData as a plain settable object: the version is copied and the file
 * identity goes through FileIdentityDTO both ways, with CachedFileFormatData.WithVersion
 * rebuilding the model.
 */
using System;
using sybelio.IO;
using Connecter.Model;

namespace Connecter.DataAccess.Cache
{
	internal class CachedFileFormatDataDTO
	{
		#region Factory

		public static CachedFileFormatDataDTO FromFileFormatData(CachedFileFormatData data)
		{
			return new CachedFileFormatDataDTO()
			{
				Version = data.Version,
				FileIdentity = FileIdentityDTO.FromFileIdentity(data.FileIdentity)
			};
		}

		#endregion

		#region Properties

		public string Version { get; set; }

		public FileIdentityDTO FileIdentity { get; set; }

		#endregion

		#region Methods
		
		public CachedFileFormatData ToCachedFileFormatData()
		{
			return CachedFileFormatData.WithVersion(Version, FileIdentity.ToFileIdentity());
		}

		#endregion
	}
}
