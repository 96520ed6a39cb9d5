/*
 * Adds the resource package that a web product file belongs to.
 */
using sybelio;

namespace Connecter.Model.BusinessObjects.WebProducts
{
    public interface IDCWebProductFile : IWebProductFile
    {        
		IDCResourcePackage DCResourcePackage { get; }
    }
}
