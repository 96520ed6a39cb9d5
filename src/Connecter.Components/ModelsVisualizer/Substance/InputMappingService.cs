/*
 * Turns Substance material input metadata into parameter descriptors. ShouldIncludeInput filters
 * the inputs. CreateDescriptor keys each descriptor by the input's ID, labels it with the input's
 * label, and adds the mapped type, the UI control and a range from GetRange. GetValue returns an
 * input's value, or an SBSEnumType for enum inputs.
 */
using Sybelio.FileFormats.Substance;


namespace Connecter.Components.ModelsVisualizer.Substance
{
    static class InputMappingService
    {
        public static ParamRange GetRange(SBSMaterialInputMetadata input)
        {
            // An explicit min and max wins, using the input's slider step. Otherwise angle widgets
            // get 0 to 360 in steps of 1, and every other input gets null.
            if (input.HasMinValue && input.HasMaxValue)
            {
                return new ParamRange(input.MinValueAsObject, input.MaxValueAsObject, input.SliderStep);
            }

            if (input.InputWidget == InputWidget.Angle)
            {
                return ParamRange.Float(0, 360, 1);
            }

            return null;
        }

        public static object GetValue(SBSMaterialInputMetadata input)
        {
            if (input.IsEnum)
            {
                return SBSEnumType.CreateForInput(input);
            }

            // Non-enum inputs return their value with every value mapping option applied.
            return input.GetValueAsObject(SBSValueMappingOptions.MapAll);
        }

        public static bool ShouldIncludeInput(SBSMaterialInputMetadata input)
        {
            // Excludes inputs with invalid widgets, special inputs, images and fonts.
            return input.InputWidget != InputWidget.Invalid
                && !input.IsSpecialInput
                && !input.IsImage
                && !input.IsFont;
        }

        public static ParameterDescriptor CreateDescriptor(SBSMaterialInputMetadata input, GroupDescription group, double orderingPriority)
        {
            // The parameter type comes from InputTypeMapper. Use the overload below to supply it
            // explicitly.
            return CreateDescriptor(input, InputTypeMapper.MapToParamType(input), group, orderingPriority);
        }

        public static ParameterDescriptor CreateDescriptor(SBSMaterialInputMetadata input, ParamType paramType, GroupDescription group, double orderingPriority)
        {
            return new ParameterDescriptor(
                input.ID.ToString(),
                input.Label,
                paramType,
                ParamUIMode.Update,
                InputTypeMapper.MapUIControl(input, paramType),
                group,
                GetRange(input),
                orderingPriority);
        }
    }
}
