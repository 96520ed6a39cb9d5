/*
 * Plain settable copy of RevitCachedFamilyTypesData: FromFamilyData converts each family type
 * through CachedRevitFamilyTypeDTO and the identity through FileIdentityDTO, and ToFamilyTypesData
 * reverses both and rebuilds the model through WithFamilyTypes.
 */
using System.Linq;
using Connecter.Model;
using sybelio.IO;

namespace Connecter.DataAccess.Cache
{
	internal class CachedRevitFamilyTypesDataDTO
	{
		#region Factory

		public static CachedRevitFamilyTypesDataDTO FromFamilyData(RevitCachedFamilyTypesData data)
		{
			return new CachedRevitFamilyTypesDataDTO()
			{
				FileIdentity = FileIdentityDTO.FromFileIdentity(data.FileIdentity),
				FamilyTypes = data.FamilyTypes.Select(t => CachedRevitFamilyTypeDTO.FromFamilyData(t)).ToArray()
			};
		}
		#endregion

		#region Properties
		
		public CachedRevitFamilyTypeDTO[] FamilyTypes { get; set; }

		public FileIdentityDTO FileIdentity { get; set; }
		#endregion

		#region Methods

		public RevitCachedFamilyTypesData ToFamilyTypesData()
		{
			// FamilyTypes and FileIdentity must both be set; a null in either throws here.
			return RevitCachedFamilyTypesData.WithFamilyTypes(FamilyTypes.Select(t => t.ToFamilyData()).ToArray(), FileIdentity.ToFileIdentity());
		}

		#endregion
	}
}
