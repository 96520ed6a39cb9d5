/*
 * Holds a window's width and height as properties that raise PropertyChanged when they change.
 * Both backing fields start as NaN, which marks them as unset. The fields are protected so
 * subclass constructors can set default sizes without raising change events.
 */
using sybelio.ComponentModel;

namespace Connecter.Model.Items
{
    public class WindowSettingsBase : NotifyingPropertyChangeObject
    {
        protected double mWindowWidth = double.NaN;
        public double WindowWidth
        {
            get
            {
                return mWindowWidth;
            }
            set
            {
                // This returns early on an equal value so no event fires. Because NaN == NaN is
                // false, assigning NaN while the field is already NaN still raises
                // PropertyChanged.
                if(mWindowWidth == value)
                {
                    return;
                }
                mWindowWidth = value;
                OnPropertyChanged(nameof(WindowWidth));
            }
        }
        protected double mWindowHeight = double.NaN;
        public double WindowHeight
        {
            get
            {
                return mWindowHeight;
            }
            set
            {
                if(mWindowHeight == value)
                {
                    return;
                }
                mWindowHeight = value;
                OnPropertyChanged(nameof(WindowHeight));
            }
        }
    }
}
