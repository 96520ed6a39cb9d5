/*
 * Turns the result of uploading an item's previews into ItemPreviewsData. The native preview
 * becomes a NativePreviewData built from its content links, or NativePreviewData.None when there
 * is no native result or it was skipped. Each custom preview upload result becomes a
 * CustomPreviewData that keeps its preview and content links.
 */
using System.Collections.Generic;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    static class ItemPreviewsDataFactory
    {
        public static ItemPreviewsData FromUploadResult(
            ItemPreviewsUploadResult previewsUploadResult )
        {
            // The native part and the custom part are read independently from the same upload
            // result, so either can be empty without affecting the other.
            var nativePreviewData = GetNativePreviewData( previewsUploadResult );
            var customPreviewDataList = GetCustomPreviewsDataList( previewsUploadResult );

            return new ItemPreviewsData( nativePreviewData, customPreviewDataList );
        }

        static NativePreviewData GetNativePreviewData( ItemPreviewsUploadResult previewsUploadResult )
        {
            var nativePreviewUploadResult = previewsUploadResult.NativePreviewUploadResult;

            // A missing or skipped native upload maps to the None value instead of a preview built
            // from content links.
            if( nativePreviewUploadResult == null || nativePreviewUploadResult.WasSkipped )
                return NativePreviewData.None;

            return new NativePreviewData
            (
                nativePreviewUploadResult.ContentLinks
            );
        }

        static IEnumerable<CustomPreviewData> GetCustomPreviewsDataList( ItemPreviewsUploadResult previewsUploadResult )
        {
            // Results are gathered into a list with one entry per custom upload result, in source
            // order. No custom results gives an empty list, not null.
            var result = new List<CustomPreviewData>();

            foreach( var customPreviewUploadResult in previewsUploadResult.CustomPreviewsUploadResults )
            {
                result.Add( new CustomPreviewData
                    (
                        customPreviewUploadResult.Preview,
                        customPreviewUploadResult.ContentLinks
                    )
                );
            }

            return result;
        }
    }
}
