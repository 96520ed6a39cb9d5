/*
 * An exported application component that listens for item path changes once Start is called. When
 * the file name changes, it clears the item's cached token sequence and match patterns on a
 * background task.
 */
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Connecter.Extensibility;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;

namespace Connecter.ViewModels.Gallery
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IApplicationComponent))]
    internal class PatternsCacheInvalidator : ApplicationComponentBase
    {
        #region Methods

        public override void Start()
        {
            MessageBus.RegisterEventHandler<ItemFullPathChanged>(OnItemFullPathChangedEventHandler);
        }

        private void OnItemFullPathChangedEventHandler(ItemFullPathChanged evnt)
        {
            // The caches are built from FileName only, so a path change that keeps the same file
            // name leaves them in place.
            if (evnt.Item.FileName != evnt.OldItemPath.FileName)
            {
                Task.Run(() =>
                {
                    evnt.Item.ClearCachedTokenSequence();
                    evnt.Item.ClearGeneratedMatchPatterns();
                });
            }
        } 

        #endregion Methods
    }
}
