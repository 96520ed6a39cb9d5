using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Connecter.Model
{
  public static class MetadataAttributeExtensions
  {
    /// <summary>
    /// Names match exactly and case-sensitively, so "duration" is not recognised.
    /// </summary>
    public static bool IsDuration(this MetadataAttribute attribute)
    {
      return attribute.Name == "Duration";
    }

    public static bool IsWidth(this MetadataAttribute attribute)
    {
      return attribute.Name == "Width";
    }

    public static bool IsHeight(this MetadataAttribute attribute)
    {
      return attribute.Name == "Height";
    }

    /// <summary>
    /// Gets the value of this attribute as an <see langword="int" />.
    /// </summary>
    /// <param name="attribute"></param>
    /// <returns>Value of this attribute as an <see langword="int" />.</returns>
    public static int ValueAsInt(this MetadataAttribute attribute)
    {
      return attribute.Value.ToInt();
    }

    /// <summary>
    /// Gets the value of this attribute as a <see langword="long" />.
    /// </summary>
    /// <param name="attribute"></param>
    /// <returns>Value of this attribute as a  <see langword="long" />.</returns>
    public static long ValueAsLong(this MetadataAttribute attribute)
    {
      return attribute.Value.ToLong();
    }

    /// <summary>
    /// Gets the value of this attribute as a <see langword="float" />.
    /// </summary>
    /// <param name="attribute"></param>
    /// <returns>Value of this attribute as a  <see langword="float" />.</returns>
    public static double ValueAsFloat(this MetadataAttribute attribute)
    {
      return attribute.Value.ToFloat();
    }

    /// <summary>
    /// Gets the value of this attribute as a <see langword="double" />.
    /// </summary>
    /// <param name="attribute"></param>
    /// <returns>Value of this attribute as a  <see langword="double" />.</returns>
    public static double ValueAsDouble(this MetadataAttribute attribute)
    {
      return attribute.Value.ToDouble();
    }

    /// <summary>
    /// Gets the value of the attribute as a double after stripping non-digit characters (ex. px).
    /// </summary>
    /// <param name="attribute"></param>
    /// <returns>Value of this attribute as a double.</returns>
    public static double ValueAsDoubleFromPixels(this MetadataAttribute attribute)
    {
      // Takes only the first run of digits, so "1920 px" gives 1920, "12.5px" gives 12, and
      // "1,024" gives 1.
      var match = Regex.Match(attribute.Value, "\\d+");
      if (match.Success)
      {
        return match.Value.ToDouble();
      }

      // A value with no digits yields 0 rather than failing, so a caller can get a zero width.
      return 0;
    }

    /// <summary>
    /// Gets the value of this attribute as <see langword="TimeSpan" />.
    /// </summary>
    /// <param name="attribute"></param>
    /// <returns>Value of this attribute as <see langword="TimeSpan" />.</returns>
    public static TimeSpan ValueAsTimeSpan(this MetadataAttribute attribute)
    {
      // Invariant culture keeps "00:01:30" parsing as 90 seconds on any system locale; a malformed
      // value throws.
      return TimeSpan.Parse(attribute.Value, CultureInfo.InvariantCulture);
    }
  }
}
