/*
 * A WPF control that builds editable attribute entries from whatever object is assigned to
 * AttributesHolder, groups them, and keeps them in step with that object's add and remove
 * notifications. Attributes come from factories, are grouped by their Group key and ordered by
 * OrderingPriority, and the groups sit in mGroups behind a collection view sorted by
 * OrderableComparer. Loading and event subscription follow the control's Loaded and Unloaded
 * events and any change of holder, with two flags preventing a second load or a second
 * subscription. The change handlers run on the UI thread, add or remove attributes, drop groups
 * that become empty, and recompute which group shows a separator.
 */
using Connecter.Common;
using Connecter.Components;
using Connecter.Composition;
using Connecter.Controls;
using Connecter.Model.BusinessObjects;
using Connecter.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using sybelio.Collections;
using sybelio.Diagnostics;

namespace Connecter.Views
{
    public class DynamicAttributesControl : Control
    {
        #region Fields

        /// <summary>
        /// True from the end of LoadAttributes until UnloadAttributes runs. It makes
        /// UnloadAttributes do nothing when nothing is loaded, and makes ReloadAttributes skip when
        /// groups already exist.
        /// </summary>
        bool mAreAttributesLoaded;
        /// <summary>
        /// Stops HookToEvents from subscribing the same handlers twice.
        /// </summary>
        bool mIsHookedToEvents;
        /// <summary>
        /// The holder cast to each interface it implements, so either field may be null. They are
        /// kept so the handlers can be detached from the same object after AttributesHolder
        /// changes.
        /// </summary>
        IParameterSet mParameterSet;
        IContainCustomProperties mCustomPropertiesItem;
        /// <summary>
        /// Backing list that all code changes. Bindings see it only through mGroupsCollectionView,
        /// which shows it sorted.
        /// </summary>
        readonly ObservableCollectionEx<DynamicAttributesGroup> mGroups;
        readonly ListCollectionView mGroupsCollectionView;

        #endregion //Fields

        #region Properties

        public ICollectionView Groups
        {
            get { return mGroupsCollectionView; }
        }

        public event sybelio.SingleValueArgsEventHandler<DynamicAttributeObjectEditModeData> EditModeEntered;

        #region DPs

        public static readonly DependencyProperty AttributesHolderProperty =
           DependencyProperty.Register("AttributesHolder",
                                       typeof(object),
                                       typeof(DynamicAttributesControl),
                                       new PropertyMetadata(null, OnAttributesHolderChanged));

        public object AttributesHolder
        {
            get { return this.GetValue(AttributesHolderProperty); }
            set { this.SetValue(AttributesHolderProperty, value); }
        }

        static void OnAttributesHolderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (DynamicAttributesControl)d;
            c.OnAttributesHolderChanged(e.NewValue);
        }

        /// <summary>
        /// The old holder's groups are unloaded and its events unhooked before the fields are
        /// overwritten, because UnhookFromEvents finds the old object through those fields. If the
        /// control is not loaded yet, loading is left to OnLoaded.
        /// </summary>
        void OnAttributesHolderChanged(object newValue)
        {
            UnloadAttributes();
            UnhookFromEvents();

            mParameterSet = null;
            mCustomPropertiesItem = null;

            if (newValue != null)
            {
                mParameterSet = newValue as IParameterSet;
                mCustomPropertiesItem = newValue as IContainCustomProperties;

                if (IsLoaded)
                {
                    LoadAttributes(newValue);
                    HookToEvents();
                }
            }
        }

        public static readonly DependencyProperty UpdateModeProperty =
           DependencyProperty.Register("UpdateMode",
                                       typeof(DynamicAttributesControlUpdateMode),
                                       typeof(DynamicAttributesControl),
                                       new PropertyMetadata(DynamicAttributesControlUpdateMode.UpdateOnChange));

        public DynamicAttributesControlUpdateMode UpdateMode
        {
            get { return (DynamicAttributesControlUpdateMode)this.GetValue(UpdateModeProperty); }
            set { this.SetValue(UpdateModeProperty, value); }
        }

        public static readonly DependencyProperty UpdateWithDelayProperty =
          DependencyProperty.Register("UpdateWithDelay",
                                      typeof(bool),
                                      typeof(DynamicAttributesControl),
                                      new PropertyMetadata(false));

        public bool UpdateWithDelay
        {
            get { return (bool)this.GetValue(UpdateWithDelayProperty); }
            set { this.SetValue(UpdateWithDelayProperty, value); }
        }

        public static readonly DependencyProperty IsReadOnlyProperty =
        DependencyProperty.Register("IsReadOnly",
                                    typeof(bool),
                                    typeof(DynamicAttributesControl),
                                    new PropertyMetadata(false, OnIsReadOnlyChanged));

        static void OnIsReadOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (DynamicAttributesControl)d;
            c.OnIsReadOnlyChanged((bool)e.NewValue);
        }

        public bool IsReadOnly
        {
            get { return (bool)this.GetValue(IsReadOnlyProperty); }
            set { this.SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Every loaded attribute is told to re-evaluate its read-only state. When nothing is
        /// loaded, mGroups is empty and this does nothing.
        /// </summary>
        void OnIsReadOnlyChanged(bool newValue)
        {
            foreach (var att in mGroups.SelectMany(g => g.AttributesInternal))
            {
                att.ControlIsReadOnlyChanged();
            }
        }

        #endregion //DPs

        #endregion //Properties

        #region Events

        /// <summary>
        /// The delegate is copied to a local so it cannot become null between the check and the
        /// call.
        /// </summary>
        void RaiseEditModeEnteredEvent(DynamicAttributeObjectEditModeData obj)
        {
            var handler = EditModeEntered;
            if (handler != null)
            {
                handler(this, new sybelio.SingleValueEventArgs<DynamicAttributeObjectEditModeData>(obj));
            }
        }

        #endregion //Events

        #region Construction + Destruction

        public DynamicAttributesControl()
        {
            mGroups = new ObservableCollectionEx<DynamicAttributesGroup>();
            mGroupsCollectionView = new ListCollectionView(mGroups);
            // The sort is set before any group is added, so the view orders groups from the start.
            mGroupsCollectionView.CustomSort = OrderableComparer.Instance;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        #endregion //Construction + Destruction

        #region Methods

        /// <summary>
        /// Lets attributes that belong to this control raise EditModeEntered with the attribute
        /// name and its object.
        /// </summary>
        internal void EnterEditMode(string name, object obj)
        {
            RaiseEditModeEnteredEvent(new DynamicAttributeObjectEditModeData(name, obj));
        }

        public void UpdateValues()
        {
            foreach (var group in mGroups)
            {
                group.UpdateValues();
            }
        }

        /// <summary>
        /// When the control is not loaded, attributes are built from AttributesHolder just for this
        /// check, and the finally block unloads only what this call loaded. The result holds the
        /// titles of required attributes with no value set in the UI. For example, if required
        /// "Name" is empty and required "Code" is filled, the result contains only "Name". Any
        /// exception is logged on a background task and reported as no required attributes.
        /// </summary>
        public CheckRequiredAttributesResult CheckRequiredAttributes()
        {
            var attributesLoaded = false;
            try
            {
                if (!IsLoaded)
                {
                    LoadAttributes(AttributesHolder);
                    attributesLoaded = true;
                }

                var missingAttributes = mGroups.SelectMany(g => g.AttributesInternal)
                                               .Where(a => a.IsRequired && !a.IsValueSetInUIControl)
                                               .Select(a => a.Title)
                                               .ToArray();

                return new CheckRequiredAttributesResult(missingAttributes);
            }
            catch (Exception e)
            {
                Task.Run(() =>
                {
                    Log.Error(e, "Error while checking required attributes");
                });

                return CheckRequiredAttributesResult.NoRequiredAttributes();
            }
            finally
            {
                if (attributesLoaded)
                {
                    UnloadAttributes();
                }
            }
        }

        /// <summary>
        /// Attributes are grouped by their Group key, and each group's attributes are sorted by
        /// ascending OrderingPriority. Every group gets the comparer chosen for this holder.
        /// ToArray runs the query once, so each group is built only once before it is added.
        /// Separators are computed after all groups are in place.
        /// </summary>
        void LoadAttributes(object attributesHoler)
        {
            var attributes = DynamicAttributeFactory.Create(attributesHoler, DynamicAttributesCreationOptions.None(this));

            var groups = from s in attributes
                         group s by s.Group into g
                         select new DynamicAttributesGroup(g.Key, g.OrderBy(s => s.OrderingPriority).ToArray(), GetComparer(attributesHoler));

            foreach (var group in groups.ToArray())
            {
                mGroups.Add(group);
            }

            RefreshSeparatorsVisibility();

            mAreAttributesLoaded = true;
        }

        /// <summary>
        /// Holders with custom properties sort their entries by title, and all others use the
        /// ordering comparer. The type check comes first, so a holder that implements both
        /// interfaces gets the title comparer.
        /// </summary>
        IComparer GetComparer(object attributesHoler)
        {
            var c = attributesHoler is IContainCustomProperties ?
                                        (IComparer)IContainTitleComparer.Instance :
                                        OrderableComparer.Instance;
            return c;
        }

        /// <summary>
        /// Called from OnLoaded. The guard stops a repeated Loaded event from adding duplicate
        /// groups while groups are already present.
        /// </summary>
        void ReloadAttributes()
        {
            if (mAreAttributesLoaded)
            {
                return;
            }

            var dataSource = AttributesHolder;
            if (dataSource != null)
            {
                LoadAttributes(AttributesHolder);
            }
        }

        /// <summary>
        /// Each group is disposed before the list is cleared, because after Clear the control no
        /// longer holds a reference to them.
        /// </summary>
        void UnloadAttributes()
        {
            if (!mAreAttributesLoaded)
            {
                return;
            }

            foreach (var group in this.mGroups)
            {
                group.Dispose();
            }

            mGroups.Clear();
            mAreAttributesLoaded = false;
        }

        /// <summary>
        /// Subscribes only to the interfaces the current holder implements, which may be one, both
        /// or neither.
        /// </summary>
        void HookToEvents()
        {
            if (mIsHookedToEvents)
                return;

            if (mParameterSet is object)
            {
                mParameterSet.ParamsAdded += OnParameterSetParamsAddedEventHandler;
                mParameterSet.ParamsRemoved += OnParameterSetParamsRemovedEventHandler;
            }

            if (mCustomPropertiesItem is object)
            {
                mCustomPropertiesItem.CustomPropertiesAdded += OnCustomPropertyAddedEventHandler;
                mCustomPropertiesItem.CustomPropertiesRemoved += OnCustomPropertyRemovedEventHandler;
            }

            mIsHookedToEvents = true;
        }

        /// <summary>
        /// This method has no guard flag and uses whatever objects the fields hold. It must
        /// therefore run before the fields are reassigned to a new holder.
        /// </summary>
        void UnhookFromEvents()
        {
            if (mParameterSet is object)
            {
                mParameterSet.ParamsAdded -= OnParameterSetParamsAddedEventHandler;
                mParameterSet.ParamsRemoved -= OnParameterSetParamsRemovedEventHandler;
            }

            if (mCustomPropertiesItem is object)
            {
                mCustomPropertiesItem.CustomPropertiesAdded -= OnCustomPropertyAddedEventHandler;
                mCustomPropertiesItem.CustomPropertiesRemoved -= OnCustomPropertyRemovedEventHandler;
            }

            mIsHookedToEvents = false;
        }

        /// <summary>
        /// Finds a group by comparing Group keys with ==. A missing group is created empty with the
        /// current holder's comparer and appended to mGroups, and the sorted view decides where it
        /// appears.
        /// </summary>
        DynamicAttributesGroup GetOrAddGroupFor(DynamicAttribute attribute)
        {
            var group = mGroups.FirstOrDefault(g => g.Group == attribute.Group);
            if (group is null)
            {
                group = new DynamicAttributesGroup(attribute.Group, GetComparer(AttributesHolder));
                mGroups.Add(group);
            }

            return group;
        }

        /// <summary>
        /// Every group shows a separator except the last one in the view's sorted order. For
        /// example, with view order A, B, C, groups A and B show it and C does not. The view is
        /// used instead of mGroups because sorting decides which group comes last. When there are
        /// no groups, nothing changes.
        /// </summary>
        void RefreshSeparatorsVisibility()
        {
            if (mGroups.Count > 0)
            {
                foreach (DynamicAttributesGroup group in mGroupsCollectionView)
                {
                    group.ShowSeparator = true;
                }

                var g = (DynamicAttributesGroup)mGroupsCollectionView.GetItemAt(mGroupsCollectionView.Count - 1);
                g.ShowSeparator = false;
            }
        }

        #endregion //Methods

        #region Event Handlers

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            ReloadAttributes();
            HookToEvents();
        }

        /// <summary>
        /// Both the attributes and the subscriptions are torn down, so holder events no longer
        /// change an off-screen control. The holder fields stay set so a later Loaded can hook to
        /// them again.
        /// </summary>
        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            UnloadAttributes();
            UnhookFromEvents();
        }

        /// <summary>
        /// Dispatcher.Invoke runs the update on the UI thread and blocks the raising thread until
        /// it finishes. Only the newly added descriptors are turned into attributes, and each is
        /// placed in an existing or new group.
        /// </summary>
        void OnParameterSetParamsAddedEventHandler(object sender, ParamAddedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                var newAttributes = ParameterSetFactory.Create(mParameterSet, e.ParamDescriptors, this);

                foreach (var a in newAttributes)
                {
                    var group = GetOrAddGroupFor(a);
                    group.Add(a);
                }

                RefreshSeparatorsVisibility();
            });
        }

        /// <summary>
        /// The loop works on a ToArray snapshot, so emptied groups can be removed from mGroups
        /// while it runs.
        /// </summary>
        void OnParameterSetParamsRemovedEventHandler(object sender, ParamRemovedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                foreach (var group in mGroups.ToArray())
                {
                    group.RemoveParametersWithDescriptors(e.ParamDescriptors);
                    if (!group.HasAttributes)
                    {
                        mGroups.Remove(group);
                    }
                }

                RefreshSeparatorsVisibility();
            });
        }

        /// <summary>
        /// TryCreateForProperty can return null for a property, and such properties are skipped.
        /// </summary>
        void OnCustomPropertyAddedEventHandler(object sender, sybelio.SingleValueEventArgs<IEnumerable<ICustomPropertyInstance>> e)
        {
            Dispatcher.Invoke(() =>
            {
                foreach (var prop in e.Value)
                {
                    var newAttribute = CustomPropertyFactory.TryCreateForProperty(mCustomPropertiesItem, prop, this);
                    if (newAttribute is object)
                    {
                        var group = GetOrAddGroupFor(newAttribute);
                        group.Add(newAttribute);
                    }
                }

                RefreshSeparatorsVisibility();
            });
        }

        /// <summary>
        /// For each removed property, every group is checked, and a group left with no attributes
        /// is removed at once.
        /// </summary>
        void OnCustomPropertyRemovedEventHandler(object sender, sybelio.SingleValueEventArgs<IEnumerable<ICustomPropertyInstance>> e)
        {
            Dispatcher.Invoke(() =>
            {
                foreach (var prop in e.Value)
                {
                    foreach (var group in mGroups.ToArray())
                    {
                        group.RemoveAttributeForProperty(prop);
                        if (!group.HasAttributes)
                        {
                            mGroups.Remove(group);
                        }
                    }
                }

                RefreshSeparatorsVisibility();
            });
        }

        #endregion //Event Handlers
    }
}
