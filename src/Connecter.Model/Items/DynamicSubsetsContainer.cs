/*
 * Exposes a container of IDynamicSubset entities to MEF composition; all its behavior comes from
 * EntitiesContainerBase.
 */
using System.ComponentModel.Composition;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    /// <summary>
    /// The Shared policy gives both exports the same instance within one composition container.
    /// </summary>
    [Export(typeof(DynamicSubsetsContainer))][PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDynamicSubsetsContainer))]
    internal class DynamicSubsetsContainer : EntitiesContainerBase<IDynamicSubset>, IDynamicSubsetsContainer
    {
    }
}
