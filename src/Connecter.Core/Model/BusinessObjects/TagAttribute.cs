/*
 * Builds attribute records that tie an integer key and a string value to a tag, through static
 * factories for either an ITag or a TagEntity. The constructor is private and TagID, TagGUID and
 * Attribute have private setters, so only the factories and CloneFor set those fields. Value and
 * UserID stay writable.
 */
namespace Connecter.Model.BusinessObjects
{
    public class TagAttribute
    {
        public static TagAttribute Create(ITag tag, int attributeKey)
        {
            return new TagAttribute
            {
                Attribute = attributeKey,
                TagID = tag.ID,
                TagGUID = tag.Guid.ToString()
            };
        }

        public static TagAttribute DoubleAttribute(ITag tag, int attributeKey, double value)
        {
            TagAttribute tagAttribute = Create(tag, attributeKey);
            // double.ToString() formats with the current culture, so 1.5 can be stored as "1,5".
            tagAttribute.Value = value.ToString();
            return tagAttribute;
        }

        public static TagAttribute Create(TagEntity tag, int attributeKey)
        {
            return new TagAttribute
            {
                Attribute = attributeKey,
                TagID = tag.ID,
                TagGUID = tag.Guid
            };
        }

        public static TagAttribute DoubleAttribute(TagEntity tag, int attributeKey, double value)
        {
            TagAttribute tagAttribute = Create(tag, attributeKey);
            tagAttribute.Value = value.ToString();
            return tagAttribute;
        }

        public long ID { get; private set; }
        public long UserID { get; set; }
        public long TagID { get; private set; }
        public string TagGUID { get; private set; }
        public int Attribute { get; private set; }
        public string Value { get; set; }

        private TagAttribute() { }

        public TagAttribute CloneFor(TagEntity entity)
        {
            // TagGUID, Value and Attribute are copied from this record and TagID comes from the
            // given entity. ID and UserID are not set, so they stay at 0.
            return new TagAttribute
            {
                TagID = entity.ID,
                TagGUID = this.TagGUID,
                Value = this.Value,
                Attribute = this.Attribute
            };
        }
    }
}
