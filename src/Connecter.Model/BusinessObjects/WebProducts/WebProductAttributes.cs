namespace Connecter.Model.BusinessObjects.WebProducts
{
    /// <summary>
    /// Attribute keys; each must stay distinct, because the number alone identifies which group
    /// list is meant.
    /// </summary>
    public static class WebProductAttributes
    {
        /// <summary>
        /// Represent hidden attribute buy group list.
        /// Key = PermeabilityIndex, Value = WebProductIdList
        /// </summary>
        public static readonly int Hidden = 1;
        /// <summary>
        /// Represent starred attribute buy group list.
        /// Key = PermeabilityIndex, Value = WebProductIdList
        /// </summary>
        public static readonly int Starred = 2;
        /// <summary>
        /// Represent sample attribute buy group list.
        /// Key = PermeabilityIndex, Value = WebProductIdList
        /// </summary>
        public static readonly int Sample = 3;
    }
}
