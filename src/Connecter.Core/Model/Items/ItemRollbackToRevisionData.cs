namespace Connecter.Model.Items
{
    using Connecter.Model.BusinessObjects;

    /// <summary>
    /// An item and the version its content is rolled back to.
    /// </summary>
    public sealed class ItemRollbackToRevisionData
    {
        public IBaseItem Item { get; private set; }

        public IVersionDetails Version { get; private set; }

        public ItemRollbackToRevisionData(IBaseItem item, IVersionDetails version)
        {
            Item = item;
            Version = version;
        }
    }
}
