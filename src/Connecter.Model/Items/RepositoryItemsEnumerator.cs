/*
 * Abstract base that declares a single asynchronous entry point, StartAsync. Subclasses supply the
 * actual enumeration.
 */
using Connecter.Model.BusinessObjects;
using System.Threading.Tasks;

namespace Connecter.Model.Items
{
    public abstract class RepositoryItemsEnumerator
    {
        //---------------------------------------------------------------------------------------------------------------------
        // Methods
        //---------------------------------------------------------------------------------------------------------------------

        public abstract Task StartAsync();
    }
}
