/*
 * Sets a new value on a custom property instance inside one concurrent, committed transaction. It
 * writes the value to the workspace's stored instance first and then to the in-memory instance.
 * The params object carries the instance and the value, and the action skips both writes when the
 * value already matches.
 */
namespace Connecter.Model.Items.CustomProperties
{
    using System.Threading.Tasks;
    using Connecter.DataAccess;
    using Connecter.Model.BusinessObjects;

    internal class SetCustomPropertyValueAction
    {
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly SetCustomPropertyValueActionParams mParams;

        public SetCustomPropertyValueAction(ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider, SetCustomPropertyValueActionParams prms)
        {
            this.mTransactionManager = transactionManager;
            this.mWorkspaceServiceProvider = workspaceServiceProvider;
            this.mParams = prms;
        }

        public Task ExecueAsync()
        {
            return this.mTransactionManager.ExecuteConcurrentTransactionAsync(TransactionOptions.Commit, async tx =>
            {
                // An equal value ends the transaction body early, so neither the workspace store
                // nor the model instance is written.
                if (this.mParams.CustomProperty.IsValueEqualTo(this.mParams.Value))
                    return;

                // The workspace save is awaited before SetValue runs, so the stored value changes
                // before the model does.
                await this.UpdatePropertyInWorkspaceAsync().ConfigureAwait(false);
                this.mParams.CustomProperty.SetValue(tx, this.mParams.Value);
            });
        }

        private Task UpdatePropertyInWorkspaceAsync()
        {
            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, (ctx) =>
            {
                // If the workspace holds no instance with this ID, nothing is stored, but the
                // model's SetValue still runs afterwards.
                var pi = ctx.CustomPropertyInstancesDataProvider().GetByID(this.mParams.CustomProperty.ID);

                if (pi != null)
                {
                    // Shared values are handed over as objects; any other value is first turned
                    // into a string by the property's definition.
                    if (mParams.Value is ISharedCustomPropertyValue)
                    {
                        var scpv = (ISharedCustomPropertyValue)mParams.Value;
                        pi.UpdateSharedValue(scpv);
                    }
                    else
                        pi.UpdateValue(mParams.CustomProperty.Definition.ValueAsString(mParams.Value));
                }
            });
        }
    }

    internal class SetCustomPropertyValueActionParams
    {
        public CustomPropertyInstance CustomProperty { get; private set; }

        public object Value { get; private set; }

        public SetCustomPropertyValueActionParams(CustomPropertyInstance customProperty, object value)
        {
            this.CustomProperty = customProperty;
            this.Value = value;
        }
    }
}
