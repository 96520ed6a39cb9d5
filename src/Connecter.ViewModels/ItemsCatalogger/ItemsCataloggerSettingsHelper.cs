/*
 * Copies the ItemsCatalogger view model's options to a component settings store and back, keyed by
 * small ushort ids. InitializeSettings binds the provider to the component name, writes the
 * version once, then sets the mode, flags, category name and extension check states, falling back
 * to defaults for absent keys. TrySaveSettings writes every key back from the view model's current
 * values. Only InitializeSettings calls Initialize, so it is expected to run before
 * TrySaveSettings.
 */
using System;
using System.Linq;
using Connecter.Components.ImageItemsCatalogger;
using Connecter.Components.ItemsCatalogger;
using Connecter.Composition;
using System.ComponentModel.Composition;
using Connecter.IO;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.ItemsCatalogger {
    class ItemsCataloggerSettingsHelper {
        /// <summary>
        /// The numeric constants 1 to 8 are the keys under this component; changing one leaves the
        /// value stored under the old key unread.
        /// </summary>
        private const string ComponentName = "ItemsCatalogger";
        private const ushort PluginVersion = 1;
        private const ushort CatalogueModeEnumValue = 2;
        private const ushort IgnoreWhitespaceInNames = 3;
        private const ushort UppercaseFirstLetterInTagNames = 4;
        private const ushort CreateTagsFromFoldersWithoutItems = 5;
        private const ushort TagCategoryName = 6;
        private const ushort ModelExtensions = 7;
        private const ushort ImageExtensions = 8;

        private readonly ItemsCataloggerViewModel mViewModel;
        private readonly IComponentSettingsProvider mSettingsProvider;

        public ItemsCataloggerSettingsHelper(ItemsCataloggerViewModel viewModel, IComponentSettingsProvider settingsProvider) {
            this.mViewModel = viewModel;
            this.mSettingsProvider = settingsProvider;
        }

        public void InitializeSettings() {
            this.mSettingsProvider.Initialize(ComponentName);

            // The version is written only when absent, so a stored version is never overwritten
            // here.
            if (!this.mSettingsProvider.Exists(PluginVersion)) {
                mSettingsProvider.SetStringValue(PluginVersion, ItemsCataloggerDescriptor.Version.ToString());
            }

            // A missing key means pattern matching; a stored value is read with MatchByPattern as
            // the fallback, and any other mode, such as TagsFromSubfolders, sets the flag to
            // false.
            if (this.mSettingsProvider.Exists(CatalogueModeEnumValue)) {
                var catalogueMode = this.mSettingsProvider.TryGetEnumValue(CatalogueModeEnumValue, ItemsCatalogueMode.MatchByPattern);
                mViewModel.UsePatternMatching = catalogueMode == ItemsCatalogueMode.MatchByPattern;
            } else {
                mViewModel.UsePatternMatching = true;
            }

            // false is passed as the fallback for each flag.
            mViewModel.IgnoreWhitespaceInNames = mSettingsProvider.TryGetBoolValue(IgnoreWhitespaceInNames, false);
            mViewModel.UppercaseFirstLetterInTagNames = mSettingsProvider.TryGetBoolValue(UppercaseFirstLetterInTagNames, false);
            mViewModel.CreateTagsFromFoldersWithoutItems = mSettingsProvider.TryGetBoolValue(CreateTagsFromFoldersWithoutItems, false);

            // Without a stored name, CategoryName keeps the view model's own value.
            if (this.mSettingsProvider.Exists(TagCategoryName)) {
                mViewModel.CategoryName = this.mSettingsProvider.TryGetStringValue(TagCategoryName);
            }

            InitializeModelExtensions();
            InitializeImageExtensions();
        }

        /// <summary>
        /// A missing key keeps the view model's default check states, and an empty stored string
        /// clears every check. Otherwise membership is tested case-insensitively, so "JPG;png"
        /// checks jpg and PNG and unchecks the rest.
        /// </summary>
        private void InitializeModelExtensions() {
            if (this.mSettingsProvider.Exists(ModelExtensions)) {
                var extensionsString = this.mSettingsProvider.TryGetStringValue(ModelExtensions);

                if (string.IsNullOrEmpty(extensionsString)) {
                    foreach (var modelExtension in mViewModel.ModelExtensionsInternal) {
                        modelExtension.IsChecked = false;
                    }
                    return;
                }

                // A parse error is logged and swallowed; check states already set in the loop stay
                // as they are.
                try {
                    var extensionsHash = extensionsString.Split(';').ToHashSet(StringComparer.OrdinalIgnoreCase);
                    foreach (var modelExtension in mViewModel.ModelExtensionsInternal) {
                        modelExtension.IsChecked = extensionsHash.Contains(modelExtension.Extension);
                    }
                } catch (Exception ex) {
                    Log.Error(ex, "Error while parsing model extensions");
                }
            }
        }

        /// <summary>
        /// Applies the same three cases as the model extensions to the image extension list.
        /// </summary>
        private void InitializeImageExtensions() {
            if (this.mSettingsProvider.Exists(ImageExtensions)) {
                var extensionsString = this.mSettingsProvider.TryGetStringValue(ImageExtensions);

                if (string.IsNullOrEmpty(extensionsString)) {
                    foreach (var imageExtension in mViewModel.ImageExtensionsInternal) {
                        imageExtension.IsChecked = false;
                    }
                    return;
                }

                try {
                    var extensionsHash = extensionsString.Split(';').ToHashSet(StringComparer.OrdinalIgnoreCase);
                    foreach (var imageExtension in mViewModel.ImageExtensionsInternal) {
                        imageExtension.IsChecked = extensionsHash.Contains(imageExtension.Extension);
                    }
                } catch (Exception ex) {
                    Log.Error(ex, "Error while parsing image extensions");
                }
            }
        }

        /// <summary>
        /// Every key is rewritten on each save. If a write throws, the earlier keys are already
        /// stored and the later ones keep their old values.
        /// </summary>
        public bool TrySaveSettings() {
            try {
                // The stored mode is derived only from the boolean, so only these two modes are
                // ever written.
                var catalogMode = mViewModel.UsePatternMatching ? ItemsCatalogueMode.MatchByPattern : ItemsCatalogueMode.TagsFromSubfolders;
                this.mSettingsProvider.SetStringValue(CatalogueModeEnumValue, catalogMode.ToString());
                this.mSettingsProvider.SetBoolValue(IgnoreWhitespaceInNames, mViewModel.IgnoreWhitespaceInNames);
                this.mSettingsProvider.SetBoolValue(UppercaseFirstLetterInTagNames, mViewModel.UppercaseFirstLetterInTagNames);
                this.mSettingsProvider.SetBoolValue(CreateTagsFromFoldersWithoutItems, mViewModel.CreateTagsFromFoldersWithoutItems);
                this.mSettingsProvider.SetStringValue(TagCategoryName, mViewModel.CategoryName);

                // Only checked extensions are stored, passed through ToString(';') so that loading
                // can split them on ';'.
                this.mSettingsProvider.SetStringValue(ModelExtensions, mViewModel.ModelExtensionsInternal.Where(vm => vm.IsChecked).Select(vm => vm.Extension).ToString(';'));
                this.mSettingsProvider.SetStringValue(ImageExtensions, mViewModel.ImageExtensionsInternal.Where(vm => vm.IsChecked).Select(vm => vm.Extension).ToString(';'));

                // Returns true when every value was written and false when an exception stopped
                // the save.
                return true;
            } catch (Exception ex) {
                Log.Error(ex, "Error while saving settings");
                return false;
            }
        }
    }
}
