namespace Connecter.DataAccess.Cache
{
    /// <summary>
    /// Preview thumnails for material file
    /// </summary>
    internal class MatMaterialPreviewThumbnail
    {       
        /// <summary>
        /// ID the table
        /// </summary>
        public int ID
        {
            get; set;
        }

        /// <summary>
        /// The key is the MatFileFullPath
        /// </summary>
        public string MatFileFullPathEnc
        {
            get; set;
        }

        public int MaterialIndex
        {
            get; set;
        }

        /// <summary>
        /// Stored in the PreviewThumbnails table. Rows are read back by MatFileFullPathEnc, not by
        /// ID.
        /// </summary>
        public byte[] Data
        {
            get; set;
        }
    }
}
