namespace Connecter.Model.WebProducts.DC
{
    using Connecter.Model.BusinessObjects.WebProducts;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Supply action that asynchronously returns SupplyResults of IWebProduct items and accepts a
    /// cancellation token.
    /// </summary>
    internal interface IDCWebProductsSupplyAction
    {
        Task<SupplyResults<IWebProduct>> SupplyAsync(CancellationToken cancellation);
    }
}
