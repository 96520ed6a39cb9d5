/*
 * Translates Substance material input metadata into the parameter types and UI control kinds used
 * by Connecter. A caller first gets a ParamType from MapToParamType, then passes it with the same
 * input to MapUIControl, which only looks at that type when the input's widget is Default.
 */
using Sybelio.FileFormats.Substance;

namespace Connecter.Components.ModelsVisualizer.Substance
{
    /// <summary>
    /// Class used to map substance input type to parameters type used in Connecter
    /// </summary>
    internal static class InputTypeMapper 
    {
        /// <summary>
        /// Checks the type flags in a fixed order and returns the first one set, so an input with
        /// several flags set gets the earliest listed type; if no flag is set the result is None.
        /// </summary>
        public static ParamType MapToParamType(SBSMaterialInputMetadata input)
        {
            if (input.IsFloat)
                return ParamType.Float;
            if (input.IsColor) 
                return ParamType.Color;
            if (input.IsFloatVector)
                return ParamType.FloatVector;
            if (input.IsBool)
                return ParamType.Bool;
            if(input.IsEnum)
                return ParamType.Enum;
            if (input.IsInt)
                return ParamType.Int;
            if (input.IsIntVector)
                return ParamType.IntVector;
            if (input.IsString)
                return ParamType.String;
            
            return ParamType.None;
        }

        /// <summary>
        /// Maps to UI control.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="paramType">Type of the parameter.</param>
        /// <returns>ParamUIControlType.</returns>
        public static ParamUIControlType MapUIControl(SBSMaterialInputMetadata input, ParamType paramType)
        {
            // An explicit widget decides the control on its own, whatever paramType says: Angle
            // and Slider both become a Spinner, and any widget not listed here gives None.
            switch (input.InputWidget)
            {
                case InputWidget.Angle:
                    return ParamUIControlType.Spinner;
                case InputWidget.Slider:
                    return ParamUIControlType.Spinner;
                case InputWidget.Color:
                    return ParamUIControlType.ColorPicker;
                case InputWidget.CheckBox:
                    return ParamUIControlType.Checkbox;
                case InputWidget.Combo:
                    return ParamUIControlType.ComboBox;
                case InputWidget.Default:
                    return TryGetDefaultUIControl(paramType);
                default:
                    return ParamUIControlType.None;
            }
        }

        /// <summary>
        /// Picks a control from the parameter type alone: IntVector, FloatVector, Double and Float
        /// get a Spinner, while Int, None and any other type not listed fall to None.
        /// </summary>
        public static ParamUIControlType TryGetDefaultUIControl(ParamType paramType)
        {
            switch (paramType)
            {
                case ParamType.IntVector:
                case ParamType.FloatVector:
                case ParamType.Double:
                case ParamType.Float:
                    return ParamUIControlType.Spinner;
                case ParamType.Bool:
                    return ParamUIControlType.Checkbox;
                case ParamType.String:
                    return ParamUIControlType.Textbox;
                case ParamType.Color:
                    return ParamUIControlType.ColorPicker;
                case ParamType.Enum:
                    return ParamUIControlType.ComboBox;
                default:
                    return ParamUIControlType.None;
            }
        }
    }
}
