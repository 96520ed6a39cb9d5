using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.ItemsTypeSystem;

namespace Connecter.Model.ItemsTypeSystem
{
    /// <summary>
    /// Fallback type for files that match no other type. It has no extensions, no icon and no
    /// previews, and it cannot be switched off.
    /// </summary>
    internal class UnknownItemType : ItemTypeBase
    {
        /// <summary>
        /// Fixed id that identifies this type. Changing it would detach anything that refers to the
        /// type by this value.
        /// </summary>
        private static readonly Guid TypeGuid = Guid.Parse("c3aaa401-5d3d-4069-97fa-865d492ea6a5");

        protected override ushort? SettingKey
        {
            // Null means there is no setting for custom extensions, so this type's extension list
            // cannot be changed by the user.
            get { return null; }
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
            get { return ItemTypeID.Unknown; }
        }

        /// <summary>
        ///  String to write to the aed file when writing this type.
        /// </summary>
        public override string TypeName
        {
            // Written to the aed file as "other", which differs from the display name "Unknown".
            get { return "other"; }
        }

        /// <summary>
        ///  Resource id for this item type's icon.
        /// </summary>
        public override string IconID
        {
            // No icon resource id is given, which matches the empty icon configuration below.
            get { return String.Empty; }
        }
        /// <summary>
        ///  Human readable type name.
        /// </summary>
        public override string DisplayName
        {
            get { return "Unknown"; }
        }

        /// <summary>
        ///  Human readable type name in the plural.
        /// </summary>
        public override string DisplayNamePlural
        {
            // "Unknown" has no plural form, so the singular display name is reused.
            get { return DisplayName; }
        }

        /// <summary>
        ///  Specify wether this type can be deactivated.
        /// </summary>
        public override bool CanBeDeactivated
        {
            // Stays active at all times so that unmatched files still have a type.
            get { return false; }
        }

        /// <summary>
        ///  Specified all the default extensions of this type.
        /// </summary>
        public override IEnumerable<FileExtension> DefaultExtensions
        {
            // Files reach this type only by matching nothing else, so it has no extensions of its
            // own.
            get { return Enumerable.Empty<FileExtension>(); }
        }

        /// <summary>
        ///  File type icon for this type.
        /// </summary>
        public override Connecter.IconConfiguration IconConfiguration
        {
            get
            {
                return Connecter.IconConfiguration.Empty;
            }
        }

        /// <summary>
        ///  Check if a given file extention supports previews.
        /// </summary>
        /// <param name="extention"></param>
        /// <returns></returns>
        public override bool SupportsPreviews(FileExtension extention)
        {
            // No file of this type ever gets a preview, whatever its extension.
            return false;
        }
    }
}
