/*
 * Carries the tags for ChangeTagsIconViewAction; the single-tag constructor wraps one tag in a
 * one-element array, so the action always receives a sequence.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.Tags
{
    internal class ChangeTagsIconViewActionParams
    {
        public IEnumerable<ITag> Tags { get; private set; }

        public ChangeTagsIconViewActionParams(ITag tag)
            : this(new[] { tag })
        {
        }

        public ChangeTagsIconViewActionParams(IEnumerable<ITag> tags)
        {
            Tags = tags;
        }
    }
}
