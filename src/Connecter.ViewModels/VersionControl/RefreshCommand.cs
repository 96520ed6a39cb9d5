/*
 * Reloads the parent's item versions on demand and is disabled while the parent is loading, as
 * evaluated on each property refresh.
 */
using System;
using Connecter.UI.Items;

namespace Connecter.ViewModels.VersionControl
{
    internal class RefreshCommand : ViewModelCommand
    {
        private readonly VersionControlVersionHistoryViewModel mParent;

        public RefreshCommand(VersionControlVersionHistoryViewModel parent) : base("Refresh".ToUpper(), true) 
        {
            this.mParent = parent;
            this.IconConfiguration = new IconConfiguration("RefreshIconGeometry", double.NaN, double.NaN, 0d, 0d);
        }

        protected override void Execute()
        {
            mParent.ReloadItemVersions();
        }

        protected override void OnRefreshProperties()
        {
            // IsLoading is read only at refresh time, so the enabled state is only as current as
            // the last refresh.
            this.IsEnabled = !mParent.IsLoading;
        }
    }
}
