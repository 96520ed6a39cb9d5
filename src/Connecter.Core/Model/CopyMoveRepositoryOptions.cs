/*
 * Copy-or-move settings for whole repositories. They add a confirmation prompt flag and a strategy
 * for a name clash with an existing repository. Instances are changed only through copies, so the
 * shared presets never change. Both presets leave catalogued data behind, ask the user about it
 * and for confirmation, and settle clashes by adding a suffix to the name.
 */
using System;

namespace Connecter.Model
{
    public class CopyMoveRepositoryOptions
    {
        public CopyMoveRepositoryOptions(CopyMoveAction action, bool copyCataloguedData, bool askUserToCopyCataloguedData,
            bool askUserForConfirmation, RevolveConflictingRepositoryStrategy conflictingRepositoryResolveStrategy)
        {
            this.Action = action;
            this.CopyCataloguedData = copyCataloguedData;
            this.AskUserToCopyCataloguedData = askUserToCopyCataloguedData;
            this.AskUserForConfirmation = askUserForConfirmation;
            this.ConflictingRepositoryResolveStrategy = conflictingRepositoryResolveStrategy;
        }       

        public CopyMoveAction Action { get; private set; }

        public bool CopyCataloguedData { get; private set; }

        public bool AskUserToCopyCataloguedData { get; private set; }

        public bool AskUserForConfirmation { get; private set; }

        public RevolveConflictingRepositoryStrategy ConflictingRepositoryResolveStrategy { get; private set; }

        public CopyMoveRepositoryOptions WithAskUserForConfirmation(bool value)
        {
            // Cloning first leaves the original untouched. For example,
            // MoveWithDefaultOptions.WithAskUserForConfirmation(false) returns a new Move instance
            // with only that flag turned off, while the static preset keeps true.
            CopyMoveRepositoryOptions copy = this.Clone();

            copy.AskUserForConfirmation = value;

            return copy;
        }

        /// <summary>
        /// Copies each property into a new instance. A property added to this class must also be
        /// passed here, or clones will silently reset it to the constructor argument's default.
        /// </summary>
        public CopyMoveRepositoryOptions Clone()
        {
            return new CopyMoveRepositoryOptions(this.Action, this.CopyCataloguedData, this.AskUserToCopyCataloguedData,
                this.AskUserForConfirmation, this.ConflictingRepositoryResolveStrategy);
        }

        public static readonly CopyMoveRepositoryOptions MoveWithDefaultOptions = new CopyMoveRepositoryOptions(
            CopyMoveAction.Move, false, true, true, RevolveConflictingRepositoryStrategy.AddSuffixToName);

        public static readonly CopyMoveRepositoryOptions CopyWithDefaultOptions = new CopyMoveRepositoryOptions(
            CopyMoveAction.Copy, false, true, true, RevolveConflictingRepositoryStrategy.AddSuffixToName);
    }

}
