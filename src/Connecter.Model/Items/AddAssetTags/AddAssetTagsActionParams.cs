/*
 * Carries the tags and items handed to AddAssetTagsAction's constructor, with both values set once
 * here.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.AddAssetTags {
    internal class AddAssetTagsActionParams { 
        // PUBLIC PROPERTIES
        public IEnumerable<ITag> Tags { get; private set; }
        public IEnumerable<IBaseItem> Items { get; private set; }

        // CONSTRUCTORS
        public AddAssetTagsActionParams( IEnumerable<ITag> tags, IEnumerable<IBaseItem> items ) {
            this.Tags = tags;
            this.Items = items;
        }
    }
}
