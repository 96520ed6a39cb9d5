/*
 * Gives MEF-exported application components default behaviour. InheritedExport exports every
 * subclass as IApplicationComponent, Initialize keeps the component, and the lifecycle methods do
 * nothing until overridden.
 */
namespace Connecter.Extensibility
{
    using System.ComponentModel.Composition;

    [InheritedExport(typeof(IApplicationComponent))]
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
    }
}
