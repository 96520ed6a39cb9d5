/*
 * Extends a web product with its resource packages and a list of package sizes as strings.
 */
using sybelio;
using System.Collections.Generic;

namespace Connecter.Model.BusinessObjects.WebProducts
{
	public interface IDCWebProduct : IWebProduct
	{
		IEnumerable<IDCResourcePackage> ResourcePackages { get; }

		IEnumerable<string> ResourcePackageSizes { get; }
	}
}
