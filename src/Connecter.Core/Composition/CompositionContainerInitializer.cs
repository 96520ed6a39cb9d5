namespace Connecter.Composition
{
    /// <summary>
    /// Lets the application choose the composer the container is built from (for example the
    /// directories and plug-in assemblies to load); without one the default composers are used.
    /// </summary>
    public static class CompositionContainerInitializer
    {
        internal static IComposer Composer { get; private set; }

        /// <summary>
        /// Takes effect for the next container: an existing one is dropped.
        /// </summary>
        public static void ApplyComposer(IComposer composer)
        {
            Composer = composer;
            ViewModelRepository.Reset();
        }
    }
}
