/*
 * Exposes DCResourcePackage rows through the base provider with no eager loading, so queries
 * return only the package entities themselves.
 */
using System.ComponentModel.Composition;
using System.Data.Objects;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.DataAccess.WebProducts;
using Connecter.DataAccess;

namespace Connecter.Personal.DataAccess.WebProducts
{    
    /// <summary>
    /// The three exports let MEF hand out this one class under the read-only, common and full
    /// package provider contracts.
    /// </summary>
    [Export(typeof(IReadOnlyDcResourcePackagesDataProvider<DCResourcePackage>))]
    [Export(typeof(ICommonDataProvider<DCResourcePackage>))]
    [Export(typeof(IDcResourcePackagesDataProvider<DCResourcePackage>))]
    internal class DCResourcePackagesDataProvider : WebProductsDataProviderBase<DCResourcePackage>, IDcResourcePackagesDataProvider<DCResourcePackage>
    {
        protected override ObjectSet<DCResourcePackage> ObjectSet
        {
            get
            {
                return this.ConreteContext.DCResourcePackages;
            }
        }
    }
}
