/*
 * Describes what a new version is added to: either an item on its own or a specific existing
 * version of that item. The private constructor means instances come only from the two factory
 * methods, each of which sets Type to match the fields it fills.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem
{
    using Connecter.Model.BusinessObjects;

    internal class AddNewVersionTarget
    {
        /// <summary>
        /// Leaves VersionDetails null; the cast throws InvalidCastException if the item is not a
        /// BaseItem, while a null item passes through as null.
        /// </summary>
        public static AddNewVersionTarget ForItem(IBaseItem item)
        {
            return new AddNewVersionTarget
            {
                Item = (BaseItem)item,
                Type = AddNewVersionTargetType.Item
            };
        }

        /// <summary>
        /// Same cast rule as ForItem, plus storing the version details.
        /// </summary>
        public static AddNewVersionTarget ForVersion(IBaseItem item, IVersionDetails versionDetails)
        {
            return new AddNewVersionTarget
            {
                Item = (BaseItem)item,
                VersionDetails = versionDetails,
                Type = AddNewVersionTargetType.Version
            };
        }

        private AddNewVersionTarget()
        {
        }

        public BaseItem Item { get; private set; }

        public IVersionDetails VersionDetails { get; private set; }

        public AddNewVersionTargetType Type { get; private set; }
    }
}
