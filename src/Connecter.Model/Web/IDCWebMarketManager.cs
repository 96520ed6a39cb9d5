namespace Connecter.Model.Web
{
    /// <summary>
    /// The web market of the DC store (its categories), as IDCWebProductsManager is its products
    /// manager. The web categories tree supplies its categories through it.
    /// </summary>
    public interface IDCWebMarketManager : IWebMarketManager
    {
    }
}
