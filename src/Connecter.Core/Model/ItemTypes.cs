/*
 * Concrete item types, each fixing its TypeID and answering whether a file extension supports
 * previews. Image types allow previews only for HDR, HDRI and EXR extensions, and unknown types
 * never do. Material, model and other types always do, whatever extension is passed.
 */
using Connecter.IO;

namespace Connecter.Model
{
    #region ImageItemType

    public class ImageItemType : ItemType
    {
        public override ItemTypeID TypeID { get { return ItemTypeID.Image; } }

        /// <summary>
        /// Any extension for which none of these three checks is true returns false, so other image
        /// formats report no preview support here.
        /// </summary>
        public override bool SupportsPreviews(FileExtension extention)
        {
            return extention.IsHDR() || extention.IsHDRI() || extention.IsEXR();
        }
    }

    #endregion

    #region MaterialItemType

    public class MaterialItemType : ItemType
    {
        public override ItemTypeID TypeID { get { return ItemTypeID.Material; } }

        public override bool SupportsPreviews(FileExtension extention)
        {
            return true;
        }
    }

    #endregion

    #region ModelItemType

    public class ModelItemType : ItemType
    {
        public override ItemTypeID TypeID { get { return ItemTypeID.Model; } }

        public override bool SupportsPreviews(FileExtension extention)
        {
            return true;
        }
    }

    #endregion

    #region OtherItemType

    public class OtherItemType : ItemType
    {
        public override ItemTypeID TypeID { get { return ItemTypeID.Other; } }

        public override bool SupportsPreviews(FileExtension extention)
        {
            return true;
        }
    }

    #endregion

    #region UnknownItemType

    public class UnknownItemType : ItemType
    {
        public override ItemTypeID TypeID { get { return ItemTypeID.Unknown; } }

        public override bool SupportsPreviews(FileExtension extention)
        {
            return false;
        }
    }

    #endregion
}
