/*
 * Runs removal of the variants selected in the parent window view model, and hands the removal
 * itself to the parent. Visibility is set once at construction from the permission check. The
 * enabled state is recomputed on every property refresh and around each execution.
 */
using System.Linq;
using Connecter.Model.Items;

namespace Connecter.ViewModels.VersionControl.VersionVariants
{
    #region - RemoveVariantCommand -

    internal class RemoveVariantCommand : ViewModelCommand
    {
        private readonly VersionVariantsWindowViewModel mParent;

        #region - Constructor -

        public RemoveVariantCommand(VersionVariantsWindowViewModel parent) : base("Remove", false)
        {
            mParent = parent;
            this.IsVisible = VersionControlSystem.HasPermissionsToRemoveVariant();
        }

        #endregion

        #region - Overrides and Event Handlers -

        #region - IRefreshable -

        protected override void OnRefreshProperties()
        {
            base.OnRefreshProperties();
            RefreshIsEnabled();
        }

        #endregion

        protected override void Execute()
        {
            // The task is not awaited. The enabled state is refreshed straight away and again once
            // removal finishes, so IsRemovingVariant flags raised during removal can disable the
            // command meanwhile.
            RemoveVariantsAsync().CaptureContext().WhenFinishes(() => RefreshIsEnabled());
            RefreshIsEnabled();
        }

        private async System.Threading.Tasks.Task RemoveVariantsAsync()
        {
            await mParent.RemoveVariantsAsync(SelectedVariants.ToArray());
        }

        #endregion

        #region - Private -

        private Model.Items.IVersionControlSystem       VersionControlSystem    { get { return mParent.VersionControlSystem;    } }
        private System.Collections.Generic.IReadOnlyList<VariantViewModel> SelectedVariants        { get { return mParent.SelectedVariants;        } }

        private void RefreshIsEnabled()
        {
            // The command is enabled only with at least one selected variant and none still being
            // removed, so an empty selection disables it.
            this.IsEnabled = this.SelectedVariants.Count > 0 && this.SelectedVariants.All(vm => !vm.IsRemovingVariant);
        }

        #endregion
    }

    #endregion
}
