/*
 * Pairs an input's metadata with a new value encoded as the comma-separated, invariant-culture
 * text that the metadata's own getters parse back. The typed Create overloads feed into one
 * another: bools become 1 or 0, enum entries become their integer, colours become float arrays,
 * and arrays become comma-joined strings. The object overload reads the metadata's type and widget
 * flags to decide which typed overload to cast the value to.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Media;

namespace Sybelio.FileFormats.Substance
{
    public class SBSMaterialInput
    {
        public SBSMaterialInputMetadata Metadata { get; private set; }
        public string ValueAsString { get; private set; }

        public SBSMaterialInput(SBSMaterialInputMetadata metadata, string valueAsString)
        {
            this.Metadata = metadata;
            this.ValueAsString = valueAsString;
        }

        public static SBSMaterialInput Create(SBSMaterialInputMetadata metadata, string value)
        {
            return new SBSMaterialInput(metadata, value);
        }

        public static SBSMaterialInput Create(SBSMaterialInputMetadata metadata, int value)
        {
            return new SBSMaterialInput(metadata, value.ToString());
        }

        public static SBSMaterialInput Create(SBSMaterialInputMetadata metadata, float value)
        {
            // Invariant culture keeps the decimal separator a dot, matching the invariant parsing
            // in SBSMaterialInputMetadata.
            return new SBSMaterialInput(metadata, value.ToString(CultureInfo.InvariantCulture));
        }

        public static SBSMaterialInput Create(SBSMaterialInputMetadata metadata, bool value)
        {
            return Create(metadata, value ? 1 : 0);
        }

        public static SBSMaterialInput Create(SBSMaterialInputMetadata metadata, System.Windows.Media.Color value)
        {
            // Three components give R,G,B and four add A, each scaled through ColorSpaceConverter;
            // for example opaque (255,128,0) on a Float4 input becomes "1,0.5,0,1".
            if (metadata.ComponentsCount == 3)
            {
                return Create(metadata, new float[] {ColorSpaceConverter.ToFloatColorValue(value.R), ColorSpaceConverter.ToFloatColorValue(value.G), ColorSpaceConverter.ToFloatColorValue(value.B)});
            } else if(metadata.ComponentsCount == 4)
            {
                return Create(metadata, new float[] { ColorSpaceConverter.ToFloatColorValue(value.R), ColorSpaceConverter.ToFloatColorValue(value.G), ColorSpaceConverter.ToFloatColorValue(value.B), ColorSpaceConverter.ToFloatColorValue(value.A) });
            }
            else
            {
                throw new ArgumentException("Invalid input type");
            }
        }

        public static SBSMaterialInput Create(SBSMaterialInputMetadata metadata, SBSMaterialInputEnumValue enumValue)
        {
            return Create(metadata, enumValue.Value);
        }

        public static SBSMaterialInput Create<T>(SBSMaterialInputMetadata metadata, T[] value)
        {
            // ComponentsCount is never below 1, so an empty array fails this check and the loop
            // below always leaves a trailing comma to strip.
            if(metadata.ComponentsCount != value.Length)
            {
                throw new ArgumentException("The length of the vector doesn't match the length of the input");
            }

            StringBuilder builder = new StringBuilder();
            foreach (var v in value)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, "{0},", v);
            }

            // Drops the comma after the last element, so {1,2,3} becomes "1,2,3".
            builder.Remove(builder.Length - 1, 1);
            return new SBSMaterialInput(metadata, builder.ToString());
        }

        public static SBSMaterialInput Create(SBSMaterialInputMetadata metadata, object value)
        {
            // Branch order matters, and each cast is an unboxing conversion, so the value must
            // hold exactly the type being cast to. A colour widget whose value is not a Color
            // falls through to the float-vector branch.
            if(metadata.IsFloat)
            {
                return Create(metadata, (float)value);
            } else if (metadata.IsColor && value is System.Windows.Media.Color)
            {
                return Create(metadata, (System.Windows.Media.Color)value);
            }
            else if (metadata.IsFloatVector)
            {
                return Create(metadata, (float[])value);
            }
            else if (metadata.IsBool)
            {
                // A toggle button can sit on an int input whose value is a boxed int; the failed
                // bool unboxing is swallowed so the IsInt branch below can take it.
                try
                {
                    return Create(metadata, (bool)value);
                }
                catch(InvalidCastException)
                {

                }
            }

            // Only an actual SBSMaterialInputEnumValue takes this branch; a plain int on a
            // combobox input goes to the IsInt branch instead.
            if (metadata.IsEnum && value is SBSMaterialInputEnumValue)
            {
                return Create(metadata, (SBSMaterialInputEnumValue)value);
            } else if(metadata.IsInt)
            {
                return Create(metadata, (int)value);
            } else if(metadata.IsIntVector)
            {
                return Create(metadata, (int[])value);
            } else if(metadata.IsString)
            {
                return Create(metadata, (string)value);
            }
            throw new NotSupportedException("This value type is not supported");
        }

        public override string ToString()
        {
            // Metadata prints as its label, so this gives text such as "label, 0.5".
            return string.Format("{0}, {1}", Metadata, ValueAsString);
        }
    }
}
