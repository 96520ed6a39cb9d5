namespace Connecter
{
    /// <summary>
    /// The visual control which is used for displaying a param
    /// </summary>
    public enum ParamUIControlType
    {
        /// <summary>
        /// No control is specified
        /// </summary>
        None,
        /// <summary>
        /// The param displays as a Checkbox
        /// </summary>
        Checkbox,
        /// <summary>
        /// The param displays only on one label (TextBlock)
        /// </summary>
        TextBlock,
        /// <summary>
        /// The param displays on a textbox
        /// </summary>
        Textbox,
        /// <summary>
        /// The param displays on a watermarked textbox
        /// </summary>
        WatermarkTextBox,
        /// <summary>
        /// The param displays on a comment box that supports multiline text
        /// </summary>
        CommentBox,
        /// <summary>
        /// The param displays on a Color Picker control
        /// </summary>
        ColorPicker,
        /// <summary>
        /// The param displays on a Slider control
        /// </summary>
        Slider,
        /// <summary>
        /// The param displays on a Spinner control
        /// </summary>
        Spinner,
        /// <summary>
        /// The param displays on a combo box control
        /// </summary>
        ComboBox,
        /// <summary>
        /// The param displays on a radio buttons control
        /// </summary>
        RadioButtons,
        /// <summary>
        /// For file selection the param displays on a file selector control
        /// </summary>
        FileSelector,
        /// <summary>
        /// For folder selection the param displays on a folder selector control
        /// </summary>
        FolderSelector,
        /// <summary>
        /// The param displays on a color label - label/text with a background color 
        /// </summary>
        ColorLabel,
        /// <summary>
        /// The param displays on a product status selector
        /// </summary>
        StatusSelector,
        /// <summary>
        /// The param displays on a file format selector control
        /// </summary>
        FileFormatSeletor,
        /// <summary>
        /// The param displays on a checklist of file formats
        /// </summary>
        FileFormatSeletorList,
        /// <summary>
        /// The param displays on a file format selector control + a CheckBox for activation
        /// </summary>
        FileFormatSelectorWithActivation,
        /// <summary>
        /// The param displays on a checklist of file formats + a CheckBox for activation
        /// </summary>
        FileFormatSelectorWithActivationList,
        Custom,
        DoubleSlider,
        DoubleTextBox,
        ComboAndShow,
        BatchMoreSelector,
        FPath,
    }
}
