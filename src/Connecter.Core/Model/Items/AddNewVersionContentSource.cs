/*
 * Describes where the content of a new version comes from: nothing, the item itself, a file or a
 * version variant. The kinds that carry no data are shared static instances, and the factories
 * build instances for files and variants, setting only the matching property. The private
 * constructor means instances come only from these members.
 */
namespace Connecter.Model.Items
{
    using System;

    using Connecter.IO;
    using Connecter.Model.BusinessObjects;

    public class AddNewVersionContentSource
    {
        public static readonly AddNewVersionContentSource None = new AddNewVersionContentSource(
            AddNewVersionContentSourceType.None);

        public static readonly AddNewVersionContentSource Item = new AddNewVersionContentSource(
            AddNewVersionContentSourceType.Item);

        /// <summary>
        /// Assigned only by FromFile, and Variant only by FromVariant; for the other kinds both
        /// stay at their defaults.
        /// </summary>
        public Connecter.IO.FilePath FilePath { get; private set; }
        public BusinessObjects.IVersionVariant Variant { get; private set; }

        public AddNewVersionContentSourceType Type { get; private set; }
        public static AddNewVersionContentSource FromFile(FilePath filePath)
        {
            return new AddNewVersionContentSource(AddNewVersionContentSourceType.File) { FilePath = filePath };
        }

        public static AddNewVersionContentSource FromVariant(IVersionVariant variant)
        {
            return new AddNewVersionContentSource(AddNewVersionContentSourceType.Variant) { Variant = variant };
        }

        private AddNewVersionContentSource(AddNewVersionContentSourceType type)
        {
            this.Type = type;
        }
    }
}
