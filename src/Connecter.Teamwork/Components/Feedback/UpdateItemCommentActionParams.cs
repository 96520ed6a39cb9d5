/*
 * Carries the Guid of the item that owns the comment and the edited comment itself, both fixed at
 * construction by private setters.
 */
using Connecter.Model.BusinessObjects;
using System;

namespace Connecter.Components.Feedback
{
    internal class UpdateItemCommentActionParams
    {
        public Guid ItemGuid { get; private set; }
        public FeedbackComment Comment { get; private set; }

        public UpdateItemCommentActionParams(Guid itemGuid, FeedbackComment comment)
        {
            ItemGuid = itemGuid;
            Comment = comment;
        }
    }
}
