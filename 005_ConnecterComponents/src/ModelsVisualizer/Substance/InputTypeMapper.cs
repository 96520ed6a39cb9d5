using Sybelio.FileFormats.Substance;

namespace Connecter.Components.ModelsVisualizer.Substance
{
    /// <summary>
    /// Class used to map substance input type to parameters type used in Connecter
    /// </summary>
    internal static class InputTypeMapper 
    {
        /// <summary>
        /// The checks run in a fixed order and the first match wins. An input flagged as both float
        /// and colour maps to FloatValue. An input matching none of the flags becomes Custom.
        /// </summary>
        public static ParamType MapToParamType(SBSMaterialInputMetadata input)
        {
            if (input.IsFloat)
                return ParamType.FloatValue;
            if (input.IsColor) 
                return ParamType.RgbColorValue;
            if (input.IsFloatVector)
                return ParamType.FloatVectorValue;
            if (input.IsBool)
                return ParamType.BoolValue;
            if(input.IsEnum)
                return ParamType.EnumValue;
            if (input.IsInt)
                return ParamType.IntValue;
            if (input.IsIntVector)
                return ParamType.IntVectorValue;
            if (input.IsString)
                return ParamType.StringValue;
            
            return ParamType.Custom;
        }

        /// <summary>
        /// Maps to UI control.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="paramType">Type of the parameter.</param>
        /// <returns>ParamUIControlType.</returns>
        public static ParamUIControlType MapUIControl(SBSMaterialInputMetadata input, ParamType paramType)
        {
            // An explicit widget takes precedence over the parameter type. For example, a Slider
            // on an IntValue input gives Number.
            switch (input.InputWidget)
            {
                case InputWidget.Angle:
                    return ParamUIControlType.Number;
                case InputWidget.Slider:
                    return ParamUIControlType.Number;
                case InputWidget.Color:
                    return ParamUIControlType.Color;
                case InputWidget.CheckBox:
                    return ParamUIControlType.Boolean;
                case InputWidget.Combo:
                    return ParamUIControlType.Picker;
                // Only the Default widget defers to the parameter type. Unknown widgets return
                // Default directly.
                case InputWidget.Default:
                    return TryGetDefaultUIControl(paramType);
                default:
                    return ParamUIControlType.Default;
            }
        }

        /// <summary>
        /// IntValue, Custom and any other type not listed here map to Default.
        /// </summary>
        public static ParamUIControlType TryGetDefaultUIControl(ParamType paramType)
        {
            switch (paramType)
            {
                case ParamType.IntVectorValue:
                case ParamType.FloatVectorValue:
                case ParamType.DoubleValue:
                case ParamType.FloatValue:
                    return ParamUIControlType.Number;
                case ParamType.BoolValue:
                    return ParamUIControlType.Boolean;
                case ParamType.StringValue:
                    return ParamUIControlType.Text;
                case ParamType.RgbColorValue:
                    return ParamUIControlType.Color;
                case ParamType.EnumValue:
                    return ParamUIControlType.Picker;
                default:
                    return ParamUIControlType.Default;
            }
        }
    }
}
