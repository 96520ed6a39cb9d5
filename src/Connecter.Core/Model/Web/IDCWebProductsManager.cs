/*
 * Extends the web products manager with an asynchronous count of sample products.
 */
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects.WebProducts;

namespace Connecter.Model.Web
{
    public interface IDCWebProductsManager : IWebProductsManager
    {
        Task<int> GetSampleProductsCountAsync();
    }
}
