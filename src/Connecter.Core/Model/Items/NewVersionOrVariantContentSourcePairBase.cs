namespace Connecter.Model.Items
{
    using Connecter.Model.BusinessObjects;

    /// <summary>
    /// An item and the source of the content of its new version or variant.
    /// </summary>
    public abstract class NewVersionOrVariantContentSourcePairBase
    {
        public IBaseItem Item { get; private set; }

        public AddNewVersionContentSource ContentSource { get; private set; }

        protected NewVersionOrVariantContentSourcePairBase(IBaseItem item, AddNewVersionContentSource contentSource)
        {
            Item = item;
            ContentSource = contentSource;
        }
    }
}
