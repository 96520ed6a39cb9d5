/*
 * Flat record of one material's index, name, material count and renderer name, written and read by
 * MaterialsSerializer.
 */
namespace Connecter.DataAccess.Cache.Serialization
{
	internal class MaxMaterialSerializationInfo
	{
		#region Properties

		public int Index { get; set; }

		public string Name { get; set; }

		public int MaterialsCount { get; set; }

		public string RendererUsedForPreviews { get; set; }

		#endregion

		#region Initialization
		
		/// <summary>
		/// Lets instances be created without arguments and filled one property at a time.
		/// </summary>
		public MaxMaterialSerializationInfo()
		{
		}

		public MaxMaterialSerializationInfo(int index, string name, int materialsCount, string rendererUsedForPreviews)
		{
			Index = index;
			Name = name;
			MaterialsCount = materialsCount;
			RendererUsedForPreviews = rendererUsedForPreviews;
		}

		#endregion
	}
}
