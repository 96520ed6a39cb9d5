/*
 * A tree view item container for repository nodes that builds on TreeViewItemEx with a right-edge
 * opacity fade, drag-and-drop, key forwarding and focus requests. OnApplyTemplate caches the fade
 * brushes, their converters and the controls panel from the template. Hover, selection and
 * IsShowingFilesInSubfolders changes then move the fade. The node view model comes from
 * DataContext, and its FocusRequest subscription is kept to one handler across data context
 * changes and load/unload cycles. Drag-drop is attached after each load and detached on unload,
 * and child items are created as this same type.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Threading;
using Connecter.ViewModels;
using Connecter.UI;
using Connecter.Interactivity;
using Connecter.Controls;
using Connecter.Markup.Converters;
using Connecter.Model.BusinessObjects;
using sybelio;
using sybelio.Presentation.WPF;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.Views
{
	public class RepositoriesTreeViewItem : TreeViewItemEx
	{
		#region IsBroughtIntoView
		
		/// <summary>
		/// It is registered as an attached property but also exposed as an instance property, and
		/// only RepositoriesTreeViewItem targets react to it.
		/// </summary>
		public static readonly DependencyProperty IsBroughtIntoViewProperty = DependencyProperty.RegisterAttached(
			"IsBroughtIntoView", 
			typeof(bool), 
			typeof(RepositoriesTreeViewItem),
			new UIPropertyMetadata(false, OnIsBroughtIntoViewChanged));
		
		public bool IsBroughtIntoView
		{
			get { return (bool)GetValue(IsBroughtIntoViewProperty); }
			set { SetValue(IsBroughtIntoViewProperty, value); }
		}
		
		static void OnIsBroughtIntoViewChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
		{
			var treeViewItem = depObj as RepositoriesTreeViewItem;
			if (treeViewItem == null)
				return;

			if (!(e.NewValue is bool))
				return;
			
			// Only a change to true scrolls the item into view. The callback runs only when the
			// value changes, so the property must return to false before it can fire again.
			if ((bool)e.NewValue)
				treeViewItem.BringIntoView();
		}
		
		#endregion // IsBroughtIntoView

		#region IsShowingFilesInSubfolders
		
		public static readonly DependencyProperty IsShowingFilesInSubfoldersProperty = DependencyProperty.Register(
			"IsShowingFilesInSubfolders",
			typeof(bool),
			typeof(RepositoriesTreeViewItem),
			new PropertyMetadata(OnIsShowingFilesInSubfoldersPropertyChanged));
		
		public bool IsShowingFilesInSubfolders
		{
			get { return (bool)GetValue(IsShowingFilesInSubfoldersProperty); }
			set { SetValue(IsShowingFilesInSubfoldersProperty, value); }
		}

		static void OnIsShowingFilesInSubfoldersPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The fade depends on both this flag and selection, so the current selection is read
			// before it is recomputed.
			var treeViewItem = (RepositoriesTreeViewItem)d;
			bool isSelected = TreeViewSelection.GetIsSelected(treeViewItem);
			treeViewItem.RefreshOpacityGradient(isSelected);
		}
		
		#endregion // IsShowingFilesInSubfolders
		
		#region DropMode
		
		private RepositoriesTreeViewItemDragDropBehavior mDragDropBehavior;
		
		void EnterDropModeAction(DataObject obj)
		{
		}
		
		bool CanEnterDropMode(DataObject obj)
		{
			// The behavior is attached only after load, so drops are refused until then.
			if (mDragDropBehavior == null)
				return false;
			
			return mDragDropBehavior.DropTargetAdvisor.IsValidDataObject(obj);
		}
		
		void LeaveDropModeAction()
		{
		}
		
		bool CanLeaveDropMode()
		{
			return true;
		}
		
		#endregion // DropMode
		
		#region ViewModel
		
		public IRepositoriesTreeNodeViewModel ViewModel { get; private set; }
		
		#endregion // ViewModel

		#region ChildrenCount

		public int ChildrenCount
		{
			get { return ViewModel.Repository.ChildrenCount; }
		}
		#endregion
		
		#region ctor
		
		public RepositoriesTreeViewItem()
		{
			// The commands are created here so they already exist when AttachDragDropBehavior
			// hands them to the drop target advisor.
			mEnterDropModeCommand = new DelegateCommand<DataObject>(EnterDropModeAction, CanEnterDropMode);
			mLeaveDropModeCommand = new DelegateCommand(LeaveDropModeAction, CanLeaveDropMode);
			
			DataContextChanged += OnDataContextChangedEventHandler;
		}
		
		#endregion // ctor
		
		#region Base Overrides
		
		private LinearGradientBrush mOpacityGradientNormal;
		private LinearGradientBrush mOpacityGradientHovered;
		private ReposTreeOpacityMapGradientStopPointConverter mOpacityGradientStartConverter;
		private ReposTreeOpacityMapGradientStopPointConverter mOpacityGradientEndConverter;
		private Panel mControlsPanel;
		
		private ICommand mEnterDropModeCommand;
		private ICommand mLeaveDropModeCommand;
		
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Takes the first Panel among the item's children. The resources are read with as, so
			// a missing or mistyped resource leaves its field null.
			var panel = this.Children<Panel>().First();
			mOpacityGradientNormal = panel.Resources["opacityGradientNormal"] as LinearGradientBrush;
			mOpacityGradientHovered = panel.Resources["opacityGradientHovered"] as LinearGradientBrush;
			mOpacityGradientStartConverter = panel.Resources["opacityMaskGradientConverter1"] as ReposTreeOpacityMapGradientStopPointConverter;
			mOpacityGradientEndConverter = panel.Resources["opacityMaskGradientConverter2"] as ReposTreeOpacityMapGradientStopPointConverter;
			
			// The width and right margin of this panel decide where the fade sits in
			// OnHoveredChanged and RefreshOpacityGradient.
			mControlsPanel = this.FindChild<Panel>("contolsPanel");
		}
		
		protected override void OnLoaded()
		{
			base.OnLoaded();
			var viewModel = ViewModel;
			if (viewModel != null)
			{
				// Removing the handler before adding it keeps a single subscription when the item
				// loads again or was already subscribed through OnDataContextChangedEventHandler.
				viewModel.FocusRequest.Raised -= OnFocusRequestRaisedEventHandler;
				viewModel.FocusRequest.Raised += OnFocusRequestRaisedEventHandler;
			}
			// Attaching is deferred to Loaded priority. A new behavior is created on each load,
			// and OnUnloaded detaches the previous one.
			Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(InitializationAfterLoaded));
		}
		
		protected override void OnUnloaded()
		{
			base.OnUnloaded();
			
			if (mDragDropBehavior != null)
				mDragDropBehavior.Detach();
			
			var viewModel = ViewModel;
			if (viewModel != null)
				viewModel.FocusRequest.Raised -= OnFocusRequestRaisedEventHandler;
		}

		protected override void OnHoveredChanged(bool isHovered)
		{
			// Without these template parts nothing is updated, and base is not called either.
			if (mControlsPanel == null || mOpacityGradientHovered == null)
				return;
			
			// The points move only when hover starts; leaving hover keeps the last points.
			if (isHovered)
			{
				// The fade is 30 px wide and sits just left of the controls panel. Example: panel
				// width 60, right margin 4 gives fadeEndOffset = 58 and fadeStartOffset = 88. With
				// ActualWidth 200 the fade runs from x=112 to x=142. Narrow items clamp at 0.
				var fadeEndOffset = mControlsPanel.ActualWidth + mControlsPanel.Margin.Right - 6;
				var fadeStartOffset = fadeEndOffset + 30;
				
				mOpacityGradientHovered.StartPoint = new Point(Math.Max(ActualWidth - fadeStartOffset, 0), 0);
				mOpacityGradientHovered.EndPoint = new Point(Math.Max(ActualWidth - fadeEndOffset, 0), 0);
			}

			base.OnHoveredChanged(isHovered);
		}

		protected override void OnIsSelectedChanged(bool isSelected)
		{
			RefreshOpacityGradient(isSelected);
			base.OnIsSelectedChanged(isSelected);
		}

		private void RefreshOpacityGradient(bool isSelected)
		{
			if (mControlsPanel == null)
				return;
			
			// The defaults are 36 and 6, a 30 px gap. When the item is selected and
			// IsShowingFilesInSubfolders is set, the amounts follow the controls panel as in
			// OnHoveredChanged: a panel width of 60 with a margin of 4 gives 58 and 88.
			double startSubtractAmount = 36;
			double endSubtractAmount = 6;
			
			if (isSelected && IsShowingFilesInSubfolders)
			{
				endSubtractAmount = mControlsPanel.ActualWidth + mControlsPanel.Margin.Right - 6;
				startSubtractAmount = endSubtractAmount + 30;
			}
			
			// The binding refresh is skipped when both converters already hold these amounts
			// within DoubleUtil tolerance.
			if (DoubleUtil.AreClose(startSubtractAmount, mOpacityGradientStartConverter.SubstractAmount) && DoubleUtil.AreClose(endSubtractAmount, mOpacityGradientEndConverter.SubstractAmount))
				return;
			
			mOpacityGradientStartConverter.SubstractAmount = startSubtractAmount;
			mOpacityGradientEndConverter.SubstractAmount = endSubtractAmount;
			
			// Bindings do not re-run when a converter's own property changes, so the normal
			// brush's point bindings are refreshed by hand. This needs both points to be data
			// bound in the template.
			BindingOperations.GetBindingExpressionBase(mOpacityGradientNormal, LinearGradientBrush.StartPointProperty).UpdateTarget();
			BindingOperations.GetBindingExpressionBase(mOpacityGradientNormal, LinearGradientBrush.EndPointProperty).UpdateTarget();
		}
		
		protected override DependencyObject GetContainerForItemOverride()
		{
			// Nested nodes get the same container type, so every level gets the fade, drag-drop
			// and focus handling.
			return new RepositoriesTreeViewItem();
		}
		
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// The view model sees the key first, and the base TreeViewItem handling runs only if
			// the view model did not handle it.
			e.Handled = ViewModel.OnKeyDown(e);
			if (!e.Handled)
				base.OnKeyDown(e);
		}
		
		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is RepositoriesTreeViewItem;
		}
		
		#endregion // Base Overrides
		
		#region Private Methods
		
		private void InitializationAfterLoaded()
		{
			AttachDragDropBehavior();
		}
		
		private void AttachDragDropBehavior()
		{
			// Used to drop repositories.
			var dropTargetAdvisor = new DropTargetAdvisor();
			dropTargetAdvisor.EnterDropMode = mEnterDropModeCommand;
			dropTargetAdvisor.LeaveDropMode = mLeaveDropModeCommand;
			// Source is fixed to the DataContext at this moment, so a later DataContext change is
			// picked up only when the item attaches again on its next load.
			var bind0 = new Binding("CompleteDropCommand")
			{
				Source = DataContext,
				Mode = BindingMode.OneWay
			};
			BindingOperations.SetBinding(dropTargetAdvisor, DropTargetAdvisor.CompleteDropProperty, bind0);

			// Used to drag repositories.
			var dragDropBehavior = new RepositoriesTreeViewItemDragDropBehavior(this);
			dragDropBehavior.DropTargetAdvisor = dropTargetAdvisor;
			dragDropBehavior.DragSourceAdvisor = new RepositoriesTreeViewItemDragSourceAdvisor(this);
			dragDropBehavior.Attach(this);
			
			// The feedback views are built from the behavior, so they are assigned only after the
			// behavior exists.
			dropTargetAdvisor.DropFeedbackForValidData = TreeViewDropFeedbackHelper.CreateGeneralDropFeedbackView(dragDropBehavior);
			dropTargetAdvisor.DropFeedbackForInvalidData = TreeViewDropFeedbackHelper.CreateGeneralDropFeedbackForInvalidDataView(dragDropBehavior);
			
			// The behavior is stored last, so CanEnterDropMode accepts drops only once the advisor
			// is fully wired.
			mDragDropBehavior = dragDropBehavior;
		}

		private void OnFocusRequestRaisedEventHandler(object sender, EventArgs e)
		{
			Focus();
		}

		private void OnDataContextChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e)
		{
			// The old view model's focus subscription is removed so this item stops taking focus
			// for the previous node.
			if (e.OldValue != null)
			{
				var viewModel = e.OldValue as IRepositoriesTreeNodeViewModel;
				if (viewModel != null)
					viewModel.FocusRequest.Raised -= OnFocusRequestRaisedEventHandler;
			}
			
			if (e.NewValue != null)
			{
				// A DataContext that is not a node view model sets ViewModel to null, while a null
				// DataContext leaves ViewModel unchanged.
				ViewModel = e.NewValue as IRepositoriesTreeNodeViewModel;
				if (ViewModel != null)
					ViewModel.FocusRequest.Raised += OnFocusRequestRaisedEventHandler;
			}
		}

		#endregion // Private Methods
	}
}
