using Connecter.Common;

namespace Connecter.Composition
{
    /// <summary>
    /// The single place the container lives: built on first use with the composer the application
    /// applied, else the run-time composer (every assembly in the application folder) or, in a
    /// designer, the design-time one.
    /// </summary>
    internal class ViewModelRepository
    {
        private static readonly object mLock = new object();
        private static ViewModelRepository mInstance;

        public static ViewModelRepository Instance
        {
            get
            {
                EnsureContainer();
                return mInstance;
            }
        }

        public static void EnsureContainer()
        {
            lock (mLock)
            {
                if (mInstance != null) return;

                // An applied composer comes from the running application, so it is run time.
                IComposer composer = CompositionContainerInitializer.Composer;
                var isDesignTime = composer == null && Designer.IsInDesignMode;
                if (composer == null)
                    composer = isDesignTime ? new DefaultDesignTimeComposer() : new DefaultRuntimeComposer();
                mInstance = new ViewModelRepository(new MEFedMVVMResolver(composer, isDesignTime));
            }
        }

        public static void Reset()
        {
            lock (mLock)
            {
                if (mInstance != null)
                    mInstance.Resolver.Container.Dispose();
                mInstance = null;
            }
        }

        public MEFedMVVMResolver Resolver { get; private set; }

        private ViewModelRepository(MEFedMVVMResolver resolver)
        {
            Resolver = resolver;
        }
    }
}
