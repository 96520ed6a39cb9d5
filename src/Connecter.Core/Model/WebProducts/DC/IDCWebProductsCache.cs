using System.Collections.Generic;
using System.Linq;

using Connecter.Model.BusinessObjects.WebProducts;

namespace Connecter.Model.WebProducts.DC
{
    /// <summary>
    /// Provides access to application's cached WebProducts.
    /// WebProducts are cached in order to be accessible while the user is offline. If the cache is not valid, the user will not be able to
    /// use the offline mode. 
    /// Products are loaded from cache only if the last cache refresh resulted in success.
    /// </summary>
    public interface IDCWebProductsCache
    {
        /// <summary>
        /// If IsValid is false, products should not be served from the cache, and offline mode is
        /// then unavailable.
        /// </summary>
        bool IsValid { get; }

        void Initialize();
        void ShutDown();

        void Clear();

        IEnumerable<IWebProduct> GetSampleProducts();
        IEnumerable<IWebProduct> GetUserProducts();
        IEnumerable<IWebProduct> GetProducts();
        /// <summary>
        /// The params form also accepts no ids at all.
        /// </summary>
        IEnumerable<IWebProduct> GetProducts(params long[] ids);
        /// <summary>
        /// Category identifiers are bytes, which limits them to the range 0 to 255.
        /// </summary>
        IEnumerable<IWebProduct> GetProducts(byte categoryID);

        /// <summary>
        /// The boolean result reports whether the update was applied. Per the summary, the cache is
        /// used only after a successful refresh.
        /// </summary>
        bool UpdateCache(IEnumerable<IWebProduct> products);
    }
}
