/*
 * Builds ProgressError values for two cases: an unexpected exception during a sync step, and
 * errors while uploading an asset preview. Every factory method records one occurrence against the
 * given application GUID before returning the error.
 */
using Connecter.Components.WebCatalogsEventsDispatcher;
using System;
using System.Collections.Generic;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    static class ProgressErrorFactory
    {
        public static ProgressError ForUnexpectedError( StepType stepType, Exception ex, string applicationGuid )
        {
            // The step name comes from stepType, and the exception is wrapped as a single
            // ErrorInfo with the UnexpectedError code. No entity is attached.
            var result =
                new ProgressError( stepType.Name, 
                    new[] { ErrorInfo.ForException( ErrorCode.UnexpectedError, ex ) } );

            result.AddOccurence( applicationGuid );

            return result;
        }

        public static ProgressError WhenUploadingAssetPreview( Guid itemGuid, ErrorInfo error, string applicationGuid )
        {
            // Uses the fixed step name "UploadingAssetPreview" and identifies the failing item as
            // an "Asset" entity by its GUID string.
            var result =
                new ProgressError( "UploadingAssetPreview",
                    new EntityInfo( "Asset", itemGuid.ToString() ), 
                    new[] { error } );

            result.AddOccurence( applicationGuid );

            return result;
        }

        public static ProgressError WhenUploadingAssetPreview( 
            Guid itemGuid, IEnumerable<ErrorInfo> errors, string applicationGuid )
        {
            // Same as the single-error overload, except that the caller's error collection is
            // passed through as given.
            var result =
                new ProgressError( "UploadingAssetPreview",
                    new EntityInfo( "Asset", itemGuid.ToString() ),
                    errors );

            result.AddOccurence( applicationGuid );

            return result;
        }
    }
}
