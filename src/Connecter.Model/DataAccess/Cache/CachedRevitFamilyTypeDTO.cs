/*
 * Plain settable copy of a RevitFamilyData: FromFamilyData copies its parameters into a new array,
 * and ToFamilyData hands the name and that array back to the RevitFamilyData constructor.
 */
using System.Linq;
using Connecter.Model;

namespace Connecter.DataAccess.Cache
{
	internal class CachedRevitFamilyTypeDTO
	{
		#region Factory

		public static CachedRevitFamilyTypeDTO FromFamilyData(RevitFamilyData data)
		{
			return new CachedRevitFamilyTypeDTO()
			{
				Name = data.Name,
				Parameters = data.Parameters.ToArray(),
			};
		}
		#endregion

		#region Properties
		public string Name { get; set; }
		public RevitParameterInfo[] Parameters { get; set; }
		#endregion

		#region Methods

		public RevitFamilyData ToFamilyData()
		{
			return new RevitFamilyData(Name, Parameters);
		}

		#endregion
	}
}
