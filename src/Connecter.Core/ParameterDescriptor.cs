/*
 * Describes one parameter: its name, display name, type, UI mode, control type, flags, group,
 * range, ordering priority and file selector filter, plus three presentation values that stay
 * settable after construction. Every constructor except the ten-argument one forwards to it,
 * filling in ParamUIMode.Update, ParamFlags.None, GroupDescription.None or a null file filter for
 * whatever it leaves out. Equals and GetHashCode aren't overridden, so instances compare by
 * reference. As a result, ParameterSet treats two descriptors with identical fields as separate
 * parameters.
 */
namespace Connecter
{
    #region Using Directives

    using System;
    using System.Diagnostics.CodeAnalysis;
    using Services;

    #endregion


    /// <summary>
    /// Represents the class that encapsulates descriptor of the params.
    /// </summary>
    public class ParameterDescriptor: IParameterDescriptor, IOrderable
    {
        #region Construction

        /// <summary>
        /// Uses the Update UI mode and GroupDescription.None; ordering priority falls back to
        /// double.MinValue when omitted.
        /// </summary>
        public ParameterDescriptor(
            string name,
            string displayName,
            ParamType type,
            ParamUIControlType uiControlType,
            ParamFlags paramFlags = ParamFlags.None,
            ParamRange paramRange = null,
            double orderingPriority = double.MinValue)
            : this(
                  name,
                  displayName,
                  type,
                  ParamUIMode.Update,
                  uiControlType,
                  paramFlags,
                  GroupDescription.None,
                  paramRange,
                  orderingPriority,
                  null)
        {
        }

        /// <summary>
        /// Takes a group instead of flags, so the descriptor gets ParamFlags.None along with the
        /// Update UI mode.
        /// </summary>
        public ParameterDescriptor(
            string name,
            string displayName,
            ParamType type,
            ParamUIControlType uiControlType,
            GroupDescription group,
            ParamRange paramRange = null,
            double orderingPriority = double.MinValue)
            : this(
                name,
                displayName,
                type,
                ParamUIMode.Update,
                uiControlType,
                ParamFlags.None,
                group,
                paramRange,
                orderingPriority,
                null)
        {
        }

        /// <summary>
        /// Takes both flags and group, still with the Update UI mode and no file selector filter.
        /// </summary>
        public ParameterDescriptor(
            string name,
            string displayName,
            ParamType type,
            ParamUIControlType uiControlType,
            ParamFlags paramFlags,
            GroupDescription group,
            ParamRange paramRange = null,
            double orderingPriority = double.MinValue)
            : this(
                  name,
                  displayName,
                  type,
                  ParamUIMode.Update,
                  uiControlType,
                  paramFlags,
                  group,
                  paramRange,
                  orderingPriority,
                  null)
        {
        }

        /// <summary>
        /// Lets the caller choose the UI mode while the group stays GroupDescription.None.
        /// </summary>
        public ParameterDescriptor(
            string name,
            string displayName,
            ParamType type,
            ParamUIMode uiMode,
            ParamUIControlType uiControlType,
            ParamFlags paramFlags = ParamFlags.None,
            ParamRange paramRange = null,
            double orderingPriority = double.MinValue)
            : this(
                  name,
                  displayName,
                  type,
                  uiMode,
                  uiControlType,
                  paramFlags,
                  GroupDescription.None,
                  paramRange,
                  orderingPriority,
                  null)
        {
        }

        /// <summary>
        /// Chooses both UI mode and group; flags become ParamFlags.None.
        /// </summary>
        public ParameterDescriptor(
            string name,
            string displayName,
            ParamType type,
            ParamUIMode uiMode,
            ParamUIControlType uiControlType,
            GroupDescription group,
            ParamRange paramRange = null,
            double orderingPriority = double.MinValue)
            : this(
                name,
                displayName,
                type,
                uiMode,
                uiControlType,
                ParamFlags.None,
                group,
                paramRange,
                orderingPriority,
                null)
        {
        }

        /// <summary>
        /// The single constructor that assigns state, and the only way to set a file selector
        /// filter, since every other overload passes null for it. Nothing is validated, so null
        /// names or ranges are stored as given.
        /// </summary>
        public ParameterDescriptor(
            string name,
            string displayName,
            ParamType type,
            ParamUIMode uiMode,
            ParamUIControlType uiControlType,
            ParamFlags paramFlags,
            GroupDescription group,
            ParamRange paramRange = null,
            double orderingPriority = double.MinValue,
            DialogFilesFilter fileSelectorFilter = null)
        {
            Name = name;
            Type = type;
            UIMode = uiMode;
            Flags = paramFlags;
            DisplayName = displayName;
            UIControlType = uiControlType;
            Group = group;
            ParamRange = paramRange;
            OrderingPriority = orderingPriority;
            FileSelectorFilter = fileSelectorFilter;
        }

        #endregion

        #region Properties

        public string Name { get; private set; }

        public string DisplayName { get; private set; }

        public ParamType Type { get; private set; }

        public ParamUIMode UIMode { get; private set; }

        public ParamUIControlType UIControlType { get; private set; }

        public ParamRange ParamRange { get; private set; }

        public DialogFilesFilter FileSelectorFilter { get; private set; }

        public double OrderingPriority { get; private set; }

        public GroupDescription Group { get; private set; }

        public ParamFlags Flags { get; private set; }

        /// <summary>
        /// Computed from Flags on each read; Flags is only set here in the constructor, so the
        /// answer can't drift.
        /// </summary>
        public bool IsParamPersistable
        {
            get { return Flags.IsPersistable(); }
        }

        public string IconID { get; private set; }

        public string WatermarkText { get; private set; }

        /// <summary>
        /// This and the next two properties can be changed after construction without creating a
        /// new descriptor.
        /// </summary>
        public bool ShowSeparator { get; set; }

        public bool IsRequired { get; set; }

        public object ValueDisplayModifier { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Copies name, display name, type, UI mode, control type, flags, range and ordering
        /// priority but takes the given group. The file selector filter resets to null, and
        /// ShowSeparator, IsRequired and ValueDisplayModifier start at their defaults. The result
        /// is a different key by reference, so a ParameterSet holding the original won't find
        /// values under the clone.
        /// </summary>
        public ParameterDescriptor CloneWithGroup(GroupDescription group)
        {
            return new ParameterDescriptor(
                Name,
                DisplayName,
                Type,
                UIMode,
                UIControlType,
                Flags,
                group,
                ParamRange,
                OrderingPriority,
                null);
        }

        /// <summary>
        /// Summarizes name, display name, type, control type and UI mode on one line; range, flags
        /// and group are left out.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "ParamDescriptor: Name: {0}, DisplayName: {1}, Type: {2}, UIControlType {3}, IsReadOnly: {4}",
                Name,
                DisplayName,
                Type,
                UIControlType,
                UIMode);
        }

        #endregion
    }
}
