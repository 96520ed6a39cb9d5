namespace Connecter.Model.BusinessObjects.WebProducts
{
    /// <summary>
    /// A web product of the CGC store; it has no files of its own.
    /// </summary>
    public interface ICGCWebProduct : IWebProduct
    {
    }
}
