using System;

namespace Connecter
{
    /// <summary>
    /// A named, ordered group that menu entries and parameters are shown under. Two descriptions
    /// with the same ID and display name are the same group, so descriptions built separately for
    /// each item still gather those items in one group.
    /// </summary>
    public class GroupDescription : IEquatable<GroupDescription>
    {
        /// <summary>
        /// No group: callers fall back to another group when they get this one.
        /// </summary>
        public static readonly GroupDescription None = new GroupDescription(-1, string.Empty, 0, GroupCollapseOptions.NotCollapsable);

        /// <summary>
        /// Where plugins without a group of their own go; it sorts after every other group.
        /// </summary>
        public static readonly GroupDescription Other = new GroupDescription(Int32.MaxValue, "Other", Double.MaxValue, GroupCollapseOptions.NotCollapsable);

        public int ID { get; private set; }
        public string DisplayName { get; private set; }
        public double OrderingPriority { get; private set; }
        public GroupCollapseOptions CollapseOptons { get; private set; }

        public GroupDescription(int id, string displayName, double orderingPriority, GroupCollapseOptions collapseOptions)
        {
            ID = id;
            DisplayName = displayName ?? string.Empty;
            OrderingPriority = orderingPriority;
            CollapseOptons = collapseOptions;
        }

        /// <summary>
        /// An unnamed group whose ID is also its ordering priority.
        /// </summary>
        public GroupDescription(int id)
            : this(id, string.Empty, id, GroupCollapseOptions.NotCollapsable)
        {
        }

        public GroupDescription(int id, GroupCollapseOptions collapseOptions)
            : this(id, string.Empty, id, collapseOptions)
        {
        }

        public GroupDescription(int id, double orderingPriority)
            : this(id, string.Empty, orderingPriority, GroupCollapseOptions.NotCollapsable)
        {
        }

        public GroupDescription(string displayName, double orderingPriority)
            : this(0, displayName, orderingPriority, GroupCollapseOptions.NotCollapsable)
        {
        }

        public GroupDescription(string displayName, double orderingPriority, GroupCollapseOptions collapseOptions)
            : this(0, displayName, orderingPriority, collapseOptions)
        {
        }

        public bool Equals(GroupDescription other)
        {
            if (ReferenceEquals(other, null)) return false;
            return ID == other.ID && string.Equals(DisplayName, other.DisplayName, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GroupDescription);
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode() ^ DisplayName.GetHashCode();
        }

        public static bool operator ==(GroupDescription left, GroupDescription right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(GroupDescription left, GroupDescription right)
        {
            return !(left == right);
        }
    }

    public static class GroupDescriptionExtensions
    {
        public static bool IsNullOrNone(this GroupDescription group)
        {
            return group == null || group == GroupDescription.None;
        }
    }
}
