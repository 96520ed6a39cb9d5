/*
 * Holds the plugin view models of one plugin group, sorted for display by PluginsComparer through
 * a collection view. The owning drop-down adds and removes plugins by plugin instance, asks the
 * group to refresh status when it opens, and uses ContainsPluginViewModelFor to find the group
 * that holds a plugin. BeforeRunPlugin on each plugin view model is wired to close the parent
 * drop-down before the plugin runs.
 */
namespace Connecter.ViewModels {
	using sybelio;
	using Connecter.Extensibility;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Windows.Data;

	internal class RunnablePluginGroupViewModel : BaseViewModel, IOrderable {
		private readonly RunnablePluginsDropDownViewModel mParent;
		private bool mHasVisiblePlugins;
		private ObservableCollection<RunnablePluginViewModel> mPlugins;
		private ListCollectionView mPluginsCollectionView;

		public RunnablePluginGroupViewModel(RunnablePluginsDropDownViewModel parent, GroupDescription group) {
			mParent = parent;
			Group = group;
			mPlugins = new ObservableCollection<RunnablePluginViewModel>();
			mPluginsCollectionView = new ListCollectionView(mPlugins);
			mPluginsCollectionView.CustomSort = PluginsComparer.Instance;
		}

		public GroupDescription Group { get; private set; }
		public string DisplayName { get { return Group.DisplayName; } }
		public double OrderingPriority { get { return Group.OrderingPriority; } }

		public bool HasVisiblePlugins {
			get { return mHasVisiblePlugins; }
			set {
				if (mHasVisiblePlugins == value) {
					return;
				}
				mHasVisiblePlugins = value;
				OnPropertyChanged("HasVisiblePlugins");
			}
		}

		public bool ContainsPluginViewModelFor(IRunnablePlugin runnablePlugin) {
			// Matches by reference rather than by equality, so a different instance that compares
			// equal is not found.
			return mPlugins.Any(vm => ReferenceEquals(vm.Plugin, runnablePlugin));
		}

		public void Add(IRunnablePlugin plugin) {
			var pluginViewModel = new RunnablePluginViewModel(plugin);
			pluginViewModel.BeforeRunPlugin += OnBeforeRunPluginEventHandler;
			mPlugins.Add(pluginViewModel);
		}

		public void Remove(IRunnablePlugin plugin) {
			// Unknown plugins are ignored; a matching view model is disposed and unsubscribed
			// before removal so its event no longer references this group.
			var pluginViewModel = mPlugins.FirstOrDefault(p => ReferenceEquals(p.Plugin, plugin));
			if (pluginViewModel != null) {
				pluginViewModel.Dispose();
				pluginViewModel.BeforeRunPlugin -= OnBeforeRunPluginEventHandler;
				mPlugins.Remove(pluginViewModel);
			}
		}

		public System.ComponentModel.ICollectionView Plugins { get { return mPluginsCollectionView; } }
		internal IEnumerable<RunnablePluginViewModel> PluginsInternal { get { return mPlugins; } }

		public void RefreshStatus() {
			foreach (RunnablePluginViewModel plugin in mPlugins) {
				plugin.RefreshStatus();
			}
			// Computed after every plugin has refreshed, so the flag is false when no plugin is
			// visible, and also when the group is empty.
			HasVisiblePlugins = mPlugins.Any(p => p.IsVisible);
		}

		private void OnBeforeRunPluginEventHandler(object sender, System.EventArgs e) {
			mParent.IsDropDownOpen = false;
		}

		protected override void OnDispose() {
			base.OnDispose();
			// Detaches from every plugin view model so that none of them calls back into this
			// disposed group.
			foreach (RunnablePluginViewModel plugin in mPlugins) {
				plugin.BeforeRunPlugin -= OnBeforeRunPluginEventHandler;
			}
		}
	}
}
