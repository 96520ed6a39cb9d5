/*
 * Carries the tag and items an untag action needs from the service into UntagItemsAction's
 * constructor.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.ItemsTagging
{
    /// <summary>
    /// Class UntagItemsActionParams
    /// </summary>
    internal class UntagItemsActionParams
    {
        public ITag Tag { get; private set; }

        public IEnumerable<IBaseItem> Items { get; private set; }

        public UntagItemsActionParams(ITag tag, IEnumerable<IBaseItem> items)
        {
            Tag = tag;
            // Stores the sequence as given; it is not copied or enumerated here.
            Items = items;
        }
    }
}
