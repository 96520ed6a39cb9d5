/*
 * Shared base for the auto-assign previews windows: it stores the details window mode in a
 * dependency property, sets starting sizes and lets the user drag the window with the left mouse
 * button.
 */
using System.Windows;
using System.Windows.Input;
using Connecter.Components.AutoAssignPreviews;
using Connecter.Controls;

namespace Connecter.Views
{
	public class AutoAssignPreviewsWindowBase : WindowBase
	{
		#region Data Members

		public static readonly DependencyProperty AutoAssignPreviewsFilesWindowStateProperty = DependencyProperty.Register(
			"AutoAssignPreviewsFilesWindowState",
			typeof(AutoAssignPreviewsDetailsWindowMode),
			typeof(AutoAssignPreviewsWindowBase),
			new PropertyMetadata(default(AutoAssignPreviewsDetailsWindowMode)));

		#endregion // Data Members

		#region Properties

		public AutoAssignPreviewsDetailsWindowMode AutoAssignPreviewsFilesWindowState
		{
			get { return (AutoAssignPreviewsDetailsWindowMode)GetValue(AutoAssignPreviewsFilesWindowStateProperty); }
			set { SetValue(AutoAssignPreviewsFilesWindowStateProperty, value); }
		}

		#endregion // Properties

		#region Constructors

		public AutoAssignPreviewsWindowBase()
		{
			// Without ThrowShadow the window starts at 600 by 520; NonAeroInitialization sets 620
			// by 540 instead, before its base runs.
			if (!ThrowShadow)
			{
				Width  = 600;
				Height = 520;
			}
		}

		protected override void NonAeroInitialization()
		{
			Width  = 620;
			Height = 540;
			base.NonAeroInitialization();
		}

		#endregion // Constructors

		#region Overrides

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			// Runs after base, so the event is dispatched first; DragMove runs even when base
			// marked the event handled.
			DragMove();
		}

		#endregion // Overrides
	}
}
