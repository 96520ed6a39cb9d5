/*
 * Carries what an icon selector needs: the default and current icon IDs, the initial
 * apply-to-children flag, a selection callback that receives the icon ID and that flag, and an
 * optional close callback.
 */
using System;

namespace Connecter
{
    public class SelectIconMessage
    {
        public string DefaultIconID { get; private set; }
        public string SelectedIconID { get; private set; }
        public bool ApplyToChildren { get; private set; }
        public Action<string, bool> OnIconSelected { get; private set; }
        public Action OnIconSelectorClosed { get; private set; }

        public SelectIconMessage(
            string defaultIconID,
            string selectedIconID,
            bool initialApplyToChildrenValue,
            Action<string, bool> onIconSelected,
            Action onIconSelectorClosed = null)
        {
            DefaultIconID = defaultIconID;
            SelectedIconID = selectedIconID;
            ApplyToChildren = initialApplyToChildrenValue;
            OnIconSelected = onIconSelected;
            // Null unless the caller supplies a close callback.
            OnIconSelectorClosed = onIconSelectorClosed;
        }
    }
}
