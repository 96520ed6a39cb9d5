/*
 * Keeps per-asset progress for a step and stores the list as JSON under one key in a data set.
 * Callers read the list, update entries such as the sent flag, then write the list back. Changes
 * to entries that were read persist only when the list is written again.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
	class ProcessedAssetData
	{
		public static ProcessedAssetData ForAsset(IBaseItem asset, ImageFileContentLinks nativePreviewContentLinks)
		{
			// A new entry starts with the sent flag off and stores the asset id as a string.
			return new ProcessedAssetData(asset.Guid.ToString(), nativePreviewContentLinks, hasSentMessage: false);
		}

		public string AssetGuid { get; private set; }
		public ImageFileContentLinks NativePreviewContentLinks { get; private set; }
		public bool HasSentMessage { get; set; }

		public ProcessedAssetData(string assetGuid, ImageFileContentLinks nativePreviewContentLinks, bool hasSentMessage)
		{
			AssetGuid = assetGuid;
			NativePreviewContentLinks = nativePreviewContentLinks;
			HasSentMessage = hasSentMessage;
		}
	}

	static class SyncFromEventsStepDataSetExtensions
	{
		public static List<ProcessedAssetData> GetProcessedAssetDataList(this DataSet dataSet)
		{
			string jsonString = dataSet.TryGetString("ProcessedAssetDataList", string.Empty);
			// A missing key yields the empty default, so callers get an empty list instead of
			// null.
			if (jsonString.IsNullOrEmpty())
				return new List<ProcessedAssetData>();

			return JSONSerializer.Instance.DeserializeFromString<List<ProcessedAssetData>>(jsonString);
		}

		public static void SetProcessedAssetDataList(this DataSet dataSet, IReadOnlyList<ProcessedAssetData> dataList)
		{
			dataSet.SetString("ProcessedAssetDataList", JSONSerializer.Instance.SerializeToString(dataList));
		}

		public static void ClearProcessedAssetDataList(this DataSet dataSet)
		{
			dataSet.Remove("ProcessedAssetDataList");
		}
	}
}
