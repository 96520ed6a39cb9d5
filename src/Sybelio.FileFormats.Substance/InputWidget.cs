namespace Sybelio.FileFormats.Substance
{
    /// <summary>
    /// The widget an input asks for, by the number the native library reports (GuiWidget).
    /// The short names are the ones the visualizer components use for the same widgets.
    /// </summary>
    public enum InputWidget
    {
        Invalid = -1,
        Input_NoWidget = 0,
        Input_Slider = 1,
        Input_Angle = 2,
        Input_Color = 3,
        Input_Togglebutton = 4,
        Input_Combobox = 5,
        Input_Image = 6,
        Input_INTERNAL_COUNT = 7,

        Default = Input_NoWidget,
        Slider = Input_Slider,
        Angle = Input_Angle,
        Color = Input_Color,
        CheckBox = Input_Togglebutton,
        Combo = Input_Combobox,
    }
}
