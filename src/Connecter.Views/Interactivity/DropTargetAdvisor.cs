/*
 * Connects the IDropTargetAdvisor drop steps to three ICommand dependency properties. Entering
 * drop mode, leaving it and completing a drop each run the matching command only when it is set
 * and its CanExecute allows it, and return true only if it ran. ForDataContextOf binds those
 * commands to an element's DataContext. A change of DropTarget raises DropTargetChanged, and the
 * two feedback elements are only stored here.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Connecter.Interactivity
{
    public class DropTargetAdvisor : Freezable, IDropTargetAdvisor
    {
        /// <summary>
        /// The change callback runs only when the effective value really changes, so setting the
        /// same element twice raises no event.
        /// </summary>
        public static readonly DependencyProperty DropTargetProperty = DependencyProperty.Register("DropTarget", typeof(FrameworkElement), typeof(DropTargetAdvisor), new PropertyMetadata(OnDropTargetChanged));

        /// <summary>
        /// An advisor running the drop commands (EnterDropModeCommand, LeaveDropModeCommand,
        /// CompleteDropCommand) of the element's data context, followed through the element, so
        /// they follow a DataContext change.
        /// </summary>
        public static DropTargetAdvisor ForDataContextOf(FrameworkElement element)
        {
            var dropTargetAdvisor = new DropTargetAdvisor();
            // The paths go through the element's DataContext, so replacing the DataContext
            // re-resolves all three commands; if it is null or lacks a property, that command
            // binds to null and its step returns false.
            BindingOperations.SetBinding(dropTargetAdvisor, EnterDropModeProperty,
                                         new Binding("DataContext.EnterDropModeCommand") { Source = element, Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(dropTargetAdvisor, LeaveDropModeProperty,
                                         new Binding("DataContext.LeaveDropModeCommand") { Source = element, Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(dropTargetAdvisor, CompleteDropProperty,
                                         new Binding("DataContext.CompleteDropCommand") { Source = element, Mode = BindingMode.OneWay });
            return dropTargetAdvisor;
        }

        public FrameworkElement DropTarget
        {
            get { return (FrameworkElement)GetValue(DropTargetProperty); }
            set { SetValue(DropTargetProperty, value); }
        }

        private static void OnDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Forwards the static callback to the instance so each advisor raises its own
            // DropTargetChanged.
            var advisor = d as DropTargetAdvisor;
            advisor.OnDropTargetChanged();
        }

        public static readonly DependencyProperty DropFeedbackForValidDataProperty =
            DependencyProperty.Register("DropFeedbackForValidData", typeof(FrameworkElement), typeof(DropTargetAdvisor));

        public FrameworkElement DropFeedbackForValidData
        {
            get { return (FrameworkElement)GetValue(DropFeedbackForValidDataProperty); }
            set { SetValue(DropFeedbackForValidDataProperty, value); }
        }

        public static readonly DependencyProperty DropFeedbackForInvalidDataProperty =
            DependencyProperty.Register("DropFeedbackForInvalidData", typeof(FrameworkElement), typeof(DropTargetAdvisor));

        public FrameworkElement DropFeedbackForInvalidData
        {
            get { return (FrameworkElement)GetValue(DropFeedbackForInvalidDataProperty); }
            set { SetValue(DropFeedbackForInvalidDataProperty, value); }
        }

        public static readonly DependencyProperty EnterDropModeProperty =
            DependencyProperty.Register("EnterDropMode", typeof(ICommand), typeof(DropTargetAdvisor));

        public ICommand EnterDropMode
        {
            get { return (ICommand)GetValue(EnterDropModeProperty); }
            set { SetValue(EnterDropModeProperty, value); }
        }

        public static readonly DependencyProperty LeaveDropModeProperty =
            DependencyProperty.Register("LeaveDropMode", typeof(ICommand), typeof(DropTargetAdvisor));

        public ICommand LeaveDropMode
        {
            get { return (ICommand)GetValue(LeaveDropModeProperty); }
            set { SetValue(LeaveDropModeProperty, value); }
        }

        public static readonly DependencyProperty CompleteDropProperty =
            DependencyProperty.Register("CompleteDrop", typeof(ICommand), typeof(DropTargetAdvisor));

        public ICommand CompleteDrop
        {
            get { return (ICommand)GetValue(CompleteDropProperty); }
            set { SetValue(CompleteDropProperty, value); }
        }

        public event EventHandler DropTargetChanged;

        /// <summary>
        /// Validity is judged by the CompleteDrop command alone: no command means no data is
        /// accepted, otherwise its CanExecute decides for the given data object.
        /// </summary>
        public bool IsValidDataObject(IDataObject obj)
        {
            ICommand completeDrop = CompleteDrop;
            return completeDrop != null && completeDrop.CanExecute(obj);
        }

        /// <summary>
        /// Implemented explicitly because the public EnterDropMode name is taken by the command
        /// property; callers reach this only through IDropTargetAdvisor.
        /// </summary>
        bool IDropTargetAdvisor.EnterDropMode(IDataObject obj)
        {
            ICommand enterDropMode = EnterDropMode;
            if (enterDropMode != null && enterDropMode.CanExecute(obj))
            {
                enterDropMode.Execute(obj);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both CanExecute and Execute get null as their parameter, so the bound command must
        /// accept a null parameter.
        /// </summary>
        bool IDropTargetAdvisor.LeaveDropMode()
        {
            ICommand leaveDropMode = LeaveDropMode;
            if (leaveDropMode != null && leaveDropMode.CanExecute(null))
            {
                leaveDropMode.Execute(null);
                return true;
            }

            return false;
        }

        bool IDropTargetAdvisor.CompleteDrop(IDataObject obj)
        {
            // Goes through IsValidDataObject, so a drop can only complete for data that the same
            // command's CanExecute accepted.
            if (IsValidDataObject(obj))
            {
                CompleteDrop.Execute(obj);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Freezable clones start from this bare instance, and the base class then copies the
        /// property values onto it.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new DropTargetAdvisor();
        }

        private void OnDropTargetChanged()
        {
            // The handler is copied first so an unsubscribe between the null check and the call
            // cannot leave a null delegate to invoke.
            var handler = DropTargetChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
