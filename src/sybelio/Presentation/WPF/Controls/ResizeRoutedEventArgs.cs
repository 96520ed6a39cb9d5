/*
 * Routed-event form of ResizeEventArgs with the same resize info and desired rectangle; the
 * two-argument constructor passes the routed event and source to RoutedEventArgs.
 */
namespace sybelio.Presentation.WPF.Controls
{
	using System.Windows;

	public class ResizeRoutedEventArgs : RoutedEventArgs, IResizeEventArgs
	{
		#region public members

		public RectResingInfo ResizingInfo { get; set; }
		public Rect DesiredRect { get; set; }

		#endregion

		#region constructors
		public ResizeRoutedEventArgs()
			: base()
		{
		}

		public ResizeRoutedEventArgs(RoutedEvent revent, object src)
			: base(revent, src)
        {
        }

		#endregion
	}
}
