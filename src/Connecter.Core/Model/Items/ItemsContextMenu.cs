using System;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Repositories;
using Connecter.Services;
using Connecter.UI;
using Connecter.UI.Tags;

namespace Connecter.Model.Items
{
    /// <summary>
    /// Base class for all main context menu commands, which can be executed 
    /// for items in an items view.
    /// </summary>
    public abstract class MainContextMenuCommandBase : ItemsContextMenuCommandBase
    {
        /// <summary>
        /// Every subclass is placed in the main section of the items context menu.
        /// </summary>
        public override ItemsContextMenuCommandType CommandType
        {
            get
            {
                return ItemsContextMenuCommandType.OpenAsset;
            }
        }
    }

    /// <summary>
    /// Base class for all additional context menu commands, which can be executed 
    /// for items in an items view.
    /// </summary>
    public abstract class AdditionalContextMenuCommandBase : ItemsContextMenuCommandBase
    {
        /// <summary>
        /// Every subclass is placed in the additional section of the items context menu.
        /// </summary>
        public override ItemsContextMenuCommandType CommandType
        {
            get
            {
                return ItemsContextMenuCommandType.Other;
            }
        }
    }

    /// <summary>
    /// NotAvailable differs from Disabled: Disabled still carries a title, while the shared
    /// NotAvailable instances have an empty title.
    /// </summary>
    public enum ItemsContextMenuCommandAvailability
    {
        Enabled,
        Disabled,
        NotAvailable
    }

    /// <summary>
    /// Represents an availability state of a commands context menu command.
    /// </summary>
    public sealed class ItemsContextMenuCommandStatus
    {
        public static ItemsContextMenuCommandStatus Enabled(string title)
        {
            return new ItemsContextMenuCommandStatus(title, ItemsContextMenuCommandAvailability.Enabled);
        }

        public static ItemsContextMenuCommandStatus Disabled(string title)
        {
            return new ItemsContextMenuCommandStatus(title, ItemsContextMenuCommandAvailability.Disabled);
        }

        /// <summary>
        /// A single shared instance. It is a public mutable field, so reassigning it affects every
        /// caller.
        /// </summary>
        public static ItemsContextMenuCommandStatus NotAvailable = new ItemsContextMenuCommandStatus(string.Empty, ItemsContextMenuCommandAvailability.NotAvailable);

        public string Title { get; private set; }

        public ItemsContextMenuCommandAvailability Availability { get; private set; }

        public ItemsContextMenuCommandStatus(string title, ItemsContextMenuCommandAvailability status)
        {
            Title = title;
            Availability = status;
        }
    }

    /// <summary>
    /// Represents an availability state of a commands group.
    /// </summary>
    public sealed class ItemsContextMenuCommandGroupStatus
    {
        public static ItemsContextMenuCommandGroupStatus Enabled(string title)
        {
            return new ItemsContextMenuCommandGroupStatus(title, ItemsContextMenuCommandAvailability.Enabled);
        }

        public static ItemsContextMenuCommandGroupStatus Disabled(string title)
        {
            return new ItemsContextMenuCommandGroupStatus(title, ItemsContextMenuCommandAvailability.Disabled);
        }

        /// <summary>
        /// A single shared instance with an empty title. It is a public mutable field.
        /// </summary>
        public static ItemsContextMenuCommandGroupStatus NotAvailable = new ItemsContextMenuCommandGroupStatus(string.Empty, ItemsContextMenuCommandAvailability.NotAvailable);

        public string Title { get; private set; }

        public ItemsContextMenuCommandAvailability Availability { get; private set; }

        public ItemsContextMenuCommandGroupStatus(string title, ItemsContextMenuCommandAvailability status)
        {
            Title = title;
            Availability = status;
        }
    }
    
    /// <summary>
    /// Represents a group of commands. Commands defined in the same group, will be 
    /// shown in the same visual group but ordered by thei ordering priority.
    /// </summary>
    public class ItemsViewContextMenuCommandsGroup : IEquatable<ItemsViewContextMenuCommandsGroup>
    {
        /// <summary>
        /// Group id.
        /// </summary>
        public string ID { get; private set; }

        /// <summary>
        /// Ordering priority. Highest priority commands will be shown on top.
        /// </summary>
        public double OrderingPriority { get; private set; }

        /// <summary>
        /// Gives the group a fresh GUID string id, so two groups built this way are never equal.
        /// </summary>
        public ItemsViewContextMenuCommandsGroup(double orderingPriority)
            : this(GuidGenerator.NewStringGuid(false), orderingPriority)
        {
        }

        public ItemsViewContextMenuCommandsGroup(string id, double orderingPriority)
        {
            ID = id;
            OrderingPriority = orderingPriority;
        }

        /// <summary>
        /// Two groups are equal only when both the id and the priority match.
        /// </summary>
        public bool Equals(ItemsViewContextMenuCommandsGroup other)
        {
            if (other == null)
            {
                return false;
            }

            return ReferenceEquals(this, other) || (ID == other.ID && OrderingPriority == other.OrderingPriority);
        }

        /// <summary>
        /// Equals is overridden but GetHashCode is not, so groups should not be relied on as keys
        /// in hashed collections.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as ItemsViewContextMenuCommandsGroup);
        }
    }
}
