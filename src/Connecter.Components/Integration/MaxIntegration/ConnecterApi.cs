/*
 * Answers item-information requests over the IPC contract by looking the path up in the items
 * manager and packing its description and tags into an ItemInfo. An unknown path gets status 200
 * with no data, and a found item gets status 0.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Connecter.IPC.Api;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.Integration.MaxIntegration
{
    /// <summary>
    /// Single instance mode lets ConnecterApiHost give ServiceHost one prebuilt object, so every
    /// call shares mItemsManager.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal class ConnecterApi : IConnecterApi
    {
        private readonly IItemsManager mItemsManager;

        public ConnecterApi(IItemsManager itemsManager)
        {
            mItemsManager = itemsManager;
        }

        public ItemInfoResult GetItemInfo(string itemFullPath)
        {
            var item = mItemsManager.GetItemFor(itemFullPath);

            if (item == null)
                return new ItemInfoResult(200);

            var tags =
                item.GetTags().Select(t => new CategoryInfo(t.Guid.ToString(), t.Name))
                    .ToArray();

            // A null description becomes an empty string.
            var itemInfo = new ItemInfo(itemFullPath, item.Description ?? string.Empty, tags);

            return new ItemInfoResult(0, itemInfo);
        }
    }
}
