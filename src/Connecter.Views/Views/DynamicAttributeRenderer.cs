/*
 * Offers every known renderer as an entry in a collection view and keeps the selection in step
 * with the attribute's RendererInfo. When the attribute starts with no renderer, a "None" entry is
 * inserted at the top and selected. Selections are written back on each change in update-on-change
 * mode, or once from UpdateValueCore in deferred mode. Attribute changes reselect the matching
 * entry on the control's dispatcher. Disposal unhooks the selection handler only in the mode that
 * hooked it.
 */
using sybelio.Collections;
using Connecter.Model;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace Connecter.Views
{
    internal class DynamicAttributeRenderer : DynamicAttribute
    {
        /// <summary>
        /// Pairs a renderer with its display name. ToString returns the name, so the list can show
        /// entries without a template.
        /// </summary>
        class DynamicAttributeRendererEntry
        {
            internal readonly RendererInfo Renderer;

            public string Name { get; private set; }

            public DynamicAttributeRendererEntry(RendererInfo renderer) : this (renderer, renderer.ToString())
            {
            }

            public DynamicAttributeRendererEntry(RendererInfo renderer, string name)
            {
                Renderer = renderer;
                Name = name;
            }

            public override string ToString()
            {
                return Name;
            }
        }

        private readonly ObservableCollectionEx<DynamicAttributeRendererEntry> mItems;
        private readonly ListCollectionView mItemsCollectionView;

        public ICollectionView Items 
        { 
            get { return mItemsCollectionView; }
        }

        public DynamicAttributeRenderer(AttributesCreationArgs args) : base(args)
        {
            mItems = new ObservableCollectionEx<DynamicAttributeRendererEntry>(Renderers.AllRenderers.Select(i => new DynamicAttributeRendererEntry(i)));
            mItemsCollectionView = new ListCollectionView(mItems);

            var currentValue = mAccessor.GetValue<RendererInfo>();
            if (currentValue.IsNullOrNone())
            {
                // Added only at construction, and only when the starting value is empty.
                mItems.Insert(0, new DynamicAttributeRendererEntry(Renderers.None, "None"));
                mItemsCollectionView.MoveCurrentToFirst();
            }
            else
            {
                // If no entry matches, FirstOrDefault gives null and the view ends up with no
                // current item.
                mItemsCollectionView.MoveCurrentTo(mItems.FirstOrDefault(i => i.Renderer == currentValue));
            }

            if (UpdateMode == DynamicAttributesControlUpdateMode.UpdateOnChange)
            {
                // Live write-back is only hooked up in update-on-change mode; otherwise the pick is
                // written when UpdateValue is called (a dialog's OK).
                mItemsCollectionView.CurrentChanged += OnItemsCollectionViewCurrentChangedEventHandler;
            }
        }

        protected override void UpdateValueCore()
        {
            // UpdateOnChange has already written each pick through CurrentChanged.
            if (UpdateMode == DynamicAttributesControlUpdateMode.Deferred)
            {
                UpdatePropertyValueFromSelectedItems();
            }
        }

        protected override void OnAttributeValueChanged()
        {
            SyncValueWithAttribute();
        }

        private void UpdatePropertyValueFromSelectedItems()
        {
            mUpdateValueGuard.GuardAndActivate(() =>
            {
                var renderer = mItemsCollectionView.CurrentItem as DynamicAttributeRendererEntry;
                // CurrentItem is null when nothing is selected, and the attribute then keeps its
                // value. Picking the None entry writes Renderers.None.
                if (renderer != null)
                {
                    mAccessor.SetValue(renderer.Renderer);
                }
            });
        }

        private void SyncValueWithAttribute()
        {
            // Dispatcher.Invoke runs the reselection on the control's thread and blocks the caller
            // until it finishes.
            mUpdateValueGuard.GuardAndActivate(() => Control.Dispatcher.Invoke(() =>
            {
                var renderer = mAccessor.GetValue<RendererInfo>();
                if (renderer.IsNullOrNone())
                {
                    mItemsCollectionView.MoveCurrentToFirst();
                }
                else
                {
                    var selectedItem = mItems.FirstOrDefault(i => i.Renderer == renderer);
                    // An unknown renderer leaves the current selection unchanged.
                    if (selectedItem != null)
                    {
                        mItemsCollectionView.MoveCurrentTo(selectedItem);
                    }
                }
            }));
        }

        private void OnItemsCollectionViewCurrentChangedEventHandler(object sender, System.EventArgs e)
        {
            UpdatePropertyValueFromSelectedItems();
        }

        protected override void OnDispose()
        {
 	        base.OnDispose();
            // Matches the condition under which the handler was attached in the constructor.
            if (UpdateMode == DynamicAttributesControlUpdateMode.UpdateOnChange)
            {
                mItemsCollectionView.CurrentChanged -= OnItemsCollectionViewCurrentChangedEventHandler;
            }
        }
    }
}
