/*
 * EventArgs form of IResizeEventArgs, carrying one resize step as a RectResingInfo together with a
 * DesiredRect.
 */
namespace sybelio.Presentation.WPF.Controls
{
	using System;
	using System.Windows;

	public class ResizeEventArgs : EventArgs, IResizeEventArgs
	{
		#region public members

		public RectResingInfo ResizingInfo { get; set; }
		public Rect DesiredRect { get; set; }

		#endregion

		#region constructors
		public ResizeEventArgs()
			: base()
		{
		}

		#endregion
	}
}
