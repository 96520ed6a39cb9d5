/*
 * Converts tag colour, icon and show-files-in-subtags settings to and from JSON strings stored as
 * tag attributes, using the three small DTO classes at the end as the JSON shape. Serialization
 * copies the business value into its DTO and serializes it with Json.NET. Deserialization does the
 * reverse and logs failures instead of throwing. On failure it returns null for colour and icon,
 * or ShowFilesInSubtagsData.Default for the subtags setting.
 */
using Connecter.Model.BusinessObjects;
using sybelio;
using sybelio.Diagnostics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Connecter.Model.Tags
{
    public static class TagAttributesSerializer
    {
        public static string Serialize(TagColor color)
        {
            // Color.ToString() gives text that ColorConverter can parse back in DeserializeColor.
            var value = new TagColorAttributeValue
            {
                Color = color.Color.ToString(),
                ApplyOnChildren = color.ApplyOnChildren
            };

            return JsonConvert.SerializeObject(value);
        }

        public static string Serialize(TagIcon tagIcon)
        {
            var value = new TagIconAttributeValue
            {
                IconID = tagIcon.IconID,
                ApplyOnChildren = tagIcon.ApplyOnChildren
            };

            return JsonConvert.SerializeObject(value);
        }

        public static string Serialize(ShowFilesInSubtagsData showFilesInSubtags)
        {
            var value = new ShowFilesInSubtagsAttributeValue
            {
                ShowFilesInSubtags = showFilesInSubtags.IsEnabled,
                ApplyOnChildren = showFilesInSubtags.ApplyOnChildren
            };

            return JsonConvert.SerializeObject(value);
        }

        public static TagColor DeserializeColor(string value)
        {
            Color? parsedColor = null;
            bool applyOnChildren = false;
            var exceptions = new List<Exception>();

            string colorText;
            // JSON is tried first. If that fails for any reason, including a null result, the
            // whole raw value is treated as plain colour text, so "Red" gives red with
            // ApplyOnChildren false.
            try
            {
                var jsonParsedValue = JsonConvert.DeserializeObject<TagColorAttributeValue>(value);
                colorText = jsonParsedValue.Color;
                applyOnChildren = jsonParsedValue.ApplyOnChildren;
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
                colorText = value;
            }

            try
            {
                parsedColor = (Color)ColorConverter.ConvertFromString(colorText);
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
            }

            // Logging happens only when both the JSON parse and the colour conversion failed. If
            // the JSON parsed but its Color text was invalid, null is returned and nothing is
            // logged.
            if (exceptions.Count == 2)
            {
                var ae = new AggregateException("Error while converting string attribute to Color", exceptions);
                Log.Error(ae);
            }

            if(parsedColor != null)
            {
                return new TagColor(parsedColor.Value, applyOnChildren);
            }
            
            return null;
        }

        public static TagIcon DeserializeIcon(string value)
        {
            try
            {
                var jsonParsedValue = JsonConvert.DeserializeObject<TagIconAttributeValue>(value);
                // A JSON "null" gives a null object; dereferencing it throws, the catch handles
                // it, and the method returns null.
                return new TagIcon(jsonParsedValue.IconID, jsonParsedValue.ApplyOnChildren);
            }
            catch (Exception ex)
            {

                Log.Error(ex, "Error while derserializing TagIcon from attribute");
            }

            return null;
        }

        public static ShowFilesInSubtagsData DeserializeShowFilesInSubtags(string value)
        {
            try
            {
                var jsonParsedValue = JsonConvert.DeserializeObject<ShowFilesInSubtagsAttributeValue>(value);

                // Maps the two flags onto four presets: for example,
                // {"ShowFilesInSubtags":false,"ApplyOnChildren":true} gives
                // DisabledWithApplyOnChildren. Enabled without ApplyOnChildren maps to Default,
                // the same value returned on failure.
                if (jsonParsedValue.ShowFilesInSubtags)
                {
                    return jsonParsedValue.ApplyOnChildren ? ShowFilesInSubtagsData.EnabledWithApplyOnChildren : ShowFilesInSubtagsData.Default;
                }
                else
                {
                    return jsonParsedValue.ApplyOnChildren ? ShowFilesInSubtagsData.DisabledWithApplyOnChildren : ShowFilesInSubtagsData.Disabled;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while derserializing ShowFilesInSubtags from attribute");
            }

            return ShowFilesInSubtagsData.Default;
        }
    }

    /// <summary>
    /// The property names are the JSON keys; a key missing from the input leaves its property at
    /// the default, null or false.
    /// </summary>
    public class TagColorAttributeValue
    {
        public string Color { get; set; }

        public bool ApplyOnChildren { get; set; }
    }

    public class TagIconAttributeValue
    {
        public string IconID { get; set; }

        public bool ApplyOnChildren { get; set; }
    }

    public class ShowFilesInSubtagsAttributeValue
    {
        public bool ShowFilesInSubtags { get; set; }

        public bool ApplyOnChildren { get; set; }
    }
}
