namespace Connecter
{
    /// <summary>
    /// The numbers are explicit and contiguous, 0 to 36; keep existing values when adding new ones,
    /// since they may be stored.
    /// </summary>
    public enum DynamicAttributeControlType
    {
        None = 0,
        Default = 1,
        MutexGroup = 2,
        SettingsGroup = 3,
        Spinner = 4,
        IntegerInput = 5,
        CheckBox = 6,
        TextBox = 7,
        WebLinkTextBox = 8,
        WatermarkTextBox = 9,
        TextArea = 10,
        TextAreaWithInlineFormatting = 11,
        TextBlock = 12,
        DatePicker = 13,
        ComboBox = 14,
        DoubleInput = 15,
        CommentBox = 16,
        RadioButtons = 17,
        FileSelector = 18,
        FolderSelector = 19,
        Option = 20,
        DateRange = 21,
        ColorPicker = 22,
        ColorPickerWithAlpha = 23,
        Slider = 24,
        ColorLabel = 25,
        CharacterInput = 26,
        StatusSelector = 27,
        TextEntryList = 28,
        RendererSelector = 29,
        FileFormatSelector = 30,
        FileFormatSelectorList = 31,
        FileFormatSelectorWithActivation = 32,
        FileFormatSelectorWithActivationList = 33,
        SharedCustomPropertyValueSeletor = 34,
        PasswordBox = 35,
        Object = 36
    }
}
