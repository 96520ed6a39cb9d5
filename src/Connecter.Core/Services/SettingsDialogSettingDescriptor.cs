/*
 * Describes how a settings dialog shows one property: the property's name, its label, and the
 * control type that renders it. ISettingsDialogSettings supplies these descriptors as a sequence.
 */
using System;
using System.Collections.Generic;
using Connecter.Extensibility;

namespace Connecter.Services
{
    public enum SettingsDialogControlType
    {
        CheckBox,
        TextBox,
        ComboBox
    }

    public interface ISettingsDialogSettings
    {
        IEnumerable<SettingsDialogSettingDescriptor> SettingDescriptors { get; }
    }

    public class SettingsDialogSettingDescriptor
    {
        public String PropertyName { get; private set; }
        public String DisplayName { get; private set; }
        public SettingsDialogControlType ControlType { get; private set; }

        /// <summary>
        /// The property is identified only by its name string, and nothing here checks that a
        /// property with that name exists.
        /// </summary>
        public SettingsDialogSettingDescriptor(String propertyName, String displayName, SettingsDialogControlType controlType)
        {
            PropertyName = propertyName;
            DisplayName = displayName;
            ControlType = controlType;
        }
    }
}
