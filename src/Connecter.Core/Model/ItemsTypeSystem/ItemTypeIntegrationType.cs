/*
 * String keys for groups of item types. The values are lowercase tokens rather than the member
 * names; for example, Model is "3d".
 */
namespace Connecter.Model.ItemsTypeSystem
{
    /// <summary>
    /// Defines logical groups of item types.
    /// </summary>
    public static class ItemTypeIntegrationType
    {
        /// <summary>
        /// Unknown and Other share the value "other", so a stored or compared string cannot tell
        /// the two apart.
        /// </summary>
        public const string Unknown = "other";
        public const string Model = "3d";
        public const string Material = "material";
        public const string Image = "image";
        public const string Other = "other";
        public const string Video = "video";
        public const string Audio = "audio";
        public const string BIM = "bim";
        public const string CAD = "cad";
        public const string Script = "script";
    }
}
