/*
 * Routed-event form of DragEventArgs with the same position and change properties; the
 * two-argument constructor passes the routed event and source on to RoutedEventArgs.
 */
namespace sybelio.Presentation.WPF.Controls
{
	using System.Windows;

	public class DragRoutedEventArgs : RoutedEventArgs, IDragEventArgs
	{
		#region public members

		public Point Position { get; set; }
		public double HorizontalChange { get; set; }
		public double VerticalChange { get; set; }

		#endregion

		#region constructors
		public DragRoutedEventArgs()
			: base()
        {
        }

		public DragRoutedEventArgs(RoutedEvent _event, object _src)
			: base(_event, _src)
		{
		}

		#endregion
	}
}
