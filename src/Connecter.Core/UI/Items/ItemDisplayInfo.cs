/*
 * Holds the text shown for an item: a list of keywords plus property lines. Each property line is
 * stored as one preformatted string. Values and collections are set only at construction. The
 * sequences are stored as given and are not copied.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Connecter.UI.Items
{
    public class ItemPropertyDisplayInfo
    {
        public string Value { get; private set; }

        public static ItemPropertyDisplayInfo WithValue(string value)
            => new ItemPropertyDisplayInfo(value);

        /// <summary>
        /// Produces a label with nothing after it. Interpolating null yields an empty string, so
        /// "Size" becomes "Size: ".
        /// </summary>
        public static ItemPropertyDisplayInfo WithEmptyValue(string displayName)
            => new ItemPropertyDisplayInfo(displayName, null);

        /// <summary>
        /// Formats with string.Format; for example, "{0} of {1}" with 3 and 5 gives "3 of 5".
        /// </summary>
        public static ItemPropertyDisplayInfo CreateFormatted(string format, params object[] args)
            => WithValue(string.Format(format, args));

        private ItemPropertyDisplayInfo(string value)
        {
            Value = value;
        }

        /// <summary>
        /// Joins the name and value with a colon and space, for example "Size" and "12 MB" give
        /// "Size: 12 MB".
        /// </summary>
        public ItemPropertyDisplayInfo(string displayName, string value)
        {
            Value = $"{displayName}: {value}";
        }

        public override string ToString() => Value;
    }

    public class ItemDisplayInfo
    {
        public IEnumerable<string> Keywords { get; private set; }
        public IEnumerable<ItemPropertyDisplayInfo> Properties { get; private set; }

        /// <summary>
        /// One shared instance with no keywords and no properties, usable as a placeholder before
        /// real info arrives.
        /// </summary>
        public static readonly ItemDisplayInfo Empty =
            new ItemDisplayInfo(Enumerable.Empty<string>(), Enumerable.Empty<ItemPropertyDisplayInfo>());

        public ItemDisplayInfo(IEnumerable<ItemPropertyDisplayInfo> properties)
        {
            Properties = properties;
            // Keywords is set to an empty array rather than null, so callers can enumerate it
            // without checks.
            Keywords = ImmutableArray<string>.Empty;
        }

        public ItemDisplayInfo(IEnumerable<string> keywords, IEnumerable<ItemPropertyDisplayInfo> properties)
        {
            Keywords = keywords;
            Properties = properties;
        }
    }
}
