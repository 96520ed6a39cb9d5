/*
 * Builds a small WPF badge showing a view object's FileRenderer text on the image file-type
 * background, with a tooltip bound to its FileRendererToolTip. Visibility also follows
 * FileRenderer, through StringToVisibilityConverter. The static constructor reads the text brush
 * once from application resources, so Application.Current must exist before the first call.
 */
using System.Windows;

using System.Windows.Controls;

using System.Windows.Media;

using Connecter.Markup.Converters;

using System.Windows.Data;
using Connecter.Model;


namespace Connecter.Views {
  static class GalleryItemFileFormatDataLabelFactory {

    private static readonly Brush mTextBrush13;



    static GalleryItemFileFormatDataLabelFactory() {

      // A missing resource or a non-Brush value leaves this null, and every label then gets a null
      // foreground.
      mTextBrush13 = Application.Current.TryFindResource("TextBrush_13") as Brush;

    }



    public static Border CreateFileRendererLabel(object view) {

      var tooltipPanelContent = new TextBlock { Foreground = new SolidColorBrush(Colors.Black) };

      var labelContent = new TextBlock {

        Foreground = mTextBrush13,

        FontSize = 9,

        FontWeight = FontWeights.Bold,

        HorizontalAlignment = HorizontalAlignment.Center,

        VerticalAlignment = VerticalAlignment.Center,

        Margin = new Thickness(8, 0, 8, 0)

      };



      var labelPanel = new Border {

        Background = ItemStylingProvider.GetBrushForFileType(ItemTypeID.Image),

        HorizontalAlignment = HorizontalAlignment.Right,

        MaxWidth = 45,

        Height = 16,

        Margin = new Thickness(0, 1, 0, 0),

        Child = labelContent,

        ToolTip = new ToolTip { Content = tooltipPanelContent },

        IsHitTestVisible = true

      };



      // Each binding uses the passed view as its explicit Source, so the view needs these property
      // names; the label updates only when the view raises change notifications.
      var fileRendererBinding = new Binding("FileRenderer") { Source = view, Mode = BindingMode.OneWay };

      var fileRendererVisibilityWhenStringBinding = new Binding("FileRenderer") {

        Source = view,

        Mode = BindingMode.OneWay,

        Converter = StringToVisibilityConverter.Instance

      };

      var fileRendererToolTip = new Binding("FileRendererToolTip") { Source = view, Mode = BindingMode.OneWay };



      BindingOperations.SetBinding(labelContent, TextBlock.TextProperty, fileRendererBinding);

      // The whole border, tooltip included, is shown or hidden according to the converted
      // FileRenderer value.
      BindingOperations.SetBinding(labelPanel, UIElement.VisibilityProperty, fileRendererVisibilityWhenStringBinding);

      BindingOperations.SetBinding(tooltipPanelContent, TextBlock.TextProperty, fileRendererToolTip);



      return labelPanel;

    }

  }

}
