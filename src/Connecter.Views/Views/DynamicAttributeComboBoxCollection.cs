/*
 * Presents an attribute's potential values as a selectable collection view for a combo box, and
 * writes the current selection back into the attribute. The constructor reads the collection
 * attribute once to build the list and preselect its current value. The write-back runs through a
 * delayed-operation helper, deferred or immediate depending on the control's setting. The factory
 * method returns null when the view has no items, so callers can leave out empty choices.
 */
using sybelio.Collections;
using System.ComponentModel;
using System.Windows.Data;

namespace Connecter.Views
{
    internal class DynamicAttributeComboBoxCollection : DynamicAttribute
    {
        public static DynamicAttributeComboBoxCollection CreateIfNotEmpty(AttributesCreationArgs args)
        {
            DynamicAttributeComboBoxCollection attribute = new DynamicAttributeComboBoxCollection(args);
            // An empty list of potential values yields null instead of an attribute.
            if (attribute.Attributes.IsEmpty)
            {
                return null;
            }
            return attribute;
        }

        private readonly DelayedOperationHelper mDelayedOperationHelper;
        private ObservableCollectionEx<object> mAttributes;
        private ListCollectionView mAttributesCollectionView;

        public ICollectionView Attributes
        {
            get
            {
                return mAttributesCollectionView;
            }
        }

        private DynamicAttributeComboBoxCollection(AttributesCreationArgs args) : base(args)
        {
            mAccessor.OnValue<ICollectionAttribute>(collection =>
            {
                mAttributes = new ObservableCollectionEx<object>(collection.PotentialValues);
                mAttributesCollectionView = new ListCollectionView(mAttributes);
                if (collection.Value != null)
                {
                    mAttributesCollectionView.MoveCurrentTo(collection.Value);
                }
            });
            // The lambda reads CurrentItem only when the operation runs, so a delayed update
            // writes the item that is current then, not the one current when it was scheduled.
            mDelayedOperationHelper = new DelayedOperationHelper(
                () => mAccessor.OnValue<ICollectionAttribute>(collection => collection.Value = mAttributesCollectionView.CurrentItem)
            );
        }

        protected override void UpdateValueCore()
        {
            // UpdateWithDelay chooses between scheduling the write-back and running it at once.
            if (Control.UpdateWithDelay)
            {
                mDelayedOperationHelper.StartDelayedOperation();
            }
            else
            {
                mDelayedOperationHelper.StartImmediateOperation();
            }
        }
    }

}
