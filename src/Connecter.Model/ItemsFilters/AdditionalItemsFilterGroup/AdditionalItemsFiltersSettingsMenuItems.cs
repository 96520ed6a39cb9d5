/*
 * Ties two checkable menu items in the items drop-down menu to the shared additional-filter
 * settings, and keeps their combined state in the active workspace's settings. Initialize restores
 * the saved option, or defaults to showing missing but not hidden items. It then subscribes to
 * check changes, registers the menu group, copies the checks into the settings and finally listens
 * for settings changes. Changes flow both ways, menu to settings and settings to menu, and each
 * transfer in either direction runs through GuardAndActivate on one shared guard. ShutDown writes
 * the combined option back as a string.
 */
namespace Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup
{
  using Connecter.Extensibility;
  using Connecter.Model;
  using Connecter.UI;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.ComponentModel.Composition;

  [Export(typeof(IApplicationComponent))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  class AdditionalItemsFiltersSettingsMenuItems : ApplicationComponentBase
  {
    private readonly IWorkspace mActiveWorkspace;
    private readonly IItemsDropDownMenuService mDropDownMenuService;
    private readonly AdditionalItemsFiltersSettings mAddtionalItemsFiltersSettings;
    private readonly MenuItem mShowMissingFilesMenuItem;
    private readonly MenuItem mShowHiddenFilesMenuItem;
    /// <summary>
    /// One guard instance is shared by the menu-to-settings and settings-to-menu paths, so both
    /// directions pass through the same guard.
    /// </summary>
    private readonly EventCascadeGuard mSettingsChangeGuard = new EventCascadeGuard();

    [ImportingConstructor]
    public AdditionalItemsFiltersSettingsMenuItems(ISettingsManager settingsManager, IItemsDropDownMenuService dropDownMenuService,
      AdditionalItemsFiltersSettings addtionalItemsFiltersSettings)
    {
      this.mDropDownMenuService = dropDownMenuService;
      // The workspace reference is captured once, so Initialize and ShutDown use this same
      // workspace's settings even if the manager's active workspace later changes.
      this.mActiveWorkspace = settingsManager.ActiveWorkspace;
      this.mAddtionalItemsFiltersSettings = addtionalItemsFiltersSettings;
      this.mShowMissingFilesMenuItem = new MenuItem("Show missing assets", true, true, true);

      this.mShowHiddenFilesMenuItem = new MenuItem("Show hidden assets", true, true, true);
    }

    public override AppComponentInitResult Initialize()
    {
      AdditionalItemsFiltersOptions options;
      var workspaceSettingsProvider = mActiveWorkspace.SettingsProvider;
      if (workspaceSettingsProvider.Exists(SettingsKeys.LastAdditionalFiltersOptions))
      {
        // HasFlag then tests each bit separately, so the stored enum is treated as a set of flags,
        // one per menu item.
        options = workspaceSettingsProvider.TryGetEnumValue<AdditionalItemsFiltersOptions>(SettingsKeys.LastAdditionalFiltersOptions, AdditionalItemsFiltersOptions.ShowNone);
        this.mShowMissingFilesMenuItem.IsChecked = options.HasFlag(AdditionalItemsFiltersOptions.ShowMissingItems);
        this.mShowHiddenFilesMenuItem.IsChecked = options.HasFlag(AdditionalItemsFiltersOptions.ShowHiddenItems);
      }
      else
      {
        // With no saved value, missing assets are shown and hidden assets are not.
        this.mShowMissingFilesMenuItem.IsChecked = true;
        this.mShowHiddenFilesMenuItem.IsChecked = false;
        options = AdditionalItemsFiltersOptions.ShowMissingItems;
      }

      // Handlers are attached only after the initial IsChecked values are set, so restoring those
      // values cannot reach these handlers.
      this.mShowMissingFilesMenuItem.IsCheckedChanged += this.OnShowMissingFilesMenuItemIsCheckedChangedEventHandler;
      this.mShowHiddenFilesMenuItem.IsCheckedChanged += this.OnShowHiddenFilesMenuItemIsCheckedChangedEventHandler;

      var menuItems = new List<IMenuItem> { this.mShowMissingFilesMenuItem, this.mShowHiddenFilesMenuItem };
      var group = new MenuItemGroup(menuItems, true, 40);

      this.mDropDownMenuService.AddMenuItemGroup(group);
      // The restored checks are copied into the settings before PropertyChanged is subscribed
      // below, so this initial copy does not come back to the menu items.
      this.SyncSettingsWithMenuItems();

      this.mAddtionalItemsFiltersSettings.PropertyChanged += this.OnAddtionalItemsFiltersSettingsPropertyChangedEventHandler;

      return AppComponentInitResult.Keep;
    }

    public override void ShutDown()
    {
      try
      {
        var provider = mActiveWorkspace.SettingsProvider;
        // Stored as the enum's name via ToString, which the TryGetEnumValue call in Initialize
        // reads back under the same key.
        provider.SetStringValue(SettingsKeys.LastAdditionalFiltersOptions, this.mAddtionalItemsFiltersSettings.ToOptions().ToString());
      }
      catch (Exception ex)
      {
        // A failure while saving is logged and swallowed, so shutdown carries on.
        sybelio.Diagnostics.Log.Error(ex, "Error while saving settings");
      }
    }

    private void SyncSettingsWithMenuItems()
    {
      this.mSettingsChangeGuard.GuardAndActivate(() =>
      {
        this.mAddtionalItemsFiltersSettings.ShowHiddenItems = this.mShowHiddenFilesMenuItem.IsChecked;
        this.mAddtionalItemsFiltersSettings.ShowMissingItems = this.mShowMissingFilesMenuItem.IsChecked;
      });
    }

    private void OnShowMissingFilesMenuItemIsCheckedChangedEventHandler(object sender, EventArgs e)
    {
      this.mSettingsChangeGuard.GuardAndActivate(() =>
      {
        this.mAddtionalItemsFiltersSettings.ShowMissingItems = this.mShowMissingFilesMenuItem.IsChecked;
      });
    }

    private void OnShowHiddenFilesMenuItemIsCheckedChangedEventHandler(object sender, EventArgs e)
    {
      this.mSettingsChangeGuard.GuardAndActivate(() =>
      {
        this.mAddtionalItemsFiltersSettings.ShowHiddenItems = this.mShowHiddenFilesMenuItem.IsChecked;
      });
    }

    /// <summary>
    /// Any settings property change copies both values back to both menu items, without checking
    /// which property changed.
    /// </summary>
    private void OnAddtionalItemsFiltersSettingsPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
    {
      this.mSettingsChangeGuard.GuardAndActivate(() =>
      {
        this.mShowHiddenFilesMenuItem.IsChecked = this.mAddtionalItemsFiltersSettings.ShowHiddenItems;
        this.mShowMissingFilesMenuItem.IsChecked = this.mAddtionalItemsFiltersSettings.ShowMissingItems;
      });
    }
  }
}
