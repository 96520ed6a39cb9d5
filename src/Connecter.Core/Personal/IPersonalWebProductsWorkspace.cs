namespace Connecter.Personal
{
    /// <summary>
    /// The web products workspace of the personal module (kept in the user's own folder).
    /// </summary>
    public interface IPersonalWebProductsWorkspace : IWebProductsWorkspace
    {
    }
}
