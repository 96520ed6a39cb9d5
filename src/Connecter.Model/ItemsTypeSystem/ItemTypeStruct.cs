/*
 * Defines the file-type categories: each type owns a set of file extensions plus the names, icon,
 * settings key and preview rule that describe it. ItemTypeBase builds the set from a type's fixed
 * defaults in its constructor and then adds custom extensions, either loaded from settings through
 * InitializeCustomExtentions or replaced through SetCustomExtensions. InitializeCustomExtentions
 * shares one hash set across calls, so the order in which types are initialised decides which type
 * keeps a contested custom extension. GetState hands the current set to an ItemTypeState, the form
 * that ItemTypeResolver searches in list order.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.ItemsTypeSystem;

namespace Connecter.Model.ItemsTypeSystem
{
    using IconConfiguration = Connecter.IconConfiguration; // the item types' icons (ItemType.IconConfiguration); Connecter.Model.IconConfiguration is the filters' one
	/// <summary>
	/// Holds a type's default extensions together with the user's custom ones. Custom extensions
	/// are stored under SettingKey.
	/// </summary>
	internal abstract class ItemTypeBase : ItemType
	{
		/// <summary>
		/// Passed to ToStringArray when reading the stored custom list, and used again to join the
		/// filtered list when InitializeCustomExtentions rewrites storage.
		/// </summary>
		private const char FileExtensionSeparator = ';';

		/// <summary>
		/// Null means the type keeps no custom list, and the custom-extension methods do nothing.
		/// </summary>
		protected abstract ushort? SettingKey { get; }

		/// <summary>
		/// Starts true and changes only through SetIsActive, which ignores the call for types whose
		/// CanBeDeactivated is false.
		/// </summary>
		public override bool IsActive
		{
			get { return mIsActive; }
		}

		/// <summary>
		/// Returns the same set that ContainsExtension and GetState read, so what this property
		/// lists always agrees with what the type claims.
		/// </summary>
		public override IEnumerable<FileExtension> AllExtensions
		{
			get { return mAllExtensions; }
		}

		/// <summary>
		/// Holds whatever sequence was last assigned, and SetCustomExtensions stores the caller's
		/// list reference as given.
		/// </summary>
		public override IEnumerable<FileExtension> CustomExtensions
		{
			get { return mCustomExtensions; }
		}

		private bool mIsActive = true;
		/// <summary>
		/// Defaults plus custom extensions. It is immutable, so a returned copy never changes under
		/// the caller.
		/// </summary>
		private ImmutableHashSet<FileExtension> mAllExtensions;
		/// <summary>
		/// Starts empty so that a type with no SettingKey, or one not yet initialised, reports no
		/// custom extensions.
		/// </summary>
		private IEnumerable<FileExtension> mCustomExtensions = Enumerable.Empty<FileExtension>();

		/// <summary>
		/// Only defaults are present after construction; custom extensions are added later by
		/// InitializeCustomExtentions or SetCustomExtensions.
		/// </summary>
		public ItemTypeBase()
		{
			// DefaultExtensions is virtual and is read in the constructor, so derived types must
			// return it without relying on their own instance fields.
			mAllExtensions = DefaultExtensions.ToImmutableHashSet();
		}

		/// <summary>
		/// A set lookup, so matching depends on FileExtension's own equality.
		/// </summary>
		public override bool ContainsExtension(FileExtension fileExtension)
		{
			return mAllExtensions.Contains(fileExtension);
		}

		public override ItemTypeState GetState()
		{
			// The set passed here is immutable, so later calls that replace mAllExtensions do not
			// change what this state received.
			return new ItemTypeState(this, mAllExtensions);
		}

		/// <summary>
		/// Types that cannot be deactivated ignore the call and stay active.
		/// </summary>
		public void SetIsActive(bool isActive)
		{
			// Image, Material and Model return false here, so their IsActive stays true.
			if (!CanBeDeactivated)
				return;

			mIsActive = isActive;
		}

		/// <summary>
		/// Replaces the custom list completely, rebuilds the full set from the defaults and saves
		/// the list under SettingKey.
		/// </summary>
		public void SetCustomExtensions(IReadOnlyList<FileExtension> extensions, IComponentSettingsProvider settingsProvider)
		{
			// Without a key there is nowhere to save, so the whole call is skipped, including the
			// in-memory update.
			if (SettingKey == null)
				return;
			mCustomExtensions = extensions;
			// Rebuilding from defaults drops custom extensions that were set earlier. For example,
			// defaults {a}, earlier custom {b} and new list {c} give {a, c}. The shared set used
			// at initialisation is not consulted here, so resolver order decides if another type
			// also holds an extension.
			mAllExtensions = DefaultExtensions.Concat(CustomExtensions).ToImmutableHashSet();
			// Each extension's Value is joined with ';', and an empty list is saved as an empty
			// string.
			settingsProvider.SetStringValue(SettingKey.Value, string.Join(";", extensions.Select(s => s.Value)));
		}

		/// <summary>
		/// Loads stored custom extensions. Any extension already in allExtensionsHashset (claimed
		/// by a default or an earlier type) is dropped, and storage is rewritten.
		/// </summary>
		public void InitializeCustomExtentions(IComponentSettingsProvider settingsProvider, HashSet<FileExtension>
			allExtensionsHashset)
		{
			if (SettingKey == null)
				return;
			var extensionsKey = SettingKey.Value;
			// For example, a stored value of "x;y" becomes a list of two extensions, which the
			// loop below filters.
			var customExtensions =
				settingsProvider.TryGetStringValue(extensionsKey).ToStringArray(FileExtensionSeparator)
					.ToFileExtensionsList();
			bool removedExtensions = false;
			// Iterates over a copy because the loop removes items from customExtensions.
			foreach (var extension in customExtensions.ToArray())
			{
				// Continuing the example, if the shared set already holds y, then x is added to
				// this type and y is dropped, and storage is rewritten to hold only x.
				if (allExtensionsHashset.Contains(extension))
				{
					removedExtensions = true;
					customExtensions.Remove(extension);
				}
				else
				{
					// ImmutableHashSet.Add returns a new set rather than changing the old one, so
					// the result must be assigned back.
					mAllExtensions = mAllExtensions.Add(extension);
					// Recording the extension in the shared set means that types initialised later
					// lose it. Call order decides ownership.
					allExtensionsHashset.Add(extension);
				}
			}
			// Storage is rewritten only when something was dropped.
			if (removedExtensions)
			{
				var stringExtensions = customExtensions.Select(e => e.Value).ToString(FileExtensionSeparator);
				settingsProvider.SetStringValue(extensionsKey, stringExtensions);
			}

			// Assigned after the loop, so it holds only the extensions this type kept.
			mCustomExtensions = customExtensions;
		}
	}

	/// <summary>
	/// Audio extensions, saved under CustomAudioFileTypes. The type can be deactivated and reports
	/// previews for every extension.
	/// </summary>
	internal class AudioItemType : ItemTypeBase
	{
		protected override ushort? SettingKey
		{
			get { return ItemTypeSystemSettingsKeys.CustomAudioFileTypes; }
		}

		/// <summary>
		/// Each class returns its own static Guid, so the value is the same for every instance of
		/// the type.
		/// </summary>
		public override Guid Guid
		{
			get { return TypeGuid; }
		}

		public override ItemTypeID TypeID
		{
			get { return ItemTypeID.Audio; }
		}

		/// <summary>
		/// TypeName is a short lowercase identifier, while DisplayName and DisplayNamePlural hold
		/// the user-facing text.
		/// </summary>
		public override string TypeName
		{
			get { return "audio"; }
		}

		public override string IconID
		{
			get { return "AudioItemTypeIconGeometry"; }
		}

		public override string DisplayName
		{
			get { return "Audio"; }
		}

		public override string DisplayNamePlural
		{
			// The plural form is the same word, so the display reads "Audio" for both forms.
			get { return DisplayName; }
		}

		public override bool CanBeDeactivated
		{
			get { return true; }
		}

		public override IEnumerable<FileExtension> DefaultExtensions
		{
			get { return ItemTypesExtensions.DefaultAudioExtensions; }
		}

		public override IconConfiguration IconConfiguration
		{
			get { return IconConfigurations.AudioFileType; }
		}

		/// <summary>
		/// Every audio extension reports preview support.
		/// </summary>
		public override bool SupportsPreviews(FileExtension extention)
		{
			return true;
		}

		private static readonly Guid TypeGuid = Guid.Parse("ee6645b2-502c-4400-a71e-b3d9031d6335");
	}

	/// <summary>
	/// BIM extensions, saved under CustomBIMFileTypes. The type can be deactivated and reports
	/// previews for every extension.
	/// </summary>
	internal class BIMItemType : ItemTypeBase
	{
		protected override ushort? SettingKey
		{
			get { return ItemTypeSystemSettingsKeys.CustomBIMFileTypes; }
		}

		public override Guid Guid
		{
			get { return TypeGuid; }
		}

		public override ItemTypeID TypeID
		{
			get { return ItemTypeID.BIM; }
		}

		public override string TypeName
		{
			get { return "bim"; }
		}

		public override string IconID
		{
			get { return "BimItemTypeIconGeometry"; }
		}

		public override string DisplayName
		{
			get { return "BIM"; }
		}

		public override string DisplayNamePlural
		{
			get { return DisplayName; }
		}

		public override bool CanBeDeactivated
		{
			get { return true; }
		}

		public override IEnumerable<FileExtension> DefaultExtensions
		{
			get { return ItemTypesExtensions.DefaultBimExtensions; }
		}

		public override IconConfiguration IconConfiguration
		{
			get { return IconConfigurations.BimFileType; }
		}

		public override bool SupportsPreviews(FileExtension extention)
		{
			return true;
		}

		private static readonly Guid TypeGuid = Guid.Parse("f8c54db1-5b45-4299-95fb-9322d585b491");
	}

	/// <summary>
	/// CAD extensions, saved under CustomCADFileTypes. The type can be deactivated and reports
	/// previews for every extension.
	/// </summary>
	internal class CADItemType : ItemTypeBase
	{
		protected override ushort? SettingKey
		{
			get { return ItemTypeSystemSettingsKeys.CustomCADFileTypes; }
		}

		public override Guid Guid
		{
			get { return TypeGuid; }
		}

		public override ItemTypeID TypeID
		{
			get { return ItemTypeID.CAD; }
		}

		public override string TypeName
		{
			get { return "cad"; }
		}

		public override string IconID
		{
			get { return "CadItemTypeIconGeometry"; }
		}

		public override string DisplayName
		{
			get { return "CAD"; }
		}

		public override string DisplayNamePlural
		{
			get { return DisplayName; }
		}

		public override bool CanBeDeactivated
		{
			get { return true; }
		}

		public override IEnumerable<FileExtension> DefaultExtensions
		{
			get { return ItemTypesExtensions.DefaultCadExtensions; }
		}

		public override IconConfiguration IconConfiguration
		{
			get { return IconConfigurations.CadFileType; }
		}

		public override bool SupportsPreviews(FileExtension extention)
		{
			return true;
		}

		private static readonly Guid TypeGuid = Guid.Parse("1d0a4535-a3cf-4e64-a355-28b9bbcef791");
	}

	/// <summary>
	/// Image extensions, saved under CustomImageFileTypes. The type cannot be deactivated.
	/// </summary>
	internal class ImageItemType : ItemTypeBase
	{
		protected override ushort? SettingKey
		{
			get { return ItemTypeSystemSettingsKeys.CustomImageFileTypes; }
		}

		public override Guid Guid
		{
			get { return TypeGuid; }
		}

		public override ItemTypeID TypeID
		{
			get { return ItemTypeID.Image; }
		}

		public override string TypeName
		{
			get { return "image"; }
		}

		public override string IconID
		{
			get { return "ImageItemTypeIcon"; }
		}

		public override string DisplayName
		{
			get { return "Image"; }
		}

		public override string DisplayNamePlural
		{
			// Appends "s", giving "Images".
			get { return DisplayName + "s"; }
		}

		public override bool CanBeDeactivated
		{
			get { return false; }
		}

		public override IEnumerable<FileExtension> DefaultExtensions
		{
			get { return ItemTypesExtensions.DefaultImageExtensions; }
		}

		public override IconConfiguration IconConfiguration
		{
			get { return IconConfigurations.ImageFileType; }
		}

		/// <summary>
		/// Returns false for PNG, JPEG, JPG and BMP and true for other image formats.
		/// </summary>
		public override bool SupportsPreviews(FileExtension extention)
		{
			// For example, a PNG extension gives false, while an extension that matches none of
			// the four checks gives true.
			return
				!(extention.IsPNG() || extention.IsJPEG() || extention.IsJPG() || extention.IsBMP());
		}

		private static readonly Guid TypeGuid = Guid.Parse("f5b5721a-1707-40d7-8f7a-64c0e1e74c67");
	}

	/// <summary>
	/// Material extensions, saved under CustomMaterialFileTypes. The type cannot be deactivated and
	/// reports previews for every extension.
	/// </summary>
	internal class MaterialItemType : ItemTypeBase
	{
		protected override ushort? SettingKey
		{
			get { return ItemTypeSystemSettingsKeys.CustomMaterialFileTypes; }
		}

		public override Guid Guid
		{
			get { return TypeGuid; }
		}

		public override ItemTypeID TypeID
		{
			get { return ItemTypeID.Material; }
		}

		public override string TypeName
		{
			get { return "material"; }
		}

		public override string IconID
		{
			get { return "MaterialItemTypeIconGeometry"; }
		}

		public override string DisplayName
		{
			get { return "Material"; }
		}

		public override string DisplayNamePlural
		{
			get { return DisplayName + "s"; }
		}

		public override bool CanBeDeactivated
		{
			get { return false; }
		}

		public override IEnumerable<FileExtension> DefaultExtensions
		{
			get { return ItemTypesExtensions.DefaultMaterialExtensions; }
		}

		public override IconConfiguration IconConfiguration
		{
			get { return IconConfigurations.MaterialFileType; }
		}

		public override bool SupportsPreviews(FileExtension extention)
		{
			return true;
		}

		private static readonly Guid TypeGuid = Guid.Parse("21a08c20-2086-4de8-891a-279662a6fcd2");
	}

	/// <summary>
	/// 3D model extensions, saved under CustomModelFileTypes. The type cannot be deactivated and
	/// reports previews for every extension.
	/// </summary>
	internal class ModelItemType : ItemTypeBase
	{
		protected override ushort? SettingKey
		{
			get { return ItemTypeSystemSettingsKeys.CustomModelFileTypes; }
		}

		public override Guid Guid
		{
			get { return TypeGuid; }
		}

		public override ItemTypeID TypeID
		{
			get { return ItemTypeID.Model; }
		}

		public override string TypeName
		{
			// The identifier "3d" differs from the class name, so code that looks types up by
			// TypeName must use this value.
			get { return "3d"; }
		}

		public override string IconID
		{
			get { return "ModelItemTypeIconGeometry"; }
		}

		public override string DisplayName
		{
			get { return "3D file"; }
		}

		public override string DisplayNamePlural
		{
			// Gives "3D files".
			get { return DisplayName + "s"; }
		}

		public override bool CanBeDeactivated
		{
			get { return false; }
		}

		public override IEnumerable<FileExtension> DefaultExtensions
		{
			get { return ItemTypesExtensions.DefaultModelExtensions; }
		}

		public override IconConfiguration IconConfiguration
		{
			get { return IconConfigurations.ModelFileType; }
		}

		public override bool SupportsPreviews(FileExtension extention)
		{
			return true;
		}

		private static readonly Guid TypeGuid = Guid.Parse("ec43026e-fb7a-4bce-8dc8-006b5fb9bc61");
	}

	/// <summary>
	/// A catch-all type whose extensions all come from the OtherFileTypes setting. It can be
	/// deactivated and reports previews for every extension.
	/// </summary>
	internal class OtherItemType : ItemTypeBase
	{
		protected override ushort? SettingKey
		{
			get { return ItemTypeSystemSettingsKeys.OtherFileTypes; }
		}

		public override Guid Guid
		{
			get { return TypeGuid; }
		}

		public override ItemTypeID TypeID
		{
			get { return ItemTypeID.Other; }
		}

		public override string TypeName
		{
			get { return "other"; }
		}

		public override string IconID
		{
			get { return "OtherItemTypeIconGeometry"; }
		}

		public override string DisplayName
		{
			get { return "Other"; }
		}

		public override string DisplayNamePlural
		{
			get { return DisplayName + "s"; }
		}

		public override bool CanBeDeactivated
		{
			get { return true; }
		}

		/// <summary>
		/// Other has no defaults. All of its extensions come from the stored custom list.
		/// </summary>
		public override IEnumerable<FileExtension> DefaultExtensions
		{
			// An empty sequence leaves the constructor's set empty, and SetCustomExtensions then
			// makes the full set exactly the list it is given.
			get { return Enumerable.Empty<FileExtension>(); }
		}

		public override IconConfiguration IconConfiguration
		{
			get { return IconConfigurations.OtherFileType; }
		}

		public override bool SupportsPreviews(FileExtension extention)
		{
			return true;
		}

		private static readonly Guid TypeGuid = Guid.Parse("53f188bc-47c3-40b3-bbd3-bef022338c97");
	}
}
