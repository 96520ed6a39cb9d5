/*
 * Declares attached properties that let a TreeView and its TreeViewItems hold selection state set
 * from XAML. Setting IsEnabled, IsEnabled_v2 or IsEnabled_v3 to true on a TreeView adds a
 * TreeViewSelectionBehavior to its Interaction behaviors, and setting one to false removes such a
 * behavior again. A TreeViewItem's IsSelected flag feeds its owning tree's SelectedItems list:
 * each change adds or removes the item's Header there. The other properties only store a flag, a
 * part name or an AtomicSelection per element, with at most a type check on change.
 */
namespace Connecter.Controls
{
    using System.Collections;
    using System.Linq;
    using sybelio.Presentation.WPF.Diagnostics;

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interactivity;

    using TreeViewItemUtil = sybelio.Presentation.WPF.Controls.TreeViewItemUtil;

    /// <summary>
    /// Derives from DependencyObject but is used only through its static members and keeps no
    /// instance state.
    /// </summary>
    public class TreeViewSelection : DependencyObject
    {
        #region IsEnabled

        /// <summary>
        /// Defaults to false, so the callback first runs when a TreeView sets it to true; setting
        /// false on an element still at the default raises no change.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
            "IsEnabled", 
            typeof(bool), 
            typeof(TreeViewSelection), 
            new PropertyMetadata(false, OnIsEnabledChanged));
        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }
        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }
        /// <summary>
        /// The cast to TreeView below relies on the Verify.IsTrue check.
        /// </summary>
        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Verify.IsTrue(d is TreeView, "IsEnabled should be attached to TreeViews only!");

            if ((bool)e.NewValue)
            {
                // A new behavior bound to this TreeView is created on every false-to-true change.
                Interaction.GetBehaviors(d).Add(new TreeViewSelectionBehavior((TreeView)d));
            }
            else
            {
                // Takes the first TreeViewSelectionBehavior in the collection; all three IsEnabled
                // properties add this same type, so turning one off removes whichever instance
                // comes first, which may be one another property added.
                var behavior = Interaction
                    .GetBehaviors(d)
                    .OfType<TreeViewSelectionBehavior>()
                    .FirstOrDefault();

                // Nothing is removed when no behavior of this type is attached, for example after
                // the behaviors were cleared elsewhere.
                if (behavior != null)
                {
                    Interaction.GetBehaviors(d).Remove(behavior);
                }
            }
        }

        #endregion

        #region IsEnabled_v2

        /// <summary>
        /// Has its own registration and callback, but the callback attaches and detaches the same
        /// behavior type as IsEnabled.
        /// </summary>
        public static readonly DependencyProperty IsEnabled_v2Property = DependencyProperty.RegisterAttached(
            "IsEnabled_v2",
            typeof(bool),
            typeof(TreeViewSelection),
            new PropertyMetadata(false, OnIsEnabled_v2Changed));
        public static bool GetIsEnabled_v2(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabled_v2Property);
        }
        public static void SetIsEnabled_v2(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabled_v2Property, value);
        }
        /// <summary>
        /// Same add-on-true, remove-first-found-on-false steps as OnIsEnabledChanged.
        /// </summary>
        private static void OnIsEnabled_v2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Verify.IsTrue(d is TreeView, "IsEnabled should be attached to TreeViews only!");

            if ((bool)e.NewValue)
            {
                Interaction.GetBehaviors(d).Add(new TreeViewSelectionBehavior((TreeView)d));
            }
            else
            {
                var behavior = Interaction
                    .GetBehaviors(d)
                    .OfType<TreeViewSelectionBehavior>()
                    .FirstOrDefault();

                if (behavior != null)
                {
                    Interaction.GetBehaviors(d).Remove(behavior);
                }
            }
        }

        #endregion

        #region IsEnabled_v3

        /// <summary>
        /// A third registration with the same default of false and the same callback pattern.
        /// </summary>
        public static readonly DependencyProperty IsEnabled_v3Property = DependencyProperty.RegisterAttached(
            "IsEnabled_v3", 
            typeof(bool), 
            typeof(TreeViewSelection),
            new PropertyMetadata(false, OnIsEnabled_v3Changed));
        public static bool GetIsEnabled_v3(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabled_v3Property);
        }
        public static void SetIsEnabled_v3(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabled_v3Property, value);
        }

        private static void OnIsEnabled_v3Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Verify.IsTrue(d is TreeView, "IsEnabled should be attached to TreeViews only!");

            if ((bool)e.NewValue)
            {
                // Same attach and detach pattern as IsEnabled, with the TreeViewSelectionBehavior
                // type.
                Interaction.GetBehaviors(d).Add(new TreeViewSelectionBehavior((TreeView)d));
            }
            else
            {
                var behavior = Interaction
                    .GetBehaviors(d)
                    .OfType<TreeViewSelectionBehavior>()
                    .FirstOrDefault();

                if (behavior != null)
                {
                    Interaction.GetBehaviors(d).Remove(behavior);
                }
            }
        }

        #endregion

        #region IsMultiSelectEnabled

        /// <summary>
        /// Stored per TreeView; the callback only checks the target type, so changing it attaches
        /// or removes nothing here.
        /// </summary>
        public static readonly DependencyProperty IsMultiSelectEnabledProperty = DependencyProperty.RegisterAttached(
            "IsMultiSelectEnabled",
            typeof(bool),
            typeof(TreeViewSelection),
            new PropertyMetadata(false, OnIsMultiSelectEnabledChanged));
        public static bool GetIsMultiSelectEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsMultiSelectEnabledProperty);
        }
        public static void SetIsMultiSelectEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsMultiSelectEnabledProperty, value);
        }
        private static void OnIsMultiSelectEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Verify.IsTrue(d is TreeView, "IsEnabled should be attached to TreeViews only!");
        }

        #endregion

        #region IsDeselectAllEnabled

        /// <summary>
        /// Has no change callback, so unlike the properties above it is set on any element without
        /// a type check.
        /// </summary>
        public static readonly DependencyProperty IsDeselectAllEnabledProperty = DependencyProperty.RegisterAttached(
            "IsDeselectAllEnabled", 
            typeof(bool), 
            typeof(TreeViewSelection), 
            new PropertyMetadata(false));
        public static bool GetIsDeselectAllEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDeselectAllEnabledProperty);
        }
        public static void SetIsDeselectAllEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDeselectAllEnabledProperty, value);
        }

        #endregion

        #region SelectedItems

        /// <summary>
        /// Starts null; the caller supplies the list, and OnIsSelectedChanged changes it in place,
        /// so it must accept Add and Remove of header objects.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.RegisterAttached(
            "SelectedItems", 
            typeof(IList), 
            typeof(TreeViewSelection), 
            new PropertyMetadata(null, OnSelectedItemsPropertyChanged));
        public static IList GetSelectedItems(DependencyObject obj)
        {
            return (IList)obj.GetValue(SelectedItemsProperty);
        }
        public static void SetSelectedItems(DependencyObject obj, IList value)
        {
            obj.SetValue(SelectedItemsProperty, value);
        }
        /// <summary>
        /// Replacing the list only re-runs the type check; items already marked selected are not
        /// copied into the new list.
        /// </summary>
        private static void OnSelectedItemsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Verify.IsTrue(d is TreeView, "SelectedItems should be attached to TreeViews only!");
        }

        #endregion

        #region AtomicSelectionHelper

        /// <summary>
        /// Defaults to null with no callback, so an AtomicSelection is present only when something
        /// sets one on the element.
        /// </summary>
        public static readonly DependencyProperty AtomicSelectionHelperProperty = DependencyProperty.RegisterAttached(
            "AtomicSelectionHelper",
            typeof(AtomicSelection), 
            typeof(TreeViewSelection),
            new PropertyMetadata(null));
        public static AtomicSelection GetAtomicSelectionHelper(DependencyObject obj)
        {
            return (AtomicSelection)obj.GetValue(AtomicSelectionHelperProperty);
        }
        public static void SetAtomicSelectionHelper(DependencyObject obj, AtomicSelection value)
        {
            obj.SetValue(AtomicSelectionHelperProperty, value);
        }

        #endregion
    
        #region SelectablePartName

        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty SelectablePartNameProperty = DependencyProperty.RegisterAttached(
            "SelectablePartName", 
            typeof(string), 
            typeof(TreeViewSelection), 
            new PropertyMetadata(string.Empty));
        public static string GetSelectablePartName(DependencyObject obj)
        {
            return (string)obj.GetValue(SelectablePartNameProperty);
        }
        public static void SetSelectablePartName(DependencyObject obj, string value)
        {
            obj.SetValue(SelectablePartNameProperty, value);
        }

        #endregion

        #region IsSelected

        /// <summary>
        /// BindsTwoWayByDefault makes a plain binding on IsSelected write the item's selection back
        /// to its source without an explicit Mode.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.RegisterAttached(
            "IsSelected",
            typeof(bool), 
            typeof(TreeViewSelection), 
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsSelectedChanged));
        public static bool GetIsSelected(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsSelectedProperty);
        }
        public static void SetIsSelected(DependencyObject obj, bool value)
        {
            obj.SetValue(IsSelectedProperty, value);
        }    
        /// <summary>
        /// Syncs one item's selection into the tree-level SelectedItems list; it runs only on a
        /// real value change, so setting true twice adds the header once.
        /// </summary>
        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Verify.IsTrue(d is TreeViewItem, "IsSelected should be attached only to TreeViewItems only!");

            // The cast relies on the TreeViewItem check above.
            var item = (TreeViewItem)d;
            // Finds the TreeView that owns this item; an item not yet in a tree yields null and
            // its change is not recorded in any list.
            var tree = TreeViewItemUtil.GetTree(item);
            if (tree != null)
            {
                // With no SelectedItems list set on the tree, the change is kept only on the item
                // itself.
                var list = GetSelectedItems(tree);
                if (list != null)
                {
                    // Reads the current value rather than e.NewValue; both hold the same value
                    // inside the callback.
                    if (GetIsSelected(item))
                    {
                        // The Header is stored, not the TreeViewItem, so the list holds headers;
                        // for example selecting an item with Header "A" turns an empty list into
                        // ["A"].
                        list.Add(item.Header);
                    }
                    else
                    {
                        // Deselecting the "A" item removes "A" again, giving an empty list; with
                        // two items sharing one header, each deselect removes a single matching
                        // entry.
                        list.Remove(item.Header);
                    }
                }
            }
        }

        #endregion

        #region CanBeSelected

        /// <summary>
        /// Defaults to true, so every item counts as selectable unless set to false; this class
        /// stores the flag but never reads it.
        /// </summary>
        public static readonly DependencyProperty CanBeSelectedProperty = DependencyProperty.RegisterAttached(
            "CanBeSelected", 
            typeof(bool),
            typeof(TreeViewSelection), 
            new PropertyMetadata(true));
        public static bool GetCanBeSelected(DependencyObject obj)
        {
            return (bool)obj.GetValue(CanBeSelectedProperty);
        }
        public static void SetCanBeSelected(DependencyObject obj, bool value)
        {
            obj.SetValue(CanBeSelectedProperty, value);
        }

        #endregion
    }
}
