/*
 * Static helpers that read, write and delete TagAttribute records through an ICommonDataProvider,
 * keyed by tag ID or tag GUID string plus an integer attribute key. Lookups pass either lambdas or
 * where-in expressions built by ExpressionsUtils to the provider's Find or FirstOrDefault. The
 * delete helpers look records up first, call Delete only when something matched, and return what
 * was removed. GUIDs are compared as strings produced by Guid.ToString.
 */
using System;
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;
using System.Linq;
using sybelio.Linq;


namespace Connecter.DataAccess
{
    public static class TagAttributesDataProviderCommonActions
    {
        public static TagAttribute FindAttribute(ICommonDataProvider<TagAttribute> provider, long tagID, int attributeKey)
        {
            // Returns null when no record has this tag ID and key.
            return provider.FirstOrDefault(a => a.TagID == tagID && a.Attribute == attributeKey);
        }

        public static IEnumerable<TagAttribute> FindAttributesByTagGuids(ICommonDataProvider<TagAttribute> provider, IEnumerable<Guid> tagGuids)
        {
            // TagGUID is compared as a string, so the GUIDs are converted before the IN-list
            // expression is built.
            var strGuids = tagGuids.Select(g => g.ToString()).ToArray();
            var findExpression = ExpressionsUtils.GetWhereInExpression<TagAttribute, string>(t => t.TagGUID, strGuids);
            return provider.Find(findExpression);
        }

        public static TagAttribute AddOrUpdateAttribute(ICommonDataProvider<TagAttribute> provider, ITag tag, int attributeKey, string value)
        {
            // Unlike FindAttribute, this matches by GUID string rather than tag ID.
            var tagAttribute = provider.FirstOrDefault(a => a.Attribute == attributeKey && a.TagGUID == tag.Guid.ToString());
            if (tagAttribute == null)
            {
                tagAttribute = TagAttribute.Create(tag, attributeKey);
                provider.Add(tagAttribute);
            }

            // The value is set after the optional Add, so new and existing records are handled the
            // same way.
            tagAttribute.Value = value;
            return tagAttribute;
        }

        public static IEnumerable<TagAttribute> DeleteTagsAttributes(ICommonDataProvider<TagAttribute> provider, ITag tag, int attributeKey)
        {
            // Matches are copied into a separate list, which is what gets returned.
            var removedTagAttributes = new List<TagAttribute>();

            var tagAttributes = provider.Find(a => a.TagID == tag.ID && a.Attribute == attributeKey);
            if (tagAttributes.Any())
            {
                removedTagAttributes.AddRange(tagAttributes);
                provider.Delete(tagAttributes);
            }

            return removedTagAttributes;
        }

        public static IEnumerable<TagAttribute> DeleteAttributesFromChildren(ICommonDataProvider<TagAttribute> provider, ITag tag, int attributeKey)
        {
            var removedTagAttributes = new List<TagAttribute>();
            // Builds an IN filter over the IDs from tag.Descendants().
            var findExpression = ExpressionsUtils.GetWhereInExpression<TagAttribute, long>(
                a => a.TagID, 
                tag.Descendants().Select(t => t.ID));

            // The attribute key is filtered on Find's result rather than inside the expression.
            // ToArray fixes the set, so Any and Delete see the same records.
            var tagAttributes = provider.Find(findExpression).Where(i => i.Attribute == attributeKey).ToArray();
            if (tagAttributes.Any())
            {
                removedTagAttributes.AddRange(tagAttributes);
                provider.Delete(tagAttributes);
            }

            return removedTagAttributes;
        }

        public static IEnumerable<TagAttribute> CleanupAttributes(ICommonDataProvider<TagAttribute> provider, Guid tagGuid)
        {
            // The GUID is converted once, outside the predicate.
            string strTagGuid = tagGuid.ToString();
            var tagAttributes = provider.Find(a => a.TagGUID == strTagGuid);

            if (tagAttributes.Any())
                provider.Delete(tagAttributes);

            return tagAttributes;
        }

        public static IEnumerable<TagAttribute> CleanupAttributes(ICommonDataProvider<TagAttribute> provider, IEnumerable<ITag> tags)
        {
            var removedTagAttributes = new List<TagAttribute>();

            // Each tag gets its own Find call and, when that finds anything, its own Delete call.
            foreach (var t in tags)
            {
                var tagAttributes = provider.Find(a => a.TagGUID == t.Guid.ToString());
                if (tagAttributes.Any())
                {
                    removedTagAttributes.AddRange(tagAttributes);
                    provider.Delete(tagAttributes);
                }
            }

            return removedTagAttributes;
        }
    }
}
