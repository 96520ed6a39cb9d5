/*
 * Provides a base content control for the lightbox that turns key presses into the navigation and
 * delete commands held in its dependency properties, and fades the on-screen controls with the
 * mouse. When loaded, it looks up the elements named previousPreviewBtn, nextPreviewBtn and
 * thumbnailsArea. It sizes a hit rectangle and a one-unit outer band for each button, starts the
 * hideThumbsAreaStoryboard resource and takes focus so that key presses reach it. Each mouse move
 * then sets the buttons' opacity from where the cursor sits in those bands. It sets the thumbnail
 * area's opacity from the cursor's vertical distance and direction, and stops the hide storyboard
 * on the first approach.
 */
using Connecter.Controls;
using Connecter.Model.BusinessObjects;
using Connecter.ViewModels;
using sybelio.Presentation.WPF;
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media.Animation;

namespace Connecter.Views
{
  public class LightboxViewBase : ContentControl
  {
    #region Properties

    /// <summary>
    /// Run by the Down key, as PreviousItemCommand is by Up. Like every command property here it is
    /// optional: a null command, or one whose CanExecute is false, leaves the key unhandled.
    /// </summary>
    public static readonly DependencyProperty NextItemCommandProperty = DependencyProperty.Register("NextItemCommand", typeof(System.Windows.Input.ICommand), typeof(LightboxViewBase));
    public ICommand NextItemCommand
    {
      get { return (ICommand)GetValue(NextItemCommandProperty); }
      set { SetValue(NextItemCommandProperty, value); }
    }


    public static readonly DependencyProperty PreviousItemCommandProperty = DependencyProperty.Register("PreviousItemCommand", typeof(ICommand), typeof(LightboxViewBase));
    public ICommand PreviousItemCommand
    {
      get { return (ICommand)GetValue(PreviousItemCommandProperty); }
      set { SetValue(PreviousItemCommandProperty, value); }
    }


    /// <summary>
    /// Run by Space, while PreviousSameTypeItemCommand is run by Backspace.
    /// </summary>
    public static readonly DependencyProperty NextSameTypeItemCommandProperty = DependencyProperty.Register("NextSameTypeItemCommand", typeof(ICommand), typeof(LightboxViewBase));
    public ICommand NextSameTypeItemCommand
    {
      get { return (ICommand)GetValue(NextSameTypeItemCommandProperty); }
      set { SetValue(NextSameTypeItemCommandProperty, value); }
    }


    public static readonly DependencyProperty PreviousSameTypeItemCommandProperty = DependencyProperty.Register("PreviousSameTypeItemCommand", typeof(ICommand), typeof(LightboxViewBase));
    public ICommand PreviousSameTypeItemCommand
    {
      get { return (ICommand)GetValue(PreviousSameTypeItemCommandProperty); }
      set { SetValue(PreviousSameTypeItemCommandProperty, value); }
    }


    /// <summary>
    /// The Left and Right arrow keys run the previous and next preview commands.
    /// </summary>
    public static readonly DependencyProperty PreviousPreviewCommandProperty = DependencyProperty.Register("PreviousPreviewCommand", typeof(ICommand), typeof(LightboxViewBase));
    public ICommand PreviousPreviewCommand
    {
      get { return (ICommand)GetValue(PreviousPreviewCommandProperty); }
      set { SetValue(PreviousPreviewCommandProperty, value); }
    }


    public static readonly DependencyProperty NextPreviewCommandProperty = DependencyProperty.Register("NextPreviewCommand", typeof(ICommand), typeof(LightboxViewBase));
    public ICommand NextPreviewCommand
    {
      get { return (ICommand)GetValue(NextPreviewCommandProperty); }
      set { SetValue(NextPreviewCommandProperty, value); }
    }


    /// <summary>
    /// Run by Delete, but only on the first key-down of a press, never on auto-repeat.
    /// </summary>
    public static readonly DependencyProperty DeletePreviewCommandProperty = DependencyProperty.Register("DeletePreviewCommand", typeof(System.Windows.Input.ICommand), typeof(LightboxViewBase));
    public ICommand DeletePreviewCommand
    {
      get { return (ICommand)GetValue(DeletePreviewCommandProperty); }
      set { SetValue(DeletePreviewCommandProperty, value); }
    }


    /// <summary>
    /// Defaults are 6 thumbnails per row, 140 by 105 thumbnails, spacing 4 and margin 10;
    /// InitDimensions assigns values that depend on the size.
    /// </summary>
    public static readonly DependencyProperty ThumbnailsPerRowProperty = DependencyProperty.Register("ThumbnailsPerRow", typeof(int), typeof(LightboxViewBase), new PropertyMetadata(6));
    public int ThumbnailsPerRow
    {
      get { return (int)GetValue(ThumbnailsPerRowProperty); }
      set { SetValue(ThumbnailsPerRowProperty, value); }
    }


    public static readonly DependencyProperty ThumbnailWidthProperty = DependencyProperty.Register("ThumbnailWidth", typeof(double), typeof(LightboxViewBase), new PropertyMetadata(140.0d));
    public double ThumbnailWidth
    {
      get { return (double)GetValue(ThumbnailWidthProperty); }
      set { SetValue(ThumbnailWidthProperty, value); }
    }


    public static readonly DependencyProperty ThumbnailHeightProperty = DependencyProperty.Register("ThumbnailHeight", typeof(double), typeof(LightboxViewBase), new PropertyMetadata(105.0d));
    public double ThumbnailHeight
    {
      get { return (double)GetValue(ThumbnailHeightProperty); }
      set { SetValue(ThumbnailHeightProperty, value); }
    }


    public static readonly DependencyProperty ThumbnailSpacingProperty = DependencyProperty.Register("ThumbnailSpacing", typeof(double), typeof(LightboxViewBase), new PropertyMetadata(4.0d));
    public double ThumbnailSpacing
    {
      get { return (double)GetValue(ThumbnailSpacingProperty); }
      set { SetValue(ThumbnailSpacingProperty, value); }
    }


    public static readonly DependencyProperty ThumbnailsAreaMarginProperty = DependencyProperty.Register("ThumbnailsAreaMargin", typeof(double), typeof(LightboxViewBase), new PropertyMetadata(10.0d));
    public double ThumbnailsAreaMargin
    {
      get { return (double)this.GetValue(ThumbnailsAreaMarginProperty); }
      set { this.SetValue(ThumbnailsAreaMarginProperty, value); }
    }


    /// <summary>
    /// Defaults to 0; InitDimensions sets it to the height of the most whole thumbnail rows, plus
    /// margins, that fit in a third of the height.
    /// </summary>
    public static readonly DependencyProperty ThumbnailsAreaMaxHeightProperty =
      DependencyProperty.Register("ThumbnailsAreaMaxHeight", typeof(double), typeof(LightboxViewBase), new PropertyMetadata(0.0d));
    public double ThumbnailsAreaMaxHeight
    {
      get { return (double)this.GetValue(ThumbnailsAreaMaxHeightProperty); }
      set { this.SetValue(ThumbnailsAreaMaxHeightProperty, value); }
    }

    /// <summary>
    /// Width of the fade band around each preview button, in device-independent units. The opacity
    /// formulas divide by it, so a band of 1 goes from 0 to 1 across one unit.
    /// </summary>
    private const double BTNS_MARGIN = 1.0d;

    /// <summary>
    /// Button bounds in the button's own coordinates. The outer rectangle adds the fade band above,
    /// below and on the right side.
    /// </summary>
    private Rect mPreviousPreviewBtnRect = Rect.Empty;
    private Rect mPreviousPreviewBtnOuterRect = Rect.Empty;

    /// <summary>
    /// Same as the previous-button rectangles, except that the band is added on the left side
    /// instead of the right.
    /// </summary>
    private Rect mNextPreviewBtnRect = Rect.Empty;
    private Rect mNextPreviewBtnOuterRect = Rect.Empty;

    /// <summary>
    /// Found by name when loaded. Each stays null if no such element is found, and the mouse
    /// handling then skips it.
    /// </summary>
    private FrameworkElement mPreviousPreviewBtn;
    private FrameworkElement mNextPreviewBtn;
    private FrameworkElement mThumbnailsArea;

    /// <summary>
    /// Starts at negative infinity so that the first mouse move counts as moving towards the
    /// thumbnail area.
    /// </summary>
    private double mPreviousMouseYPosRelativeToThumbsArea = Double.NegativeInfinity;

    /// <summary>
    /// Set on load and cleared by the first cancel, so the cancel does its work at most once.
    /// </summary>
    private Storyboard mHideThumbsAreaStoryboard;

    #endregion Properties

    #region Methods

    public LightboxViewBase()
    {
      this.MouseMove += OnMouseMove;
      this.Loaded += OnLoaded;
      // Registered for the tunnelling PreviewKeyDown, so this control sees the arrow, Space,
      // Backspace and Delete keys before the focused child does. It can then mark them handled
      // before the child uses them.
      this.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(OnKeyDown));
    }

    /// <summary>
    /// Picks the row count, thumbnail width, spacing and margin from bands of width, then derives
    /// the height values. For a size of 1920 by 1080 it picks width 208, spacing 4 and margin 40.
    /// </summary>
    private void InitDimensions(Size desiredSize)
    {
      if (desiredSize.Width < 1152.0d)
      {
        ThumbnailsPerRow = 6;
        ThumbnailWidth = 122;
        ThumbnailSpacing = 1f;
        ThumbnailsAreaMargin = 8.0f;
      }
      else if (desiredSize.Width >= 1152.0d && desiredSize.Width < 1280.0d)
      {
        ThumbnailsPerRow = 6;
        ThumbnailWidth = 132.0d;
        ThumbnailSpacing = 1.0d;
        ThumbnailsAreaMargin = 10.0d;
      }
      else if (desiredSize.Width >= 1280.0d && desiredSize.Width < 1360.0d)
      {
        ThumbnailsPerRow = 7;
        ThumbnailWidth = 144.0d;
        ThumbnailSpacing = 2.0d;
        ThumbnailsAreaMargin = 10.0d;
      }
      else if (desiredSize.Width >= 1360.0d && desiredSize.Width < 1440.0d)
      {
        ThumbnailsPerRow = 6;
        ThumbnailWidth = 154.0d;
        ThumbnailSpacing = 2.0d;
        ThumbnailsAreaMargin = 10.0d;
      }
      else if (desiredSize.Width >= 1440.0d && desiredSize.Width < 1600.0d)
      {
        ThumbnailsPerRow = 6;
        ThumbnailWidth = 164.0d;
        ThumbnailSpacing = 2.0d;
        ThumbnailsAreaMargin = 10.0d;
      }
      else if (desiredSize.Width >= 1600.0d && desiredSize.Width < 1920.0d)
      {
        ThumbnailsPerRow = 6;
        ThumbnailWidth = 186;
        ThumbnailSpacing = 3.0d;
        ThumbnailsAreaMargin = 10.0d;
      }
      else if (desiredSize.Width >= 1920.0d && desiredSize.Width < 2048.0d)
      {
        ThumbnailsPerRow = 6;
        ThumbnailWidth = 208.0d;
        ThumbnailSpacing = 4.0d;
        ThumbnailsAreaMargin = 40.0d;
      }
      else if (desiredSize.Width >= 2048.0d && desiredSize.Width < 2560.0d)
      {
        ThumbnailsPerRow = 7;
        ThumbnailWidth = 208.0d;
        ThumbnailSpacing = 4.0d;
        ThumbnailsAreaMargin = 40.0d;
      }
      else if (desiredSize.Width >= 2560.0d)
      {
        // From a width of 2560 up, ThumbnailsPerRow keeps whatever value it already has.
        ThumbnailWidth = 208.0d;
        ThumbnailSpacing = 4.0d;
        ThumbnailsAreaMargin = 48.0d;
      }

      // Scales the width by the size's aspect ratio, adds spacing on both sides and rounds up. For
      // 1920 by 1080 this is ceil(208 * 1080 / 1920 + 8) = 125.
      ThumbnailHeight = Math.Ceiling(ThumbnailWidth * desiredSize.Height / desiredSize.Width + ThumbnailSpacing * 2.0d);

      // Adds rows until the next one would pass a third of the height. Continuing the 1920 by 1080
      // case, the limit is 360: one row gives 125 + 80 = 205, two give 330, and three give 455 and
      // stop, so the result is 330.
      double thumbsAreaMaxHeight = 0.0d;
      double maxHeightCandidate = desiredSize.Height / 3.0d;
      double totalHeight = 0.0d;
      for (int i = 1; true; i++)
      {
        totalHeight = i * ThumbnailHeight + 2.0d * ThumbnailsAreaMargin;
        if (totalHeight > maxHeightCandidate)
          break;

        thumbsAreaMaxHeight = totalHeight;
      }

      // If even one row passes the limit, the loop kept nothing, so the one-row total is used and
      // the area exceeds a third of the height.
      ThumbnailsAreaMaxHeight = thumbsAreaMaxHeight > 0.0d ? thumbsAreaMaxHeight : totalHeight;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      // Children<FrameworkElement>() is an imported extension. The loop stops early once all three
      // named elements have been found.
      foreach (FrameworkElement element in this.Children<FrameworkElement>())
      {
        if (string.Equals(element.Name, "previousPreviewBtn"))
        {
          mPreviousPreviewBtn = element;
          // The rectangles use the ActualWidth and ActualHeight at load time, and this class
          // computes them only here.
          UpdatePreviousPreviewBtnRects();
        }
        else if (string.Equals(element.Name, "nextPreviewBtn"))
        {
          mNextPreviewBtn = element;
          UpdateNextPreviewBtnRects();
        }
        else if (string.Equals(element.Name, "thumbnailsArea"))
        {
          mThumbnailsArea = element;
        }

        if (mPreviousPreviewBtn != null && mNextPreviewBtn != null && mThumbnailsArea != null)
          break;
      }

      // Starts the storyboard defined in resources. CancelThumbAreaHideAnimation later stops it
      // and keeps the opacity the area had reached.
      mHideThumbsAreaStoryboard = this.Resources["hideThumbsAreaStoryboard"] as Storyboard;
      mHideThumbsAreaStoryboard.Begin();

      // Taking keyboard focus makes key events route through this control, so OnKeyDown receives
      // them without a prior click.
      this.Focus();
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
      // Each key is marked handled only when its command exists and CanExecute(null) is true;
      // otherwise the key keeps routing to other handlers.
      switch (e.Key)
      {
        case Key.Right:
          if (NextPreviewCommand != null && NextPreviewCommand.CanExecute(null))
          {
            NextPreviewCommand.Execute(null);
            e.Handled = true;
          }
          break;
        case Key.Left:
          if (PreviousPreviewCommand != null && PreviousPreviewCommand.CanExecute(null))
          {
            PreviousPreviewCommand.Execute(null);
            e.Handled = true;
          }
          break;
        case Key.Down:
          if (NextItemCommand != null && NextItemCommand.CanExecute(null))
          {
            NextItemCommand.Execute(null);
            e.Handled = true;
          }
          break;
        case Key.Up:
          if (PreviousItemCommand != null && PreviousItemCommand.CanExecute(null))
          {
            PreviousItemCommand.Execute(null);
            e.Handled = true;
          }
          break;
        case Key.Space:
          if (NextSameTypeItemCommand != null && NextSameTypeItemCommand.CanExecute(null))
          {
            NextSameTypeItemCommand.Execute(null);
            e.Handled = true;
          }
          break;
        case Key.Back:
          if (PreviousSameTypeItemCommand != null && PreviousSameTypeItemCommand.CanExecute(null))
          {
            PreviousSameTypeItemCommand.Execute(null);
            e.Handled = true;
          }
          break;
        case Key.Delete:
          // Ignoring auto-repeat means holding Delete runs the command once per press, and the
          // repeats are left unhandled.
          if (e.IsRepeat) return;

          if (DeletePreviewCommand != null && DeletePreviewCommand.CanExecute(null))
          {
            DeletePreviewCommand.Execute(null);
            e.Handled = true;
          }
          break;
      }
    }

    private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
      // Vertical distance above the thumbnail area over which its opacity rises from 0 to 1.
      double thumbnailsAreaTotalFadeoutRange = 300.0d;

      if (mPreviousPreviewBtn != null)
      {
        Point relativeMousePos = e.GetPosition(mPreviousPreviewBtn);
        // Rect.Contains includes edges, so the cursor on the inner rectangle's boundary already
        // gives full opacity.
        if (mPreviousPreviewBtnRect.Contains(relativeMousePos))
        {
          mPreviousPreviewBtn.Opacity = 1.0d;
        }
        else if (!mPreviousPreviewBtnOuterRect.Contains(relativeMousePos))
        {
          mPreviousPreviewBtn.Opacity = 0.0d;
        }
        else
        {
          // Opacity equals exactly 1 at the inner rectangle boundaries and falls to 0 at the outer rectangle boundaries.

          double relativeWidthFactor = -1 * (((relativeMousePos.X - mPreviousPreviewBtnOuterRect.Width) / BTNS_MARGIN));
          // The width term works out as outer width minus X: 1 at the button's right edge and 0 at
          // the band's edge. The height term is 1 + Y above the button and 1 + height - Y below
          // it. For a 40 by 80 button at (40.5, 20), the width term is 0.5, the height term is 61,
          // and the opacity is 0.5.
          double relativeHeightFactor = relativeMousePos.Y < 0 ? relativeMousePos.Y : (mPreviousPreviewBtnRect.Height - relativeMousePos.Y);
          double relativeHeightOpacity = (1 + relativeHeightFactor) / BTNS_MARGIN;
          mPreviousPreviewBtn.Opacity = Math.Min(relativeWidthFactor, relativeHeightOpacity);
        }
      }

      if (mNextPreviewBtn != null)
      {
        Point relativeMousePos = e.GetPosition(mNextPreviewBtn);
        if (mNextPreviewBtnRect.Contains(relativeMousePos))
        {
          mNextPreviewBtn.Opacity = 1.0d;
        }
        else if (!mNextPreviewBtnOuterRect.Contains(relativeMousePos))
        {
          mNextPreviewBtn.Opacity = 0.0d;
        }
        else
        {
          // Opacity equals exactly 1 at the inner rectangle boundaries and falls to 0 at the outer rectangle boundaries.

          double relativeWidthFactor = (1 + relativeMousePos.X) / BTNS_MARGIN;
          // Here the width term is 1 + X: 1 at the left edge and 0 one unit to the left. Within
          // the button's width it is at least 1, so the height term decides.
          double relativeHeightFactor = relativeMousePos.Y < 0 ? relativeMousePos.Y : (mNextPreviewBtnRect.Height - relativeMousePos.Y);
          double relativeHeightOpacity = (1 + relativeHeightFactor) / BTNS_MARGIN;
          mNextPreviewBtn.Opacity = Math.Min(relativeWidthFactor, relativeHeightOpacity);
        }
      }

      if (mThumbnailsArea != null)
      {
        // Y is measured from the area's top edge, so negative values lie above it.
        double relativeMousePosY = e.GetPosition(mThumbnailsArea).Y;

        // An unchanged Y counts as moving away.
        bool movingTowardsThumbsArea = (relativeMousePosY > mPreviousMouseYPosRelativeToThumbsArea);

        double relativeHeightOpacity;
        // Any Y above 0 gives full opacity, including a Y below the area's bottom edge.
        if (relativeMousePosY > 0.0d)
        {
          // Cursor inside the thumbnail area.
          mThumbnailsArea.Opacity = 1.0d;
          CancelThumbAreaHideAnimation();
        }
        else if (relativeMousePosY < (-1 * thumbnailsAreaTotalFadeoutRange))
        {
          // Cursor outside animation range. Hide entirely when moving away.

          if (!movingTowardsThumbsArea)
          {
            mThumbnailsArea.Opacity = 0.0d;
          }
        }
        else
        {
          // Linear in the distance: Y = -300 gives 0, -150 gives 0.5 and 0 gives 1.
          relativeHeightOpacity = (thumbnailsAreaTotalFadeoutRange + relativeMousePosY) / thumbnailsAreaTotalFadeoutRange;

          // While moving towards the thumbnail area, only fade in.
          if (!movingTowardsThumbsArea || relativeHeightOpacity > mThumbnailsArea.Opacity)
          {
            // While moving towards the area a lower value is skipped, so the area never dims on
            // approach. Moving away applies the value and dims it.
            mThumbnailsArea.Opacity = relativeHeightOpacity;
          }

          // Any position within the 300-unit range also stops the hide storyboard.
          CancelThumbAreaHideAnimation();
        }

        // Stored after the comparison so that the next move is compared against this one.
        mPreviousMouseYPosRelativeToThumbsArea = relativeMousePosY;
      }
    }

    /// <summary>
    /// Stopping a storyboard returns the property to its base value. The current animated opacity
    /// is therefore read first and written back afterwards, so the area stays where the fade left
    /// it. Clearing the field makes later calls do nothing; the only caller checks that
    /// mThumbnailsArea is set.
    /// </summary>
    private void CancelThumbAreaHideAnimation()
    {
      if (mHideThumbsAreaStoryboard != null)
      {
        double originalOpacity = mThumbnailsArea.Opacity;

        mHideThumbsAreaStoryboard.Stop();
        mHideThumbsAreaStoryboard = null;

        AnimationHelpers.CancelAnimation(mThumbnailsArea, UIElement.OpacityProperty);

        mThumbnailsArea.Opacity = originalOpacity;
      }
    }

    private void UpdatePreviousPreviewBtnRects()
    {
      mPreviousPreviewBtnRect = new Rect(0.0d, 0.0d, mPreviousPreviewBtn.ActualWidth, mPreviousPreviewBtn.ActualHeight);
      // With the default margin, X spans 0 to width + 1 and Y spans -1 to height + 1.
      mPreviousPreviewBtnOuterRect = new Rect(0.0d, -BTNS_MARGIN, mPreviousPreviewBtn.ActualWidth + BTNS_MARGIN, mPreviousPreviewBtn.ActualHeight + BTNS_MARGIN * 2.0d);
    }

    private void UpdateNextPreviewBtnRects()
    {
      mNextPreviewBtnRect = new Rect(0.0d, 0.0d, mNextPreviewBtn.ActualWidth, mNextPreviewBtn.ActualHeight);
      // Starts one unit to the left and one unit above, so X spans -1 to width and Y spans -1 to
      // height + 1.
      mNextPreviewBtnOuterRect = new Rect(-BTNS_MARGIN, -BTNS_MARGIN, mNextPreviewBtn.ActualWidth + BTNS_MARGIN, mNextPreviewBtn.ActualHeight + BTNS_MARGIN * 2.0d);
    }

    #endregion Methods
  }
}
