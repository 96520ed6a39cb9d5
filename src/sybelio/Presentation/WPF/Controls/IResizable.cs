namespace sybelio.Presentation.WPF.Controls
{
	using System.Windows;

	/// <summary>
	/// An element a ResizingAdorner can resize.
	/// </summary>
	public interface IResizableBase
	{
		bool IsResized { get; }

		void BeginResize();

		void EndResize();

		/// <summary>
		/// Works out the rect the resize step asks for, keeping the element's limits.
		/// </summary>
		void TryUpdateRect(RectResingInfo resizingInfo);

		void UpdateRect(Rect rect);
	}

	public delegate void ResizeEventHander(object sender, ResizeEventArgs e);

	public delegate void ResizeRoutedEventHandler(object sender, ResizeRoutedEventArgs e);

	/// <summary>
	/// A resizable element that tells about its resizing through plain events.
	/// </summary>
	public interface IResizable : IResizableBase
	{
		event ResizeEventHander ResizeStarted;
		event ResizeEventHander ResizeEnded;
		event ResizeEventHander Resizing;
	}

	/// <summary>
	/// A resizable element that tells about its resizing through routed events.
	/// </summary>
	public interface IResizableRouted : IResizableBase
	{
		event ResizeRoutedEventHandler ResizeStarted;
		event ResizeRoutedEventHandler ResizeEnded;
		event ResizeRoutedEventHandler Resizing;
	}

	/// <summary>
	/// What ResizeEventArgs and ResizeRoutedEventArgs both carry.
	/// </summary>
	public interface IResizeEventArgs
	{
		RectResingInfo ResizingInfo { get; set; }
		Rect DesiredRect { get; set; }
	}
}
