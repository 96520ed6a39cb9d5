/*
 * Supplies default lifecycle members for IApplicationComponent. Initialize answers Keep so that
 * AppComponentsManager retains the component, and every other phase does nothing unless
 * overridden.
 */
namespace Connecter.Extensibility
{
    public abstract class ApplicationComponentBase : IApplicationComponent
    {
        public virtual AppComponentInitResult Initialize()
        {
            return AppComponentInitResult.Keep;
        }

        public virtual void Start()
        {
        }

        public virtual void BeforeShutDown()
        {
        }

        public virtual void ShutDown()
        {
        }

        public virtual void ReleaseResources()
        {
        }
    }
}
