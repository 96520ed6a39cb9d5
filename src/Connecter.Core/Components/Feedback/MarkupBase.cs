using System;
using System.Windows.Media;
using Connecter.UndoRedo;

namespace Connecter.Components.Feedback
{
    /// <summary>
    /// Base for markups that carry a line colour and width. Setting either property to a new value
    /// raises a property change and records an undo step; setting the same value does neither.
    /// </summary>
    public abstract class MarkupBase : VisualMarkup
    {
        private Color mLineColor;
        
        private int mLineWidth;
        

        /// <summary>
        /// Returns the color of the line. The color is a standard .Net Framework System.Windows.Media.Color.
        /// The property is get/set.
        /// 
        /// This is an undoable property.
        /// </summary>
        public Color LineColor
        {
            get
            {
                return mLineColor;
            }
            set
            {
                // Equal colours return early, so reassigning the current value neither notifies
                // listeners nor adds an empty undo step.
                if(mLineColor.Equals(value))
                {
                    return;
                }
                
                // The previous value must be captured before the field is overwritten, because the
                // undo step restores it.
                var oldValue = mLineColor;
                mLineColor = value;
                // Listeners are notified before the undo step is recorded, and both fire only
                // after the field holds the new value.
                OnPropertyChanged("LineColor");
                OnUndoablePropertyChanged(
                    PropertyUndoRedoChange.Create<Color>(this, "LineColor", oldValue, value)); 
                

            }
        }

        /// <summary>
        /// Returns the width of the line.
        /// The property is get/set.
        /// 
        /// This is an undoable property.
        /// </summary>
        public int LineWidth
        {
            get
            {
                return mLineWidth;
            }
            set
            {
                // Any integer is accepted, including zero and negatives; only an unchanged value
                // is ignored.
                if(mLineWidth == value)
                {
                    return;
                }
                
                var oldValue = mLineWidth;
                mLineWidth = value;
                OnPropertyChanged("LineWidth");
                OnUndoablePropertyChanged(
                    PropertyUndoRedoChange.Create<int>(this, "LineWidth", oldValue, value)); 
                

            }
        }

        /// <summary>
        /// Create a markup with line color and width.
        /// </summary>
        /// <param name="lineColor"> Line color </param>
        /// <param name="lineWidth"> Line width </param>
        public MarkupBase(Color lineColor, int lineWidth)
        {
            // Fields are set directly so that construction raises no property change and records
            // no undo step.
            mLineColor = lineColor;
            mLineWidth = lineWidth;
        }
        
        /// <summary>
        /// Get the line width in the current view
        /// </summary>
        /// <returns> Line width </returns>
        public override int GetCurrentLineWidth()
        {
            // Returns the stored width as is, with no adjustment for the current view.
            return LineWidth;
        }
    }
}
