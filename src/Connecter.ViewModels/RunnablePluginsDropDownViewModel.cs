/*
 * Drop-down of runnable plugins grouped by their GroupDescription, with the groups ordered by
 * OrderableComparer. The registry holds the plugin list. The application calls
 * OnApplicationInitializing to initialize the plugins and then OnApplicationInitialized to build
 * group view models from those still registered. Afterwards, Register and Unregister keep the
 * registry and the groups in step, and opening the drop-down refreshes every group's plugin status
 * first.
 */
namespace Connecter.ViewModels {
	using sybelio;
	using Connecter.Extensibility;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Windows.Data;

	internal class RunnablePluginsDropDownViewModel : BaseViewModel {
		private readonly PluginsRegistry mPluginsRegistry;
		private ObservableCollection<RunnablePluginGroupViewModel> mPluginGroups;
		private ListCollectionView mPluginGroupsCollectionView;
		private bool mIsDropDownOpen;

		public RunnablePluginsDropDownViewModel(string title, IEnumerable<IRunnablePlugin> plugins) {
			Title = title;
			mPluginsRegistry = new PluginsRegistry(plugins);
			mPluginGroups = new ObservableCollection<RunnablePluginGroupViewModel>();
			mPluginGroupsCollectionView = new ListCollectionView(mPluginGroups);
			mPluginGroupsCollectionView.CustomSort = OrderableComparer.Instance;
		}

		public string Title { get; private set; }
		public System.ComponentModel.ICollectionView PluginGroups { get { return mPluginGroupsCollectionView; } }

		public bool IsDropDownOpen {
			get { return mIsDropDownOpen; }
			set {
				if (mIsDropDownOpen == value) {
					return;
				}
				// The refresh runs before the flag and its notification change, so the list
				// already shows current availability when the drop-down opens.
				if (value) {
					OnDropDownOpening();
				}
				mIsDropDownOpen = value;
				OnPropertyChanged("IsDropDownOpen");
			}
		}

		private void OnDropDownOpening() {
			foreach (RunnablePluginGroupViewModel group in mPluginGroups) {
				group.RefreshStatus();
			}
		}

		public void OnApplicationInitializing() {
			mPluginsRegistry.InitializePlugins();
		}

		public void OnApplicationInitialized() {
			// Ordering by priority only affects insertion order; the displayed order comes from
			// each group's sorted view.
			var snapshot = mPluginsRegistry.Plugins.OrderBy(tplugin => tplugin.OrderingPriority);
			foreach (var plugin in snapshot) {
				Add(plugin);
			}
		}

		public void Register(IRunnablePlugin plugin) {
			if (mPluginsRegistry.RegisterPlugin(plugin)) {
				Add(plugin);
			}
		}

		public void Unregister(IRunnablePlugin plugin) {
			if (mPluginsRegistry.UnregisterPlugin(plugin)) {
				Remove(plugin);
			}
		}

		private void Add(IRunnablePlugin plugin) {
			RunnablePluginGroupViewModel groupViewModel = GetOrCreateGroupViewModel(plugin.Group);
			groupViewModel.Add(plugin);
		}

		private void Remove(IRunnablePlugin plugin) {
			RunnablePluginGroupViewModel groupViewModel = mPluginGroups.FirstOrDefault(p => p.ContainsPluginViewModelFor(plugin));
			if (groupViewModel != null) {
				groupViewModel.Remove(plugin);
				// A group left without plugins is disposed and dropped; GetOrCreateGroupViewModel
				// creates a new one if a plugin of that group is added again.
				if (groupViewModel.PluginsInternal.IsEmpty()) {
					groupViewModel.Dispose();
					mPluginGroups.Remove(groupViewModel);
				}
			}
		}

		private RunnablePluginGroupViewModel GetOrCreateGroupViewModel(GroupDescription group) {
			// Groups are matched with ==, which is reference equality unless GroupDescription
			// overloads it, so each distinct instance gets its own group view model.
			RunnablePluginGroupViewModel groupViewModel = mPluginGroups.FirstOrDefault(vm => vm.Group == group);
			if (groupViewModel == null) {
				groupViewModel = new RunnablePluginGroupViewModel(this, group);
				mPluginGroups.Add(groupViewModel);
			}
			return groupViewModel;
		}
	}
}
