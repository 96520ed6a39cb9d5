namespace Connecter.Components.Integration.MaxIntegration
{
    /// <summary>
    /// Request to delete materials from one asset file. The pick uses the same pipe-separated form
    /// as SourceMaterials, but as two flat strings rather than a SourceMaterials object.
    /// </summary>
    public class DeleteMaterialsMessagePayload
    {
        public string AssetFullPath { get; set; }
        /// <summary>
        /// A string of pipe separated integers that correspond to the indices of the materials to be deleted.
        /// </summary>
        /// <remarks>
        /// A typical value of this method is "0|1|2". It is an enumeration of all the material indices.
        /// If there are 2 materials with the same name, they need to be distinguished and this is how it is achieved.
        /// </remarks>
        public string Indices { get; set; }
        /// <summary>
        /// A string of pipe separated materials names that correspond to the names of the materials to be deleted.
        /// </summary>
        /// <remarks>
        /// A typical value of this method is "Something|With|Lots|Of|Pipes|In|Names|As|Well". It is an enumeration of names of all materials to be deleted.
        /// If there are 2 or more materials with the same name, they need to be distinguished and this is how it is achieved.
        /// </remarks>
        public string Names { get; set; }


        public DeleteMaterialsMessagePayload() { }

        /// <summary>
        /// Takes already joined strings; callers join the values with '|' themselves, so indices 2
        /// and 5 become "2|5".
        /// </summary>
        public DeleteMaterialsMessagePayload(string assetFullPath, string indices, string names)
        {
            AssetFullPath = assetFullPath;
            Indices = indices;
            Names = names;
        }
    }
}
