using System;
using System.Windows;
using System.Windows.Media;

namespace Connecter.Controls
{
  /// <summary>
  /// Элемент управления, позволяюший отображать DrawingVisual на экране.
  /// </summary>
  public class DrawingVisualHost : FrameworkElement
  {
    /// <summary>
    /// Created with this host as parent, so added visuals become its visual children. They render
    /// only because the two overrides below report them.
    /// </summary>
    private VisualCollection mVisualCollection;

    /// <summary>
    /// Конструктор.
    /// </summary>
    public DrawingVisualHost()
    {
      mVisualCollection = new VisualCollection(this);
    }

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="visual">DrawingVisual для отображения.</param>
    public DrawingVisualHost(DrawingVisual visual) : this()
    {
      // VisualCollection.Add throws if the visual already has another visual parent.
      mVisualCollection.Add(visual);
    }

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="width">Ширина.</param>
    /// <param name="height">Высота.</param>
    /// <param name="visual">DrawingVisual для отображения.</param>
    public DrawingVisualHost(double width, double height, DrawingVisual visual) : this(visual)
    {
      // The host reports no desired size of its own, so without Width and Height it takes no space
      // in layouts that size to content.
      Width = width;
      Height = height;
    }

    /// <summary>
    /// Количество дочерних элементов.
    /// </summary>
    protected override int VisualChildrenCount => mVisualCollection.Count;

    /// <summary>
    /// Возвращает дочерний элемент.
    /// </summary>
    /// <param name="index">Индекс дочернего элемента.</param>
    /// <returns>Дочерний элемент.</returns>
    protected override Visual GetVisualChild(int index)
    {
      // Indices outside 0..Count-1 throw, as the GetVisualChild contract expects.
      if (index < 0 || index >= mVisualCollection.Count)
        throw new ArgumentOutOfRangeException();

      return mVisualCollection[index];
    }
  }
}
