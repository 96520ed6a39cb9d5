/*
 * Hosted-workspace composite attribute provider; it supplies the user-scoped local store and the
 * shared store that the common base routes between.
 */
using System.ComponentModel.Composition;
using Connecter.DataAccess;
using Connecter.Teamwork.DataAccess.Common;

namespace Connecter.Teamwork.DataAccess.HostedWorkspace
{
    [Export(typeof(IRepositoryAttributesDataProvider))]
    [Export(typeof(IReadOnlyRepositoryAttributesDataProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class RepositoryAttributesDataProvider : RepositoryAttributesDataProviderBase
    {
        /// <summary>
        /// Each composite gets its own new inner instance, in line with the non-shared creation
        /// policy.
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
