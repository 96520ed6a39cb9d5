/*
 * Video item type whose previews are reported as supported for every file extension.
 */
using Connecter.IO;

namespace Connecter.Model
{
    public class VideoItemType : ItemType
    {
        public override ItemTypeID TypeID { get { return ItemTypeID.Video; } }

        public override bool SupportsPreviews(FileExtension extention)
        {
            return true;
        }
    }
}
