/*
 * Converts material infos to a string through JSONSerializer.Instance and back, keeping only
 * index, name, material count and renderer name; preview images are not in the string and are
 * reattached from thumbnail rows on the way back.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.Model;
using System;
using Connecter.IO;

namespace Connecter.DataAccess.Cache.Serialization
{
	internal static class MaterialsSerializer
	{
		public static string Serialize(IEnumerable<MaxMaterialInfo> materials)
		{
			var materialsInfoSer = materials.Select(m => new MaxMaterialSerializationInfo(m.Index, m.Name, m.MaterialsCount, m.RendererUsedForPreviews.Name)).ToArray();
			return JSONSerializer.Instance.SerializeToString(materialsInfoSer);
		}

		public static IEnumerable<MaxMaterialInfo> Deserialize(FilePath matFilePath, IEnumerable<MatMaterialPreviewThumbnail> previewThumbnails, string value)
		{
			var matInfosSer = JSONSerializer.Instance.DeserializeFromString<MaxMaterialSerializationInfo[]>(value);
			// Each material receives the thumbnails whose MaterialIndex equals its Index, decoded
			// with BitmapSourceFactory.FromBytes, and its renderer is looked up by stored name
			// with Renderers.TryGetRendererByName.
			return matInfosSer.Select(i => new MaxMaterialInfo(matFilePath, i.Index, i.Name, i.MaterialsCount, Renderers.TryGetRendererByName(i.RendererUsedForPreviews), previewThumbnails.Where(t => t.MaterialIndex == i.Index).Select(t => BitmapSourceFactory.FromBytes(t.Data)))).ToArray();
		}

	}
}
