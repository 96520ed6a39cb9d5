/*
 * Holds the tags that a tag context menu command acts on. The sequence is stored exactly as it was
 * passed, with no copy and no null check.
 */
using System.Collections.Generic;
using Connecter.Collections;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.UI;
using Connecter.UI.Tags;


namespace Connecter.Model
{
    public class TagsContextMenuCommandContext
    {
        public IEnumerable<ITag> Tags { get; private set; }

        public TagsContextMenuCommandContext(IEnumerable<ITag> tags)
        {
            Tags = tags;
        }
    }
}
