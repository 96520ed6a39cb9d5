/*
 * Serves tag attributes from the local database for a serverless workspace, with every operation
 * inherited from TagAttributesDataProviderBase.
 */
using Connecter.DataAccess;

namespace Connecter.Teamwork.DataAccess.ServerlessWorkspace
{
    internal class LocalTagAttributesDataProvider : TagAttributesDataProviderBase
    {
        public override double SavingChangesOrderingPriority => DataProviderSavingChangedOrderingPriorities.TagAttributes;

        public LocalTagAttributesDataProvider() : base( TargetResources.LocalDatabase )
        {
        }
    }
}
