/*
 * Answers item-info requests by looking up an item by full path through the items manager and
 * packing its tags and description into a result with a status code. The service runs as a single
 * WCF instance, so one manager serves every call.
 */
using System;
using System.Linq;
using System.ServiceModel;

using Connecter.IPC.Api;

namespace Connecter.Model.MaxIntegration
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    class ConnecterApi : IConnecterApi
    {
        #region Fields

        /// <summary>
        /// Status code returned when the manager finds no item for the path; 0 means success.
        /// </summary>
        private const int ItemNotExistCode = 200;
        private const int SuccessCode = 0;

        private readonly IItemsManager mItemsManager;
        #endregion

        #region Constructors

        public ConnecterApi(IItemsManager itemsManager)
        {
            mItemsManager = itemsManager;
        }

        #endregion

        #region IConnecterApi

        public ItemInfoResult GetItemInfo(string itemFullPath)
        {
            var item = mItemsManager.GetItemFor(itemFullPath);
            if (item == null)
                return new ItemInfoResult(ItemNotExistCode);

            var categories = item.GetTags().Select(t => new CategoryInfo(t.Guid.ToString(), t.Name)).ToArray();

            // A null description is replaced with an empty string, so the description passed on is
            // never null.
            var itemInfo = new ItemInfo(itemFullPath,
                                        item.Description == null ? String.Empty : item.Description,
                                        categories);

            return new ItemInfoResult(SuccessCode, itemInfo);
        }

        #endregion
    }
}
