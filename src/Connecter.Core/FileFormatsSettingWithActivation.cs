/*
 * Adds an on/off flag to a file-format setting. The flag defaults to active and raises
 * IsActiveChanged only when its value actually changes.
 */
using Connecter.IO;
using Connecter.Model;
using System;
using System.Collections.Generic;

namespace Connecter
{
    public class FileFormatsSettingWithActivation : FileFormatsSetting
    {
        private bool mIsActive = false;

        public bool IsActive
        {
            get { return mIsActive; }
            set
            {
                // Setting the same value returns early, so subscribers see only real transitions.
                if (mIsActive == value) return;
                mIsActive = value;
                RaiseIsActiveChanged();
            }
        }

        public FileFormatsSettingWithActivation(ItemType itemType, bool isActive = true)
            : this(itemType, isActive, itemType.AllExtensions)
        {            
        }

        public FileFormatsSettingWithActivation(ItemType itemType, bool isActive, IEnumerable<FileExtension> extensions)
            : base(itemType, extensions)
        {
            // The field is assigned directly so that construction raises no IsActiveChanged event.
            mIsActive = isActive;
        }

        public event EventHandler IsActiveChanged;

        private void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
