/*
 * Keeps several ZoomAndPanControl instances moving in step under one set of mouse input. Preview
 * handlers on the given element turn a left-button drag that starts over any registered control
 * into a pan applied to every control. The pan uses the press point and the per-control offsets
 * captured at the press. Mouse down and wheel handlers, hooked on each control by Add, zoom every
 * control about one point, and a double click fits every control's content. Remove and Dispose
 * unhook what was hooked.
 */
using Connecter.Controls;
using Connecter.Interactivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Connecter.Views
{
    internal class MultipleZoomAndPanControlInputBehavior : IDisposable
    {
        /// <summary>
        /// Pairs a registered control with its content offsets captured when a pan starts; each
        /// move step computes offsets from these, so it applies the whole drag since the press.
        /// </summary>
        private class ZoomAndPanControlData
        {
            public readonly ZoomAndPanControl Control;
            public double StartContentOffsetX;
            public double StartContentOffsetY;

            public ZoomAndPanControlData(ZoomAndPanControl control)
            {
                Control = control;
            }
        }

        private readonly FrameworkElement mImageDifferencesViewerWindow;
        private readonly PanModeHelper mPanModeHelper = new PanModeHelper();

        private List<ZoomAndPanControlData> mControlDataList = new List<ZoomAndPanControlData>(); 
        /// <summary>
        /// Pointer position, in the sender's coordinates, at the press that started the current
        /// pan.
        /// </summary>
        private Point mPanStartPoint;

        public MultipleZoomAndPanControlInputBehavior(FrameworkElement imageDifferencesViewerWindow)
        {
            mImageDifferencesViewerWindow = imageDifferencesViewerWindow;

            mPanModeHelper.SetElement(mImageDifferencesViewerWindow);
     
            // Handling for panning.
            mImageDifferencesViewerWindow.PreviewMouseDown += OnWindowMouseDownEventHandler;
            mImageDifferencesViewerWindow.PreviewMouseMove += OnWindowMouseMoveEventHandler;
            mImageDifferencesViewerWindow.PreviewMouseUp += OnWindowMouseUpEventHandler;
        }

        /// <summary>
        /// Duplicates are not checked, so adding one control twice gives two entries and two
        /// subscriptions.
        /// </summary>
        public void Add(ZoomAndPanControl control)
        {
            mControlDataList.Add(new ZoomAndPanControlData(control));

            HookManipulatedElementEvents(control);
        }

        /// <summary>
        /// Unknown controls are ignored; for a known one, only the first matching entry is removed
        /// and one set of handlers is unhooked.
        /// </summary>
        public void Remove(ZoomAndPanControl control)
        {
            var existingControlData = mControlDataList.FirstOrDefault(d => d.Control == control);
            if (existingControlData != null)
            {
                mControlDataList.Remove(existingControlData);

                UnHookManipulatedElementEvents(control);
            }
        }

        /// <summary>
        /// Counts distinct pixel sizes among images from DataContexts that implement IContainImage,
        /// and allows toggling only when that count is exactly one. Two 800x600 images give 1 and
        /// allow it; 800x600 with 1024x768 gives 2, and no image-bearing DataContext gives 0, and
        /// both refuse it.
        /// </summary>
        private bool CanToggleFitMode()
        {
            // Only one child needs to be observed for fit, as they all should be the same style.
            // If they are not the zoom-to-fit actions work unexpectedly.
            var childrenToFit = mControlDataList
                .Where(d => d.Control != null)
                .Select(d => d.Control.DataContext)
                .OfType<IContainImage>()
                .Select(i => new Size(i.Image.PixelWidth, i.Image.PixelHeight))
                .ToHashSet()
                .Count;
            var canToggleFitMode = childrenToFit == 1;

            return canToggleFitMode;
        }

        /// <summary>
        /// Returns the press point relative to the inner Image for image controls, relative to the
        /// sender for other input elements, and (0, 0) otherwise.
        /// </summary>
        private static Point GetClickedPoint(object sender, MouseButtonEventArgs e)
        {
            var clickedPoint = new Point();
            if (sender is ZoomAndPanImageControl)
            {
                var image = ((ZoomAndPanImageControl)sender).Image;

                // Resolves issue with ContentPresenter border offsetting the zoom anchor.
                clickedPoint = e.GetPosition(image);
            }
            else
            {
                var inputSender = sender as IInputElement;
                if (inputSender != null)
                {
                    clickedPoint = e.GetPosition(inputSender);
                }
            }
            return clickedPoint;
        }

        /// <summary>
        /// Switches DoNotFit to FitOnlyLarge and any other mode to DoNotFit.
        /// </summary>
        private void ToggleFitMode(ZoomAndPanControl control)
        {
            if (control.ContentFitMode == ContentFitMode.DoNotFit)
            {
                control.ContentFitMode = ContentFitMode.FitOnlyLarge;
            }
            else
            {
                control.ContentFitMode = ContentFitMode.DoNotFit;
            }
        }

        private void HookManipulatedElementEvents(ZoomAndPanControl control)
        {
            // Handling for zooming and fit mode.
            control.MouseDown += OnManipulatedElementMouseDownEventHandler;
            control.MouseWheel += OnManipulatedElementMouseWheelEventHandler;
        }

        private void UnHookManipulatedElementEvents(ZoomAndPanControl control)
        {
            // Handling for zooming and fit mode.
            control.MouseDown -= OnManipulatedElementMouseDownEventHandler;
            control.MouseWheel -= OnManipulatedElementMouseWheelEventHandler;
        }

        private void ZoomOut(Point contentZoomCenter)
        {
            foreach (var controlData in mControlDataList)
            {
                controlData.Control.ZoomAboutPoint(ZoomMode.ZoomOut, contentZoomCenter);
            }
        }

        private void ZoomIn(Point contentZoomCenter)
        {
            foreach (var controlData in mControlDataList)
            {
                controlData.Control.ZoomAboutPoint(ZoomMode.ZoomIn, contentZoomCenter);
            }
        }

        private void OnWindowMouseDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            // Only a single left click can start a pan; double clicks pass through to the
            // controls' own handlers, which fit content.
            if (e.ClickCount == 1)
            {
                // Need to observe pan attempts occurring outside of the control bounds.
                var isMouseOverAnyControls = mControlDataList.Any(d => d.Control.IsMouseOver);

                if (isMouseOverAnyControls)
                {
                    // Handling for panning.
                    var space = (IInputElement)sender;
                    mPanStartPoint = e.GetPosition(space);

                    foreach (var handshakeData in mControlDataList)
                    {
                        // Capture the data for each control.
                        handshakeData.StartContentOffsetX = handshakeData.Control.ContentOffsetX;
                        handshakeData.StartContentOffsetY = handshakeData.Control.ContentOffsetY;
                    }
                    mPanModeHelper.EnterPanMode();

                    // Marking this tunnelling preview event handled also marks the bubbling
                    // MouseDown, so the controls' own mouse-down handlers skip the press that
                    // starts a pan.
                    e.Handled = true;
                }
            }
        }

        private void OnWindowMouseMoveEventHandler(object sender, MouseEventArgs e)
        {
            if (!mPanModeHelper.IsInPanMode)
            {
                return;
            }
            mPanModeHelper.OnMouseMove();

            var space = (IInputElement)sender;
            var mousePositionRelativeToWindow = e.GetPosition(space);
            var startPointToCurrentPointVector = mousePositionRelativeToWindow - mPanStartPoint;

            foreach (var controlData in mControlDataList)
            {
                var control = controlData.Control;
                // Dividing the drag by each control's scale makes the content follow the pointer.
                // Dragging 50 units right at ContentScale 2 lowers the offset by 25 content units
                // from its start value; at scale 1 it lowers it by 50.
                var offsetX = controlData.StartContentOffsetX - (startPointToCurrentPointVector.X / control.ContentScale);
                var offsetY = controlData.StartContentOffsetY - (startPointToCurrentPointVector.Y / control.ContentScale);
                control.ContentOffsetX = offsetX;
                control.ContentOffsetY = offsetY;
            }
            e.Handled = true;
        }

        /// <summary>
        /// A release of any button ends an active pan; with no pan in progress the event passes on
        /// untouched.
        /// </summary>
        private void OnWindowMouseUpEventHandler(object sender, MouseButtonEventArgs e)
        {
            if (!mPanModeHelper.IsInPanMode)
            {
                return;
            }

            mPanModeHelper.ExitPanMode();

            e.Handled = true;
        }

        private void OnManipulatedElementMouseDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            
            // Computed once before the loop, so every control is either toggled or left in its
            // mode together, keeping their fit modes matched.
            var canToggleFitMode = CanToggleFitMode();
            var clickedPoint = GetClickedPoint(sender, e);

            if (e.ClickCount == 2)
            {
                foreach (var control in mControlDataList.Select(c => c.Control))
                {
                    if (control != null)
                    {
                        // Toggle fit mode on double click.
                        if (canToggleFitMode)
                        {
                            ToggleFitMode(control);
                        }
                        // Every control is fitted about the point clicked in the sender, whether
                        // or not its mode was toggled.
                        control.FitContent(clickedPoint);
                    }
                }

                e.Handled = true;
            }
        }

        private void OnManipulatedElementMouseWheelEventHandler(object sender, MouseWheelEventArgs e)
        {
            // Need to mark the event as handled so the parent ScrollViewer doesn't also respond to this event.
            e.Handled = true;

            // During a pan, wheel input is dropped but still counts as handled.
            if (mPanModeHelper.IsInPanMode)
            {
                return;
            }

            var space = (IInputElement)sender;
            // The point is taken relative to the control under the wheel and passed unchanged to
            // every control; a Delta of exactly 0 zooms nothing.
            var relativeClickedPoint = e.GetPosition(space);

            if (e.Delta > 0)
            {
                ZoomIn(relativeClickedPoint);
            }
            else if (e.Delta < 0)
            {
                ZoomOut(relativeClickedPoint);
            }
        }

        /// <summary>
        /// Unhooks the element's preview handlers and every registered control's handlers, then
        /// empties the list.
        /// </summary>
        public void Dispose()
        {
            mImageDifferencesViewerWindow.PreviewMouseDown -= OnWindowMouseDownEventHandler;
            mImageDifferencesViewerWindow.PreviewMouseMove -= OnWindowMouseMoveEventHandler;
            mImageDifferencesViewerWindow.PreviewMouseUp -= OnWindowMouseUpEventHandler;

            foreach (var controlData in mControlDataList)
            {
                UnHookManipulatedElementEvents(controlData.Control);
            }

            mControlDataList.Clear();
        }
    }
}
