/*
 * Wraps a StatusEnumValue for binding, copying its Color and IsNone into their own
 * change-notifying properties. Setting Value raises a change for Value, then a change for Color
 * and for IsNone where those differ. The constructor goes through the Value setter, so the copied
 * fields are filled from the start.
 */
namespace Connecter.ViewModels
{
    using System.Windows.Media;
    using Connecter.Model.BusinessObjects;

    internal class VersionStatusViewModel : BaseViewModel
    {
        private StatusEnumValue mValue;
        private Color mColor;
        private bool mIsNone;

        public StatusEnumValue Value
        {
            get { return mValue; }

            set
            {
                if (mValue == value)
                    return;

                mValue = value;
                OnPropertyChanged("Value");

                // A null Value keeps the earlier Color and IsNone instead of resetting them.
                if (mValue != null)
                {
                    Color = mValue.Color;
                    IsNone = mValue.IsNone;
                }
            }
        }

        public Color Color
        {
            get { return mColor; }

            set
            {
                // Assigning the current value returns early, so PropertyChanged is raised only on
                // a real change.
                if (mColor == value)
                    return;

                mColor = value;
                OnPropertyChanged("Color");
            }
        }

        public bool IsNone
        {
            get { return mIsNone; }

            set
            {
                if (mIsNone == value)
                    return;

                mIsNone = value;
                OnPropertyChanged("IsNone");
            }
        }

        /// <summary>
        /// Passing null leaves all three fields at their defaults, because the setter finds null
        /// equal to the initial null and returns.
        /// </summary>
        public VersionStatusViewModel(StatusEnumValue value)
        {
            Value = value;
        }
    }
}
