/*
 * Applies stored attributes, currently starred and hidden, to items, matching them by encoded full
 * path. Single-attribute methods switch on the attribute key and either set the item's flags
 * directly or call the item's Star, Unstar, Hide or Unhide methods with a transaction. The
 * collection overloads simply loop over those, and the bulk Update and RemoveFrom first build a
 * lookup so each item costs one path lookup. Items whose path has no attributes are left
 * untouched.
 */
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.BusinessObjects
{
    public static class ItemAttributesExtensions
    {
        public static IEnumerable<ItemAttribute> CloneForRepository(
            this IEnumerable<ItemAttribute> attributes, DirectoryPath repositoryPath)
        {

            // Select is lazy, so CloneForRepository runs for each element every time the returned
            // sequence is enumerated, not once here.
            return attributes.Select(a => a.CloneForRepository(repositoryPath));
        }

        /// <summary>
        /// Attributes are grouped into lists by FullPathEnc. Each item is looked up by its
        /// FilePath.FullPathEnc and gets every attribute in its list applied in order, so if one
        /// path has Starred set to true and then to false, the item ends unstarred.
        /// </summary>
        public static void Update(
            this IEnumerable<ItemAttribute> attributes, IEnumerable<BaseItem> items)
        {
            // convert to dictionary.

            var attributeDict = attributes.ToDictionaryOfList(a => a.FullPathEnc);

            // loop through Items and update if the key is found in the dictionary.

            List<ItemAttribute> attriList;
            foreach (var item in items)
            {
                attriList = null;
                if (attributeDict.TryGetValue(item.FilePath.FullPathEnc, out attriList))
                {
                    attriList.UpdateItem(item);
                }
            }
        }

        /// <summary>
        /// Only Starred and Hidden are handled; any other key leaves the item unchanged. This
        /// overload sets the properties directly, without a transaction.
        /// </summary>
        public static void UpdateItem(this ItemAttribute attribute, BaseItem item)
        {
            if (attribute.Attribute == ItemAttributeKeys.Starred)
            {
                item.IsStarred = Convert.ToBoolean(attribute.Value);
            }
            else if (attribute.Attribute == ItemAttributeKeys.Hidden)
            {
                item.IsHidden = Convert.ToBoolean(attribute.Value);
            }
        }

        /// <summary>
        /// Same key dispatch as above, but both true and false values lead to a call through the
        /// transaction rather than a plain property assignment.
        /// </summary>
        public static void UpdateItem(this ItemAttribute attribute, Model.ITransaction transaction, BaseItem item)
        {
            if (attribute.Attribute == ItemAttributeKeys.Starred)
            {
                var isStarred = Convert.ToBoolean(attribute.Value);
                if (isStarred)
                {
                    item.Star(transaction);
                }
                else
                {
                    item.Unstar(transaction);
                }
            }
            else if (attribute.Attribute == ItemAttributeKeys.Hidden)
            {
                var isHidden = Convert.ToBoolean(attribute.Value);
                if (isHidden)
                {
                    item.Hide(transaction);
                }
                else
                {
                    item.Unhide(transaction);
                }
            }
        }

        public static void UpdateItem(this IEnumerable<ItemAttribute> attributes, BaseItem item)
        {
            foreach (var a in attributes)
            {
                a.UpdateItem(item);
            }
        }

        /// <summary>
        /// Applies each attribute in order through the transactional overload.
        /// </summary>
        public static void UpdateItem(
            this IEnumerable<ItemAttribute> attributes, Model.ITransaction transaction, BaseItem item)
        {
            foreach (var a in attributes)
            {
                a.UpdateItem(transaction, item);
            }
        }

        /// <summary>
        /// The attribute's Value is ignored: removing an attribute always resets its matching flag
        /// to false.
        /// </summary>
        public static void RemoveFrom(this ItemAttribute attribute, BaseItem item)
        {
            if (attribute.Attribute == ItemAttributeKeys.Starred)
            {
                item.IsStarred = false;
            }
            else if (attribute.Attribute == ItemAttributeKeys.Hidden)
            {
                item.IsHidden = false;
            }
        }

        public static void RemoveFrom(
            this IEnumerable<ItemAttribute> attributes, BaseItem item)
        {
            foreach (var a in attributes)
            {
                a.RemoveFrom(item);
            }
        }

        /// <summary>
        /// Matches items to attributes by encoded path exactly as Update does, but clears the flags
        /// instead of applying values.
        /// </summary>
        public static void RemoveFrom(
            this IEnumerable<ItemAttribute> attributes, IEnumerable<BaseItem> items)
        {
            // convert to dictionary.

            var attributeDict = attributes.ToDictionaryOfList(a => a.FullPathEnc);

            // loop through Items and update if the key is found in the dictionary.

            List<ItemAttribute> attriList;
            foreach (var item in items)
            {
                attriList = null;
                if (attributeDict.TryGetValue(item.FilePath.FullPathEnc, out attriList))
                {
                    attriList.RemoveFrom(item);
                }
            }
        }

        /// <summary>
        /// Only flags that are set on item are copied. A false flag on item leaves other's state as
        /// it is, so this can add attributes but never remove them.
        /// </summary>
        public static void TransferAttributesFrom(this BaseItem item, Model.ITransaction transaction, BaseItem other)
        {
            if (item.IsHidden)
            {
                other.Hide(transaction);
            }

            if (item.IsStarred)
            {
                other.Star(transaction);
            }
        }


        /// <summary>
        /// Both calls run whatever the item's current state.
        /// </summary>
        public static void ClearAttributes(this BaseItem item, Model.ITransaction transaction)
        {
            item.Unhide(transaction);
            item.Unstar(transaction);
        }

    }
}
