/*
 * Pairs an outgoing event object with an optional preview-upload result. Create wraps one such
 * pair in a one-element array and returns it as an IEnumerable, so a single result has the same
 * shape as a sequence of results.
 */
using System.Collections.Generic;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class EventMapResult
    {
        public static IEnumerable<EventMapResult> Create(object evnt, ItemPreviewsUploadResult? itemPreviewsUploadResult = null)
        {
            return new[] { new EventMapResult(evnt, itemPreviewsUploadResult) };
        }        
        
        public object Event { get; private set; }
        public ItemPreviewsUploadResult? ItemPreviewsUploadResult { get; private set; }
        public EventMapResult(object evnt, ItemPreviewsUploadResult? itemPreviewsUploadResult)
        {
            Event = evnt;
            ItemPreviewsUploadResult = itemPreviewsUploadResult;
        }
    }    
}
