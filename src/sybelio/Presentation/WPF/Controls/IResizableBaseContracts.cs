/*
 * Abstract IResizableBase implementation whose members do nothing: IsResized always returns false,
 * and the resize and rect-update methods are empty.
 */
namespace sybelio.Presentation.WPF.Controls
{
	using System.Windows;

	internal abstract class IResizableBaseContracts : IResizableBase
	{
		public bool IsResized
		{
			get
			{
				return false;
			}
		}

		public void BeginResize()
		{
		}

		public void EndResize()
		{
		}

		public void TryUpdateRect(RectResingInfo resizingInfo)
		{
		}

		public void UpdateRect(Rect rect)
		{
		}

		protected IResizableBaseContracts()
		{
		}
	}
}
