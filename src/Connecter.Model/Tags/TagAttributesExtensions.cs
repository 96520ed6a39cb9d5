/*
 * Applies stored TagAttribute records to Tag objects or reverts them. Each record's Attribute key
 * selects one tag property: colour, icon or show-files-in-subtags. Other keys are ignored. The
 * bulk overloads group records by TagID and match them to tags by ID, so tags without records are
 * left alone and records whose TagID matches no tag are skipped.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Model.Tags {
    public static class TagAttributesExtensions {
        public static void UpdateTags(this IEnumerable<TagAttribute> attributes, IEnumerable<Tag> tags)
        {
            // Grouping by TagID needs only one lookup per tag. For example, records for tags 1, 1
            // and 2 give {1: [a, b], 2: [c]}, and a tag with ID 3 stays unchanged.
            var dict = attributes.ToDictionaryOfList(a => a.TagID);
            List<TagAttribute> value;
            foreach (var tag in tags) {
                value = null;
                if (dict.TryGetValue(tag.ID, out value)) {
                    value.UpdateTag(tag);
                }
            }
        }
        public static void UpdateTag(this TagAttribute attribute,Tag tag)
        {
            var value = attribute.Value;
            // The string Value is deserialized according to the key, so each key needs its own
            // deserializer.
            switch (attribute.Attribute)
            {
                case TagAttributeKeys.Color:
                    tag.ChangeColor(null, TagAttributesSerializer.DeserializeColor(value), false);
                    break;
                case TagAttributeKeys.Icon:
                    tag.ChangeIcon(null, TagAttributesSerializer.DeserializeIcon(value), false);
                    break;
                case TagAttributeKeys.ShowFilesInSubtags:
                    tag.SetShowFilesInSubtags(null, TagAttributesSerializer.DeserializeShowFilesInSubtags(value));
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Records are applied in sequence order, so if two of them share a key, the later one is
        /// what the tag keeps.
        /// </summary>
        public static void UpdateTag(this IEnumerable<TagAttribute> attributes, Tag tag) {
            foreach (var attribute in attributes) {
                attribute.UpdateTag(tag);
            }
        }
        /// <summary>
        /// Reverting clears colour and icon to null and resets show-files-in-subtags to
        /// ShowFilesInSubtagsData.Default; the record's Value is never read.
        /// </summary>
        public static void RemoveFrom(this TagAttribute attribute, Tag tag) {
            switch (attribute.Attribute)
            {
                case TagAttributeKeys.Color:
                    tag.ChangeColor(null, null, false);
                    break;
                case TagAttributeKeys.Icon:
                    tag.ChangeIcon(null, null, false);
                    break;
                case TagAttributeKeys.ShowFilesInSubtags:
                    tag.SetShowFilesInSubtags(null, ShowFilesInSubtagsData.Default);
                    break;
                default:
                    break;
            }
        }

        public static void RemoveFrom(this IEnumerable<TagAttribute> attributes, Tag tag) {
            foreach (var attribute in attributes) {
                attribute.RemoveFrom(tag);
            }
        }
        public static void RemoveFrom(this IEnumerable<TagAttribute> attributes, IEnumerable<Tag> tags)
        {
            // Uses the same TagID grouping as UpdateTags, so only tags that have records are
            // reverted.
            var dict = attributes.ToDictionaryOfList(a => a.TagID);
            List<TagAttribute> value;
            foreach (var tag in tags)
            {
                value = null;
                if (dict.TryGetValue(tag.ID, out value))
                {
                    value.RemoveFrom(tag);
                }
            }
        }
    }
}
