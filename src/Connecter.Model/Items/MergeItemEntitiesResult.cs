/*
 * Holds the PreviewEntity sequence named as transfered previews, set as given by the constructor
 * and read-only to other classes through the private setter.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Model.Items
{
    public class MergeItemEntitiesResult 
    {
        public IEnumerable<PreviewEntity> TransferedPreviews { get; private set; }

        public MergeItemEntitiesResult(IEnumerable<PreviewEntity> transferedPreviews)
        {
            TransferedPreviews = transferedPreviews;
        }
    }
}
