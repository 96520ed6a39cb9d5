using System;
using System.Collections.Generic;
using System.IO;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.ItemsTypeSystem;

namespace Connecter.Model.ItemsTypeSystem
{
    /// <summary>
    /// Item type for script files. Its extension list can be customised through its own setting
    /// key, it can be switched off and every extension gets previews.
    /// </summary>
    internal class ScriptItemType : ItemTypeBase
    {
        /// <summary>
        /// Fixed id that identifies this type. Changing it would detach anything that refers to the
        /// type by this value.
        /// </summary>
        private static readonly Guid TypeGuid = Guid.Parse("459d7e71-9b8c-4476-9b60-c4eaa40ec7f0");

        protected override ushort? SettingKey
        {
            // Selects the setting that holds the user's custom script extensions, kept apart from
            // the video setting.
            get { return ItemTypeSystemSettingsKeys.CustomScriptFileTypes; }
        }

        /// <summary>
        ///  Internal item type id for this type.
        /// </summary>
        public override Guid Guid
        {
            get
            {
                return TypeGuid;
            }
        }

        /// <summary>
        ///  Specifies to witch type this definaiton applies to.
        /// </summary>
        public override ItemTypeID TypeID
        {
            get { return ItemTypeID.Script; }
        }

        /// <summary>
        ///  String to write to the aed file when writing this type.
        /// </summary>
        public override string TypeName
        {
            // Written to the aed file, so changing it changes what stored files say for this type.
            get { return "script"; }
        }

        /// <summary>
        ///  Resource id for this item type's icon.
        /// </summary>
        public override string IconID
        {
            get { return "ScriptItemTypeIconGeometry"; }
        }
        /// <summary>
        ///  Human readable type name.
        /// </summary>
        public override string DisplayName
        {
            get { return "Script"; }
        }

        /// <summary>
        ///  Human readable type name in the plural.
        /// </summary>
        public override string DisplayNamePlural
        {
            // Appends "s" to the display name, giving "Scripts".
            get { return string.Format("{0}s", DisplayName); }
        }

        /// <summary>
        ///  Specify wether this type can be deactivated.
        /// </summary>
        public override bool CanBeDeactivated
        {
            get { return true; }
        }

        /// <summary>
        ///  Specified all the default extensions of this type.
        /// </summary>
        public override IEnumerable<FileExtension> DefaultExtensions
        {
            get { return ItemTypesExtensions.DefaultScriptExtensions; }
        }

        /// <summary>
        ///  File type icon for this type.
        /// </summary>
        public override Connecter.IconConfiguration IconConfiguration
        {
            get
            {
                return IconConfigurations.ScriptFileType;
            }
        }

        /// <summary>
        ///  Check if a given file extention supports previews.
        /// </summary>
        /// <param name="extention"></param>
        /// <returns></returns>
        public override bool SupportsPreviews(FileExtension extention)
        {
            // Previews are offered for every extension of this type; the argument is not looked
            // at.
            return true;
        }
    }
}
