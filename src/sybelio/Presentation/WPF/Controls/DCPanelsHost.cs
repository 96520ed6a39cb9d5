/*
 * An ItemsControl that keeps DragDockPanel items as their own containers, wraps any other item in
 * a new DragDockPanel, and uses its own default style key.
 */
using System.Windows;
using System.Windows.Controls;

namespace sybelio.Presentation.WPF.Controls
{
	public class DCPanelsHost : ItemsControl
	{
		static DCPanelsHost()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(DCPanelsHost), new FrameworkPropertyMetadata(typeof(DCPanelsHost)));
		}

		public DCPanelsHost()
			: base()
		{
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is DragDockPanel;
		}
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new DragDockPanel();
		}
	}

}
