/*
 * Plain settable copy of RevitCachedFamilyDetails: FamilyDetails is carried over as is, the file
 * identity goes through FileIdentityDTO both ways, and ToFamilyDetails rebuilds the model through
 * WithFamilyDetails.
 */
using Connecter.Model;

namespace Connecter.DataAccess.Cache
{
	internal class RevitCachedFamilyDetailsDTO
	{
		#region Factory
		public static RevitCachedFamilyDetailsDTO FromFamilyDetails(RevitCachedFamilyDetails familyDetails)
		{
			return new RevitCachedFamilyDetailsDTO()
			{
				FamilyDetails = familyDetails.FamilyDetails,
				FileIdentity = FileIdentityDTO.FromFileIdentity(familyDetails.FileIdentity)
			};
		}

		#endregion

		#region Properties
		public RevitFamilyDetails FamilyDetails { get; set; }

		public FileIdentityDTO FileIdentity { get; set; }
		#endregion

		#region Methods
		public RevitCachedFamilyDetails ToFamilyDetails()
		{
			return RevitCachedFamilyDetails.WithFamilyDetails(FamilyDetails, FileIdentity.ToFileIdentity());
		}
		#endregion
	}
}
