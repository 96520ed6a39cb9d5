using System;
using System.Windows.Media;
using Connecter.UndoRedo;

namespace Connecter.Components.Feedback
{
    /// <summary>
    /// Abstract class for all markups with a line color and a fill color.
    /// </summary>
    public abstract class MarkupWithFill : MarkupBase
    {
        /// <summary>
        /// Set only by the constructor and the FillColor setter.
        /// </summary>
        private Color mFillColor;    

        /// <summary>
        /// Returns the fill color of the markup. The color is a standard 
        /// .Net Framework System.Windows.Media.Color
        /// The property is get/set.
        /// 
        /// This is an undoable property.
        /// </summary>
        public Color FillColor
        {
            get
            {
                return mFillColor;
            }
            set
            {
                // An unchanged fill colour returns early, so no notification and no undo step are
                // produced.
                if(mFillColor.Equals(value))
                {
                    return;
                }
                
                // The old colour is kept so the undo step can restore it.
                var oldValue = mFillColor;
                mFillColor = value;
                OnPropertyChanged("FillColor");
                OnUndoablePropertyChanged(
                    PropertyUndoRedoChange.Create<Color>(this, "FillColor", oldValue, value)); 
                

            }
        }

        public MarkupWithFill(Color fillColor, Color lineColor, int lineWidth)
            : base(lineColor, lineWidth)
        {
            // The fill colour is assigned directly, so constructing a markup records no undo step.
            mFillColor = fillColor;
        }

        /// <summary>
        /// Get the drawing color associated with the fill color. 
        /// </summary>
        /// <returns> Drawing color associated with the fill color </returns>
        public virtual Color GetFillColorForDrawing()
        {
            // Passes the current fill colour to the overload that maps it to the colour used for
            // drawing.
            return GetFillColorForDrawing(FillColor);
        }
    }
}
