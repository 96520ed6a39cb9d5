/*
 * Splits a file name without its extension into a base title and a trailing number, dropping known
 * suffix words such as texture-map, render-engine and work-state names. Extract first checks a
 * static cache keyed by the name, ignoring case, which every instance shares and which is never
 * cleared. On a cache miss it calls ExtractInfo and stores the result. ExtractInfo makes two
 * passes. In each pass it cuts off a trailing number with its separators and then calls
 * RemoveSuffixes. Only the first number found is kept.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Connecter.IO;

namespace Connecter.ViewModels.Gallery
{
  internal class ItemNameWithSuffixesExtrator : IItemNameExtractor
  {
    private static readonly Dictionary<string, FileNameInfo> mItemNameToTitleMap = new Dictionary<string, FileNameInfo>(StringComparer.OrdinalIgnoreCase);

    private static readonly string[] Suffixes = new[]
    {
      "diff", "diffuse", "roughness", "rough", "self-illum", "selfillum", "reflect", "refl", "hglossiness", "hgloss", "rglossiness", "rgloss",
      "fresnel_ior", "fresior", "anisotropy", "anisotr", "anisotrrot", "an_rotation", "refract", "refr", "glossines", "gloss", "ior", "translucent", "trans",
      "fog color", "fog", "bump", "displace", "displ", "opacity", "opac", "environment", "env", "normal_map", "normal", "mtl", "materials", "elements",
      "elems", "collection", "group", "new", "final", "work", "wip", "temp", "test", "lp", "low-poly", "lowpoly","hp", "high-poly", "highpoly", "rig", "proxy",
      "hi-res", "assembly", "set", "scene", "studio", "cam", "corona", "co", "vray", "vr", "v-ray", "maxwell", "mx", "fstorm", "fs", "mental-ray", "mr", "mentalray",
      "scanline", "Wire", "wireframe", "preview", "cinerender", "Lib",
    };

    private const int SuffixesIterationsCount = 2;
    private const string NumberRegExPattern = @"[\s\W_]*(\d*\Z)";

    public FileNameInfo Extract(FileName fileName)
    {
      FileNameInfo result = null;

      // Names that differ only by case share one cached entry, so the first spelling seen decides
      // the stored title.
      if (!mItemNameToTitleMap.TryGetValue(fileName.NameWithoutExtension, out result))
      {
        result = ExtractInfo(fileName);
        mItemNameToTitleMap.Add(fileName.NameWithoutExtension, result);
      }

      return result;
    }

    private FileNameInfo ExtractInfo(FileName fileName)
    {
      int? number = null;
      string baseText = fileName.NameWithoutExtension;

      for (int i = 0; i < SuffixesIterationsCount; ++i)
      {
        // The pattern takes trailing digits plus any separator, whitespace or underscore
        // characters before them; group 1 holds the digits, which may be empty.
        Match numberMatch = Regex.Match(baseText, NumberRegExPattern, RegexOptions.IgnoreCase);

        if (!numberMatch.Success)
        {
          baseText = RemoveSuffixes(baseText);
        }
        else
        {
          int parsedNumber = 0;
          // TryParse fails on an empty digit group or on digits beyond the int range; then only
          // suffixes are stripped.
          if (int.TryParse(numberMatch.Groups[1].Value, out parsedNumber))
          {
            // A name made only of digits and separators, such as "_0042", gives a null title and
            // the number 42.
            if (numberMatch.Length == baseText.Length)
            {
              baseText = null;
              number = parsedNumber;
              break;
            }
            else
            {
              // Keeps the rightmost number. For "Chair_02_diff_3", pass one takes 3 and strips
              // "_diff", leaving "Chair_02". Pass two cuts "_02" but keeps 3, so the result is
              // ("Chair", 3).
              if (!number.HasValue)
              {
                number = parsedNumber;
              }
              baseText = baseText.Substring(0, baseText.Length - numberMatch.Length).Trim();
              baseText = RemoveSuffixes(baseText);
            }
          }
          else
          {
            baseText = RemoveSuffixes(baseText);
          }
        }
      }
      // -1 is the value that makes IsNumbered false.
      return new FileNameInfo(baseText, !number.HasValue ? -1 : number.Value);
    }

    private string RemoveSuffixes(string itemName)
    {
      string resultName = itemName;
      // Makes one pass in array order, so several suffixes come off only when they appear in that
      // order: "x_final_diff" loses "diff" and then "final", giving "x", while "x_diff_final"
      // becomes "x_diff".
      foreach (string suffix in Suffixes)
      {
        // The length check skips a name that is exactly the suffix, which also keeps the index
        // below from going to -1.
        if (resultName.Length != suffix.Length && resultName.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
        {
          char previousChar = resultName[resultName.Length - suffix.Length - 1];
          // The suffix is removed only when it follows a separator, so "wooddiff" stays as it is.
          // The single separator character is cut together with the suffix.
          if (!char.IsLetterOrDigit(previousChar))
          {
            resultName = resultName.Substring(0, resultName.Length - suffix.Length - 1).TrimEnd();
          }
        }
      }
      return resultName;
    }
  }
}
