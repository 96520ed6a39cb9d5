namespace Connecter.Model.Items
{
    using Connecter.IO;
    using Connecter.Model.BusinessObjects;

    /// <summary>
    /// An item, the version the new variant is added to, and the source of the variant's content.
    /// </summary>
    public class ItemNewVariantContentSourcePair : NewVersionOrVariantContentSourcePairBase
    {
        public IVersionDetails Version { get; private set; }

        public static ItemNewVariantContentSourcePair WithFileAsContentSource(IBaseItem item, IVersionDetails version, FilePath filePath)
        {
            return new ItemNewVariantContentSourcePair(item, version, AddNewVersionContentSource.FromFile(filePath));
        }

        public ItemNewVariantContentSourcePair(IBaseItem item, IVersionDetails version, AddNewVersionContentSource contentSource)
            : base(item, contentSource)
        {
            Version = version;
        }
    }
}
