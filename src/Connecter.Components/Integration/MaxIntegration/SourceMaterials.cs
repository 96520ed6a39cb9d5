namespace Connecter.Components.Integration.MaxIntegration
{
    /// <summary>
    /// Picks materials inside one asset file as pipe-separated strings. For example, two materials
    /// both named Wood at indices 0 and 3 are picked by Indices "0|3", which names alone cannot
    /// tell apart.
    /// </summary>
    public class SourceMaterials
    {
        /// <summary>
        /// A string of pipe separated integers that correspond to the indices of the desired materials.
        /// </summary>
        /// <remarks>
        /// A typical value of this method is "0|1|2". It is an enumeration of all the material indices.
        /// If there are 2 materials with the same name, they need to be distinguished and this is how it is achieved.
        /// </remarks>
        public string Indices { get; set; }
        /// <summary>
        /// A string of pipe separated materials names that correspond to the names of the materials.
        /// </summary>
        /// <remarks>
        /// A typical value of this method is "Something|With|Lots|Of|Pipes|In|Names|As|Well". It is an enumeration of names of all materials.
        /// If there are 2 or more materials with the same name, they need to be distinguished and this is how it is achieved.
        /// </remarks>
        public string Names { get; set; }
    }
}
