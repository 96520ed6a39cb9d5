/*
 * Describes one material input: its identity, group, label, widget, value type, and its current,
 * minimum and maximum values, all kept as comma-separated invariant-culture text. The typed
 * getters parse that text on every access, switching on the SubstanceIOType through
 * SubstanceIOTypeExtensions. Nothing is cached, so a malformed string only shows up when a getter
 * is read. The CreateInput overloads pass new values to SBSMaterialInput.Create, which writes them
 * in the same text format. The file also holds small companion types for enum entries,
 * value-mapping options, presets and output images.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media;

namespace Sybelio.FileFormats.Substance
{
    public class SBSMaterialInputMetadata
    {
        public uint ID { get; private set; }
        public string Group { get; private set; }
        public string Label { get; private set; }
        /// <summary>
        /// This is the only property with a public setter.
        /// TryFixInvalidTypeAndInputWidgetCombination rewrites it, and IsColor, IsBool and IsEnum
        /// follow whatever value it holds.
        /// </summary>
        public InputWidget InputWidget { get; set; }

        public SubstanceIOType Type { get; private set; }
        /// <summary>
        /// This is 1 for scalar and non-numeric types and 2 to 4 for vectors. Every vector parser
        /// below uses it as the expected element count.
        /// </summary>
        public int ComponentsCount { get { return Type.ComponentsCount(); } }

        public string ValueAsString { get; private set; }
        public string MinValueAsString { get; private set; }
        public string MaxValueAsString { get; private set; }
        public float SliderStep { get; private set; }
        public bool SliderClamp { get; private set; }
        public IEnumerable<SBSMaterialInputEnumValue> EnumValues { get; private set; }

        /// <summary>
        /// An absent bound is a null or empty string, and MinValueAsObject and MaxValueAsObject
        /// then return null.
        /// </summary>
        public bool HasMinValue { get { return !string.IsNullOrEmpty(MinValueAsString); } }
        public bool HasMaxValue { get { return !string.IsNullOrEmpty(MaxValueAsString); } }

        /// <summary>
        /// Sliders and angles need a numeric type, the colour widget needs Float3 or Float4, toggle
        /// buttons and comboboxes need a scalar int, and the image widget needs the image type. No
        /// widget and the internal count value are accepted with any type, and any other widget
        /// value is rejected.
        /// </summary>
        public bool IsTypeAndInputWidgetCombinationValid
        {
            get
            {
                switch(InputWidget)
                {
                    case InputWidget.Input_NoWidget:
                        return true;

                    case InputWidget.Input_Slider:
                    case InputWidget.Input_Angle:
                        return IsFloatOrFloatVetor || IsIntOrIntVector;

                    case InputWidget.Input_Color:
                        return Type.CanRepresentColor();

                    case InputWidget.Input_Togglebutton:
                    case InputWidget.Input_Combobox:
                        return Type.IsInt();

                    case InputWidget.Input_Image:
                        return Type.IsImage();

                    case InputWidget.Input_INTERNAL_COUNT:
                        return true;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// A combobox with an empty EnumValues list is not an enum, so SBSMaterialInput.Create
        /// handles its value through the int branch.
        /// </summary>
        public bool IsEnum { get { return InputWidget == InputWidget.Input_Combobox && EnumValues.Any(); } }
        /// <summary>
        /// This is decided by the widget alone, whatever the type; the flags that follow are
        /// decided by the type alone.
        /// </summary>
        public bool IsBool { get { return InputWidget == InputWidget.Input_Togglebutton; } }
        public bool IsFloat { get { return Type.IsFloat(); } }
        public bool IsFloatVector { get { return Type.IsFloatVector(); } }
        public bool IsFloatOrFloatVetor { get { return Type.IsFloatOrFloatVector(); } }
        public bool IsInt { get { return Type.IsInt(); } }
        public bool IsIntVector { get { return Type.IsIntVector(); } }
        public bool IsIntOrIntVector { get { return Type.IsIntOrIntVector(); } }
        public bool IsString { get { return Type.IsString(); } }
        public bool IsImage { get { return Type.IsImage(); } }
        public bool IsFont { get { return Type.IsFont(); } }

        /// <summary>
        /// Like IsBool, this is widget-based. IsRGBColor and IsRGBAColor add the type check, so a
        /// colour widget on a Float2 input is IsColor but neither of those.
        /// </summary>
        public bool IsColor { get { return InputWidget == InputWidget.Input_Color; } }
        public bool IsRGBColor { get { return IsColor && Type.IsRGBColor(); } }
        public bool IsRGBAColor { get { return IsColor && Type.IsRGBAColor(); } }

        /// <summary>
        /// Reserved labels match case-insensitively, so "$OutputSize" also counts.
        /// </summary>
        public bool IsOutputSize { get { return string.Equals(Label, "$outputsize", StringComparison.OrdinalIgnoreCase); } }
        public bool IsRandomSeed { get { return string.Equals(Label, "$randomseed", StringComparison.OrdinalIgnoreCase); } }
        /// <summary>
        /// Any label starting with "$" counts, including the two reserved ones above.
        /// </summary>
        public bool IsSpecialInput { get { return Label.StartsWith("$"); } }
        
        /// <summary>
        /// Returns a boxed float, float[], int or int[] chosen by type, and the raw string for
        /// every other type, such as String, Image or Font.
        /// </summary>
        public object ValueAsObject
        {
            get
            {
                if (Type.IsFloat())
                {
                    return this.ValueAsFloat;
                } else if (Type.IsFloatVector())
                {
                    return this.ValueAsFloatVector;
                } else if (Type.IsInt())
                {
                    return this.ValueAsInt;
                } else if(Type.IsIntVector())
                {
                    return this.ValueAsIntVector;
                } else
                {
                    return this.ValueAsString;
                }
            }
        }

        public float ValueAsFloat
        {
            get
            {
                return Parse(ValueAsString);
            }
        }

        public bool ValueAsBool
        {
            get
            {
                // Only exactly 1 is true; 0, 2 and -1 are all false.
                return ValueAsInt == 1;
            }
        }

        public float[] ValueAsFloatVector
        {
            get
            {
                return ToFloatVector(ValueAsString, ComponentsCount);
            }
        }

        public int ValueAsInt
        {
            get
            {
                return int.Parse(ValueAsString);
            }
        }

        public int[] ValueAsIntVector
        {
            get
            {
                return ToIntVector(ValueAsString, ComponentsCount);
            }
        }


        /// <summary>
        /// Returns Colors.Transparent unless the type is Float3 or Float4. The components are
        /// channel fractions converted by ColorSpaceConverter; for example "1,0.5,0" on Float3
        /// gives opaque R=255, G=128, B=0.
        /// </summary>
        public System.Windows.Media.Color ValueAsColor
        {
            get
            {
                System.Windows.Media.Color color = Colors.Transparent;
                if (Type.CanRepresentColor())
                {
                    var components = ValueAsFloatVector;
                    if (Type.IsRGBColor())
                    {
                        color = System.Windows.Media.Color.FromRgb(
                            ColorSpaceConverter.ToByteColorValue(components[0]),
                            ColorSpaceConverter.ToByteColorValue(components[1]),
                            ColorSpaceConverter.ToByteColorValue(components[2]));
                    } else if (Type.IsRGBAColor())
                    {
                        // FromArgb takes alpha first, so the fourth component moves to the front:
                        // "1,0.5,0,0.25" gives A=64, R=255, G=128, B=0.
                        color = System.Windows.Media.Color.FromArgb(
                            ColorSpaceConverter.ToByteColorValue(components[3]),
                            ColorSpaceConverter.ToByteColorValue(components[0]),
                            ColorSpaceConverter.ToByteColorValue(components[1]),
                            ColorSpaceConverter.ToByteColorValue(components[2]));
                    }
                }
                return color;
            }
        }

        public SBSMaterialInputEnumValue EnumValue
        {
            get
            {
                // Compares each entry's integer, printed as text, with the raw value string. With
                // no match, FirstOrDefault yields null.
                return EnumValues.FirstOrDefault((v) => v.Value.ToString() == ValueAsString);
            }
        }

        public string[] ValuesAsStringArray
        {
            get
            {
                // A scalar is returned whole without splitting, so a string value that contains
                // commas stays a single element.
                if (ComponentsCount == 1)
                {
                    return new string[] { ValueAsString };
                }
                else
                {
                    return ValueAsString.Split(new char[] {','});
                }
            }
        }

        public object[] ValuesAsObjectsArray
        {
            get
            {
                // Integer vectors are parsed as ints here, so each element comes back as a boxed
                // int, matching ValueAsObject.
                if (ComponentsCount > 1)
                {
                    // Unlike ToVector, this splits without checking the part count, so the array
                    // length follows the text.
                    var strings = ValueAsString.Split(new char[] { ',' });

                    if (Type.IsFloatVector())
                    {
                        return strings.Select((c) => (object)Parse(c)).ToArray();
                    }
                    else if(Type.IsIntVector())
                    {
                        return strings.Select((c) => (object)int.Parse(c, CultureInfo.InvariantCulture)).ToArray();
                    }
                }
                
                // Only single-component types reach this line, because every type with more than
                // one component is a float or int vector. The scalar is wrapped in a one-element
                // array.
                return new object[] { ValueAsObject };
            }
        }

        /// <summary>
        /// Colour mapping wins over bool mapping when both options are set. IsColor only needs the
        /// colour widget, so a colour widget on a type that cannot hold a colour yields
        /// Colors.Transparent.
        /// </summary>
        public object GetValueAsObject(SBSValueMappingOptions options)
        {
            if (options.MapVectorToColor && IsColor)
            {
                return ValueAsColor;
            } else if(options.MapIntegerToBool && IsBool)
            {
                return ValueAsBool;
            }
            return ValueAsObject;
        }

        /// <summary>
        /// Vectors report only their first component, through MinValueAsFloat or MinValueAsInt. A
        /// missing bound or a non-numeric type gives null.
        /// </summary>
        public object MinValueAsObject
        {
            get
            {
                if (HasMinValue)
                {
                    if (Type.IsFloatOrFloatVector())
                    {
                        return MinValueAsFloat;
                    }
                    else if (Type.IsIntOrIntVector())
                    {
                        return MinValueAsInt;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Throws InvalidCastException for anything other than a float or float vector. For a
        /// vector whose text has the wrong number of parts, ToVector's zero-filled array makes this
        /// 0.
        /// </summary>
        public float MinValueAsFloat
        {
            get
            {
                if (Type.IsFloat())
                {
                    return Parse(MinValueAsString);
                } else if(Type.IsFloatVector())
                {
                    return MinValueAsFloatVector[0];
                } else
                {
                    throw new InvalidCastException("The value type is not float");
                }
            }
        }

        public float[] MinValueAsFloatVector
        {
            get
            {
                return ToFloatVector(MinValueAsString, ComponentsCount);
            }
        }

        /// <summary>
        /// The int counterpart of MinValueAsFloat: a vector gives its first component, and a
        /// non-int type throws InvalidCastException.
        /// </summary>
        public int MinValueAsInt
        {
            get
            {
                if (Type.IsInt())
                {
                    return int.Parse(MinValueAsString);
                } else if (Type.IsIntVector())
                {
                    return MinValueAsIntVector[0];
                } else
                {
                    throw new InvalidCastException("The value type is not float");
                }
            }
        }

        public int[] MinValueAsIntVector
        {
            get
            {
                return ToIntVector(MinValueAsString, ComponentsCount);
            }
        }

        /// <summary>
        /// Mirrors MinValueAsObject for the upper bound: first component only, and null when the
        /// bound is absent or the type is not numeric.
        /// </summary>
        public object MaxValueAsObject
        {
            get
            {
                if (HasMaxValue)
                {
                    if (Type.IsFloatOrFloatVector())
                    {
                        return MaxValueAsFloat;
                    }
                    else if (Type.IsIntOrIntVector())
                    {
                        return MaxValueAsInt;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Same rules as MinValueAsFloat, applied to the maximum string.
        /// </summary>
        public float MaxValueAsFloat
        {
            get
            {
                if (Type.IsFloat())
                {
                    return Parse(MaxValueAsString);
                } else if(Type.IsFloatVector())
                {
                    return MaxValueAsFloatVector[0];
                } else
                {
                    throw new InvalidCastException("The value type is not float");
                }
            }
        }

        public float[] MaxValueAsFloatVector
        {
            get
            {
                return ToFloatVector(MaxValueAsString, ComponentsCount);
            }
        }

        /// <summary>
        /// Same rules as MinValueAsInt, applied to the maximum string.
        /// </summary>
        public int MaxValueAsInt
        {
            get
            {
                if (Type.IsInt())
                {
                    return int.Parse(MaxValueAsString);
                } else if (Type.IsIntVector())
                {
                    return MaxValueAsIntVector[0];
                } else
                {
                    throw new InvalidCastException("The value type is not float");
                }
            }
        }

        public int[] MaxValueAsIntVector
        {
            get
            {
                return ToIntVector(MaxValueAsString, ComponentsCount);
            }
        }

        /// <summary>
        /// Stores the arguments as given; an invalid pairing of type and widget can be repaired
        /// later with TryFixInvalidTypeAndInputWidgetCombination.
        /// </summary>
        public SBSMaterialInputMetadata(uint id,
            string group,
            string label,
            InputWidget inputWidget,
            SubstanceIOType type, 
            string valueAsString, 
            string minValueAsString,
            string maxValueAsString,
            float sliderStep,
            bool sliderClamp,
            IEnumerable<SBSMaterialInputEnumValue> enumValues)
        {
            ID = id;
            Group = group;
            Label = label;
            InputWidget = inputWidget;
            Type = type;
            ValueAsString = valueAsString;
            MinValueAsString = minValueAsString;
            MaxValueAsString = maxValueAsString;
            SliderStep = sliderStep;
            SliderClamp = sliderClamp;
            EnumValues = enumValues;
        }

        /// <summary>
        /// Wraps the string as it is, with no formatting or length check.
        /// </summary>
        public SBSMaterialInput CreateInput(string value)
        {
            return new SBSMaterialInput(this, value);
        }

        public SBSMaterialInput CreateInput(int value)
        {
            return SBSMaterialInput.Create(this, value);
        }

        public SBSMaterialInput CreateInput(bool value)
        {
            return SBSMaterialInput.Create(this, value);
        }

        public SBSMaterialInput CreateInput(float value)
        {
            return SBSMaterialInput.Create(this, value);
        }

        public SBSMaterialInput CreateInput(System.Windows.Media.Color value)
        {
            return SBSMaterialInput.Create(this, value);
        }

        public SBSMaterialInput CreateInput(SBSMaterialInputEnumValue value)
        {
            return SBSMaterialInput.Create(this, value);
        }

        public SBSMaterialInput CreateInput<T>(T[] value)
        {
            return SBSMaterialInput.Create(this, value);
        }

        /// <summary>
        /// Dispatches on this metadata's flags, so the value must be boxed as the exact type those
        /// flags expect.
        /// </summary>
        public SBSMaterialInput CreateInput(object value)
        {
            return SBSMaterialInput.Create(this, value);
        }

        /// <summary>
        /// Returns true when the pair was already valid or has been repaired by resetting the
        /// widget: numeric types get a slider, strings and fonts get no widget, and images get the
        /// image widget. Each replacement passes IsTypeAndInputWidgetCombinationValid for its type,
        /// so true means the pair is now valid. Any other type returns false and keeps its widget.
        /// </summary>
        public bool TryFixInvalidTypeAndInputWidgetCombination()
        {
            if(IsTypeAndInputWidgetCombinationValid)
            {
                return true;
            }

            if(IsFloatOrFloatVetor || IsIntOrIntVector)
            {
                InputWidget = InputWidget.Input_Slider;
                return true;
            }

            if(IsString || IsFont)
            {
                InputWidget = InputWidget.Input_NoWidget;
                return true;
            }

            if(IsImage)
            {
                InputWidget = InputWidget.Input_Image;
                return true;
            }

            return false;
        }

        static float[] ToFloatVector(string value, int elementsCount)
        {
            // float.Parse(string, IFormatProvider) fits the parser delegate, so one loop serves
            // both floats and ints.
            return ToVector(value, elementsCount, float.Parse);
        }

        static int[] ToIntVector(string value, int elementsCount)
        {
            return ToVector(value, elementsCount, int.Parse);
        }

        /// <summary>
        /// Parses exactly elementsCount values with the invariant culture. If the number of parts
        /// differs, the array keeps its default values; for example "1,2" for a Float3 gives
        /// {0,0,0}. A part that does not parse throws.
        /// </summary>
        static T[] ToVector<T>(string value, int elementsCount, Func<string, IFormatProvider, T> parse)
        {
            T[] vector = new T[elementsCount];
            var strValues = value.Split(new char[] { ',' });
            if (strValues.Length == elementsCount)
            {
                for (int i = 0; i < strValues.Length; ++i)
                {
                    vector[i] = parse(strValues[i], CultureInfo.InvariantCulture);
                }
            }
            return vector;
        }

        /// <summary>
        /// Invariant culture reads "0.5" the same under any machine locale, matching how
        /// SBSMaterialInput writes floats.
        /// </summary>
        float Parse(string valueAsString)
        {
            return float.Parse(valueAsString, CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return Label;
        }
    }


    /// <summary>
    /// One combobox entry: the label shown to the user and the integer stored as the input's value.
    /// </summary>
    public class SBSMaterialInputEnumValue
    {
        public string Label { get; private set; }
        public int Value { get; private set; }

        public SBSMaterialInputEnumValue(string label, int value)
        {
            Label = label;
            Value = value;
        }

        public override string ToString()
        {
            return Label;
        }
    }

    /// <summary>
    /// Switches read by GetValueAsObject; MapAll turns both of them on.
    /// </summary>
    public class SBSValueMappingOptions
    {
        public static readonly SBSValueMappingOptions MapAll = new SBSValueMappingOptions(mapVectorToColor:true, mapIntegerToBool:true);

        public bool MapVectorToColor { get; private set; }
        public bool MapIntegerToBool { get; private set; }

        public SBSValueMappingOptions(bool mapVectorToColor, bool mapIntegerToBool)
        {
            MapVectorToColor = mapVectorToColor;
            MapIntegerToBool = mapIntegerToBool;
        }
    }

    public class SBSMaterialPreset
    {
        public string Label { get; private set; }
        public SBSMaterialMetadata MaterialMetadata { get; private set; }

        public SBSMaterialPreset(SBSMaterialMetadata materialMetadata, string label)
        {
            MaterialMetadata = materialMetadata;
            Label = label;
        }

        public override string ToString()
        {
            return Label;
        }
    }

    /// <summary>
    /// Bundles a pixel buffer with its width, height, format and output metadata. The array
    /// reference is stored directly.
    /// </summary>
    public class SBSOutputImage
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public byte[] Pixels { get; private set; }
        public SBSPixelFormat Format { get; private set; }
        public SBSMaterialOutputMetadata Output { get; private set; }

        public SBSOutputImage(SBSMaterialOutputMetadata output, int width, int height, SBSPixelFormat format, byte[] pixels)
        {
            Output = output;
            Width = width;
            Height = height;
            Format = format;
            Pixels = pixels;
        }
    }

    public class SBSMaterialPresetInfo
    {
        public string Label { get; private set; }

        public SBSMaterialPresetInfo(string label)
        {
            Label = label;
        }

        public override string ToString()
        {
            return Label;
        }
    }
}
