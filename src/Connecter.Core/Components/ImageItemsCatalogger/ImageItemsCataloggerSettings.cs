/*
 * Settings for cataloging image items: the repository mode, the image file extensions to include,
 * the keywords to ignore, and the separator and casing options that apply to names and tags.
 */
namespace Connecter.Components.ImageItemsCatalogger {
    using System.Collections.Generic;
    using System.Linq;

    using Connecter.Model;

    public class ImageItemsCataloggerSettings {

        private const string DefaultParentChildSeparator = "_";

        public UseRepositoriesOption RepositoryMode { get; set; }

        public FileFormatsSetting ImageExtensions { get; set; }

        /// <summary>
        /// Placed in Group2 with that group's ID and ordering priority, and shown as an editable
        /// text-entry list that cannot be collapsed.
        /// </summary>
        [DynamicAttributeDescriptor("Ignore Keywords", 2d, Group2.ID, null, Group2.OrderingPriority, GroupCollapseOptions.NotCollapsable, DynamicAttributeControlType.TextEntryList, "DefaultTagIconGeometry", "Enter keyword name", ParamUIMode.Update, null, null, null, 1f, null, false, false, null)]
        public IEnumerable<string> IgnoredTags { get; set; }

        public string ParentChildSeparator { get; set; }

        public bool UppercaseFirstLetterInTagNames { get; set; }

        public bool IgnoreWhitespaceInNames { get; set; }

        /// <summary>
        /// Leaves every property at its default: IgnoredTags, ImageExtensions and
        /// ParentChildSeparator stay null and both flags stay false.
        /// </summary>
        public ImageItemsCataloggerSettings() {
        }

        /// <summary>
        /// Fills in usable defaults: no ignored keywords, extensions derived from itemType, an
        /// underscore separator and first-letter uppercasing on, while IgnoreWhitespaceInNames
        /// stays false and RepositoryMode keeps its default value.
        /// </summary>
        public ImageItemsCataloggerSettings(ItemType itemType) {
            this.IgnoredTags = Enumerable.Empty<string>();
            this.ImageExtensions = new FileFormatsSetting(itemType);
            this.ParentChildSeparator = DefaultParentChildSeparator;
            this.UppercaseFirstLetterInTagNames = true;
        }

        private static class Group1 {
            public const int ID = 1;
            public const string Name = null;
            public const double OrderingPriority = 1d;
        }

        private static class Group2 {
            public const int ID = 2;
            public const string Name = null;
            public const double OrderingPriority = 2d;
        }

    }

}
