/*
 * Adds helpers to IParameterSet for looking up descriptors by name or display name and for reading
 * and writing values with casts. It also converts a parameter set to and from a DataSet of name
 * and string pairs. ToDataSet turns each chosen value into text through GetValueAsString, and
 * UpdateFromDataSet parses each entry back through GetValueFromDataSetEntry by the descriptor's
 * ParamType, so the two switches must agree on each type's text form. Name lookups take the first
 * match, and unknown names are skipped by the Try setters and by UpdateFromDataSet.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using Connecter.IO;

namespace Connecter
{
    public static class IParamSetExtensions
    {
        #region Data operations

        public static bool ContainsParameter(this IParameterSet paramSet, ParameterDescriptor descriptor)
        {
            return paramSet.Descriptors.Contains(descriptor);
        }

        public static ParameterDescriptor GetParamDescriptorByDisplayName(this IParameterSet paramSet, string displayName)
        {
            // Display names are compared with StringMatcher.ExactMatch, and the first matching
            // descriptor is returned, or null if none match.
            return paramSet.Descriptors.FirstOrDefault(d =>
                StringMatcher.ExactMatch(d.DisplayName, displayName));
        }

        public static T GetValue<T>(this IParameterSet paramSet, ParameterDescriptor descriptor)
        {
            // This is a plain cast, so a stored value of another type throws instead of
            // converting.
            return (T)paramSet.GetValue(descriptor);
        }

        public static bool TryGetValue<T>(this IParameterSet paramSet, ParameterDescriptor descriptor, out T value)
        {
            object objValue = null;

            // If the value is not found, value is set to default(T) and false is returned. A found
            // value of the wrong type still throws on the cast.
            if (paramSet.TryGetValue(descriptor, out objValue))
            {
                value = (T) objValue;
                return true;
            }

            value = default(T);
            return false;
        }
        
        public static void SetValue<T>(this IParameterSet paramSet, ParameterDescriptor descriptor, T value)
        {
            paramSet.SetValue(descriptor, value);
        }

        public static Array GetArray(this IParameterSet paramSet, ParameterDescriptor descriptor)
        {
            return paramSet.GetValue<Array>(descriptor);
        }

        public static void SetArray(this IParameterSet paramSet, ParameterDescriptor descriptor, Array array)
        {
            paramSet.SetValue(descriptor, array);
        }

        public static void TrySetValueByDescriptorName(this IParameterSet paramSet, string name, object value)
        {
            // Unlike the display-name variant, the name is compared with plain ==, so the match is
            // ordinal and case-sensitive.
            var descriptor = paramSet.Descriptors.FirstOrDefault(d => d.Name == name);

            if (descriptor != null)
            {
                paramSet.TrySetValue(descriptor, value);
            }
        }

        public static void TrySetValueByDescriptorDisplayName(this IParameterSet paramSet, string displayName, object value)
        {
            var descriptor = paramSet.GetParamDescriptorByDisplayName(displayName);

            if (descriptor != null)
            {
                paramSet.TrySetValue(descriptor, value);
            }
        }

        #endregion

        #region Data Set

        public static DataSet ToDataSet(this IParameterSet paramSet, bool onlyPersistableParams)
        {
            // When onlyPersistableParams is true, only descriptors whose Flags include
            // ParamFlags.Persistable are written. Otherwise every descriptor is written.
            var savedDescriptors = onlyPersistableParams 
                ? paramSet.Descriptors.Where(d => d.Flags.HasFlag(ParamFlags.Persistable)) 
                : paramSet.Descriptors;

            // ToArray evaluates the values now, so the DataSet holds a snapshot of the current
            // strings rather than a deferred query over the set.
            var entries = savedDescriptors.Select(d => new DataSetEntry(d.Name, GetValueAsString(paramSet, d))).ToArray();

            return new DataSet(entries);
        }

        public static void UpdateFromDataSet(this IParameterSet paramSet, DataSet dataSet)
        {
            foreach (DataSetEntry entry in dataSet.Entries)
            {
                // Find a matching descriptor
                var descriptor = paramSet.Descriptors.FirstOrDefault(d => StringMatcher.ExactMatch(d.Name, entry.Name));
                
                // An entry with no matching descriptor is ignored, so a DataSet produced from
                // another parameter set can still be applied in part.
                if (descriptor != null)
                {
                    // A parse error inside GetValueFromDataSetEntry, such as int.Parse on
                    // non-numeric text, propagates out and leaves the remaining entries unapplied.
                    paramSet.TrySetValue(descriptor, GetValueFromDataSetEntry(paramSet, descriptor, entry)); 
                }
            }
        }

        public static string GetValueAsString(this IParameterSet paramSet, ParameterDescriptor descriptor)
        {
            // Vectors are written with VectorToString and read back with ToIntVector or
            // ToFloatVector. Enums are written as a custom ID or an integer. Every other type uses
            // ToString, and a null value yields null.
            switch (descriptor.Type)
            {
                case ParamType.IntVector:
                {
                    int[] intVector = paramSet.GetValue<int[]>(descriptor);
                    return intVector.VectorToString();
                }
                
                case ParamType.FloatVector:
                {
                    float[] floatVector = paramSet.GetValue<float[]>(descriptor);
                    return floatVector.VectorToString(); 
                }

                case ParamType.Enum:
                {
                    object value = paramSet.GetValue(descriptor);

                    Type type = value.GetType();

                    if (typeof(ICustomEnumValue).IsAssignableFrom(type))
                    {
                        ICustomEnumValue customEnumValue = (ICustomEnumValue) value;
                        return customEnumValue.ID;
                    }

                    // A plain enum is unboxed to int for its numeric text. For example, a member
                    // whose value is 2 is written as "2".
                    return ((int)value).ToString();
                }

                default:
                {
                    object value = paramSet.GetValue(descriptor);
                    return value?.ToString(); 
                }
            }
        }

        static object GetValueFromDataSetEntry(IParameterSet paramSet, ParameterDescriptor descriptor, DataSetEntry entry)
        {
            // Converts the entry text to the runtime type each ParamType expects. Number parsing
            // uses the current culture and throws on malformed text, and Color goes through WPF's
            // ColorConverter.
            switch (descriptor.Type)
            {
                case ParamType.Int:
                    return int.Parse(entry.Value);
                
                case ParamType.Long:
                    return long.Parse(entry.Value);

                case ParamType.IntVector:
                    return entry.Value.ToIntVector(); 

                case ParamType.FloatVector:
                    return entry.Value.ToFloatVector(); 

                case ParamType.Double:
                    return double.Parse(entry.Value);

                case ParamType.Float:
                    return float.Parse(entry.Value);
                
                case ParamType.Bool:
                    return bool.Parse(entry.Value); 
                
                case ParamType.String:
                    return entry.Value;

                case ParamType.Color:
                    return ColorConverter.ConvertFromString(entry.Value); 

                case ParamType.Enum:
                {
                    // Enum could be custom or not

                    object value = paramSet.GetValue(descriptor);
                    // The parameter's current value decides how the text is parsed, so the
                    // parameter must already hold a non-null value of the intended enum type.
                    Type type = value.GetType();

                    if (type.IsEnum)
                    {
                        // Default enum

                        try
                        {
                            // The string should be the integer value or a name
                            // If it's an integer, first convert it back to the name

                            string name = entry.Value;

                            int intValue = 0; 
                            // Both forms are accepted. "2" becomes the name of the member with
                            // value 2 and is then parsed, while a name is parsed directly.
                            if (int.TryParse(entry.Value, out intValue))
                            {
                                name = Enum.GetName(type, intValue); 
                            }

                            // If the integer matches no member, GetName returns null and
                            // Enum.Parse throws, which is handled by the catch below.
                            return Enum.Parse(type, name); 
                        }
                        catch (Exception)
                        {
                            // Any parse failure keeps the parameter's current value instead of
                            // aborting the whole update.
                            return value;
                        }
                    }
                    else if (typeof(ICustomEnumValue).IsAssignableFrom(type))
                    {
                        // Custom enum

                        var customEnum = (ICustomEnumValue) value;                        
                        // Custom enum values are matched by ID, the same text GetValueAsString
                        // writes, using ordinal ==.
                        var newCustomEnumValue = customEnum.EnumType.Values.FirstOrDefault(v => v.ID == entry.Value);

                        if (newCustomEnumValue == null)
                        {
                            // An unknown ID keeps the current value.
                            return value;
                        }
                        else
                        {
                            return newCustomEnumValue; 
                        }                        
                    }
                        
                    // A value that is neither a CLR enum nor an ICustomEnumValue falls through to
                    // the final return null.
                    break;
                }
                    
                case ParamType.FilePath:
                    return FilePath.Create(entry.Value);
                
                default:
                    // Types with no parse rule yield null, and that null is then passed to
                    // TrySetValue by UpdateFromDataSet.
                    return null;
            }

            return null; 
        }

        #endregion

        public static FilePath NewFilePath(this ParamValueChangedEventArgs e)
        {
            // Casts NewValue, so a new value that is not a FilePath throws.
            return e.NewValueAs<FilePath>();
        }
        
        // LINQ alternative to ParamValueChanged handler, to avoid branching

        public static T OnValue<T>(this IParameterSet paramSet, string descriptorName, Func<object, T> action)
        {
            // Looks up the descriptor by exact Name with ==. If none matches, the function is not
            // called and default(T) is returned, for example null for a reference type or 0 for
            // int.
            var descriptor = paramSet.Descriptors.FirstOrDefault(d => d.Name == descriptorName);
            
            if (descriptor != null)
            {
                object value = paramSet.GetValue(descriptor);
                return action(value); 
            }
            else
            {
                return default(T); 
            } 
        }

        public static void OnValue(this IParameterSet paramSet, string descriptorName, Action<object> action)
        {
            // Uses the same lookup as the generic overload. A missing name simply means the action
            // never runs.
            var descriptor = paramSet.Descriptors.FirstOrDefault(d => d.Name == descriptorName);

            if (descriptor != null)
            {
                object value = paramSet.GetValue(descriptor);
                action(value);
            }
        }
    }
}
