using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    /// <summary>
    /// Base class for effectful actions performed on the duplication items list.
    /// </summary>
    abstract class ItemsActionBaseImpl
    {
        /// <summary>
        /// User display name and action description.
        /// </summary>
        public virtual Connecter.Model.TransationType TransationType
        {
            // Actions that do not override this report Connecter.Model.TransationType.Exclusive.
            get { return Connecter.Model.TransationType.Exclusive; }
        }
                
        /// <summary>
        /// Target items effected by running the operation.
        /// </summary>
        public IEnumerable<IBaseItem> TargetItems { get; private set; }

        /// <summary>
        /// Transasction manager, Map item actions to undo / redo oparations.
        /// </summary>
        protected readonly ITransactionManager mTransactionManager;

        /// <summary>
        /// Permissions manager.
        /// Defines a general permissions system
        /// </summary>
        protected readonly IPermissionsManager mPermissionsManager;

        /// <summary>
        /// Permissions local 
        /// </summary>
        public abstract string Permissions { get; }


        /// <summary>
        /// The managers and target items are stored exactly as passed in, with no null checks.
        /// TargetItems is kept as the given sequence and is not copied, so a lazy sequence is
        /// evaluated each time it is enumerated.
        /// </summary>
        protected ItemsActionBaseImpl(ITransactionManager transactionManager, IPermissionsManager permissionsManager, IEnumerable<IBaseItem> targetItems)
        {
            mTransactionManager = transactionManager;
            mPermissionsManager = permissionsManager;
            TargetItems = targetItems;
        }
    }
}
