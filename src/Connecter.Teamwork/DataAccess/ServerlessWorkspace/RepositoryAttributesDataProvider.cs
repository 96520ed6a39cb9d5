/*
 * Exposes serverless repository attributes through MEF. It supplies the base class with a local
 * and a shared provider from its two factory overrides. The unqualified
 * SharedRepositoryAttributesDataProvider binds to the class in this same ServerlessWorkspace
 * namespace.
 */
using System.ComponentModel.Composition;
using Connecter.DataAccess;
using Connecter.Teamwork.DataAccess.Common;

namespace Connecter.Teamwork.DataAccess.ServerlessWorkspace
{
    [Export( typeof( IRepositoryAttributesDataProvider ) )]
    [Export( typeof( IReadOnlyRepositoryAttributesDataProvider ) )]
    [PartCreationPolicy( CreationPolicy.NonShared )]
    internal class RepositoryAttributesDataProvider : RepositoryAttributesDataProviderBase
    {
        /// <summary>
        /// Returns a fresh instance on each call rather than one created by composition.
        /// </summary>
        protected override LocalOrSharedRepositoryAttributesDataProviderBase CraeteLocalAttributesProvider()
        {
            return new LocalRepositoryAttributesDataProvider();
        }

        protected override LocalOrSharedRepositoryAttributesDataProviderBase CraeteSharedAttributesProvider()
        {
            return new SharedRepositoryAttributesDataProvider();
        }
    }

}
