/*
 * Result of creating a dynamic subset from the current state. The private constructor leaves two
 * ways to get one: the Successful factory, which carries the new subset, or the shared
 * InvalidApplicationState instance, whose subset is null. IsSuccessful is computed from Status
 * rather than stored.
 */
namespace Connecter.Model.Items
{
    using Connecter.Model.BusinessObjects;

    public class CreateDynamicSubsetFromCurrentStateResult
    {
        #region Public Properties

        /// <summary>
        /// True only for the Successful status; any other status reads as false.
        /// </summary>
        public bool IsSuccessful => this.Status == CreateUpdateDynamicSubsetFromCurrentStateStatus.Successful;

        public IDynamicSubset DynamicSubset { get; private set; }

        public CreateUpdateDynamicSubsetFromCurrentStateStatus Status { get; private set; }

        #endregion Public Properties

        #region Public Methods

        public static CreateDynamicSubsetFromCurrentStateResult Successful(IDynamicSubset dynamicSubset)
        {
            return new CreateDynamicSubsetFromCurrentStateResult(CreateUpdateDynamicSubsetFromCurrentStateStatus.Successful, dynamicSubset);
        }


        #endregion Public Methods

        #region Private Constructors

        private CreateDynamicSubsetFromCurrentStateResult(CreateUpdateDynamicSubsetFromCurrentStateStatus status, IDynamicSubset dynamicSubset)
        {
            this.Status = status;
            this.DynamicSubset = dynamicSubset;
        }

        #endregion Private Constructors

        #region Public Fields

        /// <summary>
        /// One shared instance serves every invalid-state result, so callers should test Status
        /// rather than expect a fresh object. Its DynamicSubset is always null.
        /// </summary>
        public static readonly CreateDynamicSubsetFromCurrentStateResult InvalidApplicationState =
            new CreateDynamicSubsetFromCurrentStateResult(
                CreateUpdateDynamicSubsetFromCurrentStateStatus.InvalidApplicationState,
                null);

        #endregion Public Fields
    }
}
