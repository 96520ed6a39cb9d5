/*
 * Marks the start and end of color edits for undo. Opening the picker starts change tracking on
 * the edited object when it implements ISupportUndo, and closing the picker commits the tracked
 * changes. The value, writes and notifications come from DynamicAttribute<Color>.
 */
using Connecter.UndoRedo;
using System;
using System.Windows.Media;

namespace Connecter.Views
{
    internal class DynamicAttributeColor : DynamicAttribute<Color>
    {
        private bool mIsColorPickerOpened;

        public DynamicAttributeColor(AttributesCreationArgs args) : base(args)
        {
        }

        public bool IsColorPickerOpened
        {
            get { return mIsColorPickerOpened; }
            set
            {
                // Because equal values are ignored, each opening and each closing triggers the
                // begin or commit call only once.
                if (mIsColorPickerOpened == value)
                    return;

                mIsColorPickerOpened = value;
                OnPropertyChanged("IsColorPickerOpened");
                OnIsColorPickerOpenedChanged();
            }
        }

        private void OnIsColorPickerOpenedChanged()
        {
            if (IsColorPickerOpened)
            {
                // Objects that do not implement ISupportUndo are edited without tracking.
                if (mAccessor.Object is ISupportUndo supportUndo)
                {
                    supportUndo.BeginTrackChanges();
                }
            }
            else
            {
                if (mAccessor.Object is ISupportUndo supportUndo)
                {
                    supportUndo.CommitTrackedChanges();
                }
            }
        }
    }
}
