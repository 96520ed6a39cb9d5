namespace Connecter.Model
{
    /// <summary>
    /// Collection of well known atomic state resources names.
    /// </summary>
    public static class CurrentStateServiceAtomicStateResources
    {
        /// <summary>
        /// Key into ICurrentStateServiceAtomicState.Resources for the selected items.
        /// </summary>
        public const string SelectedItems = nameof(SelectedItems);
    }
}
