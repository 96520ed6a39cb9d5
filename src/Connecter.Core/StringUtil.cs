namespace Connecter {
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using Connecter.Cryptography;
    using Connecter.IO;

    #region StringUtil
    public static partial class StringUtil {
        /// <summary>
        /// Returns true if char is tab character.
        /// </summary>
        public static bool IsTab(this char c) {
            return c == '\t';
        }

        /// <summary>
        /// Returns true if char is comma character ','
        /// </summary>
        public static bool IsComma(this char c) {
            return c == ',';
        }

        /// <summary>
        /// Returns true if char is DOT unicode character
        /// </summary>
        public static bool IsDot(this char c) {
            return c == '.';
        }

        /// <summary>
        /// Returns true if char is exclamation mark '!'
        /// </summary>
        public static bool IsExclamationMark(this char c) {
            return c == '!';
        }

        /// <summary>
        /// Returns true if character is question mark
        /// </summary>
        public static bool IsQuestionMark(this char c) {
            return c == '?';
        }

        /// <summary>
        /// Returns true if character is uppercase
        /// </summary>
        public static bool IsUpperCase(this char c) {
            return Char.IsUpper(c);
        }

        /// <summary>
        /// Returns true if character is lowercase
        /// </summary>
        public static bool IsLowerCase(this char c) {
            return Char.IsLower(c);
        }

        /// <summary>
        /// True if character is newline.
        /// </summary>
        public static bool IsNewLine(this char c) {
            return c == '\n' || c == '\r';
        }

        /// <summary>
        /// True if character is white space or linefeed
        /// </summary>
        public static bool IsWhiteSpace(this char c) {
            return Char.IsWhiteSpace(c);
        }

        /// <summary>
        /// Returns true if characer is letter or digit.
        /// </summary>
        public static bool IsLetterOrDigit(this char c) {
            return Char.IsLetterOrDigit(c);
        }

        /// <summary>
        /// Returns whether char is digit, letter or underscore
        /// </summary>
        public static bool IsLetterDigitOrUnderscore(this char c) {
            return Char.IsLetterOrDigit(c) || c == '_';
        }

        /// <summary>
        /// Converts the first letter of a string to upper case.
        /// </summary>
        public static string FirstLetterToUpper(this string str) {
            if(string.IsNullOrEmpty(str)) {
                return str;
            }

            // A one-character string is handled on its own because Substring(1) is not needed.
            if(str.Length == 1) {
                return str.ToUpper();
            }

            return string.Format("{0}{1}", Char.ToUpper(str[0]), str.Substring(1));
        }

        /// <summary>
        /// Converts array of extensions to file browser filter string.
        /// </summary>
        public static string ExtensionsToFileBrowserFilterString(IReadOnlyList<string> extensions) {
            // Each extension is expected to carry its leading dot, because only "*" is prepended.
            // For {".txt", ".log"} the result is "(*.txt, *.log) | *.txt; *.log"; the first half
            // is the label and the second half is the pattern list. An empty list gives "() | ".
            StringBuilder extBuilder = new StringBuilder();
            StringBuilder againExtBuilder = new StringBuilder();
            extBuilder.Append("(");
            for(int i = 0; i < extensions.Count; ++i) {
                string currExt = "*" + extensions[i];
                if(i < (extensions.Count - 1)) {
                    extBuilder.Append(currExt + ", ");
                    againExtBuilder.Append(currExt + "; ");
                } else {
                    extBuilder.Append(currExt);
                    againExtBuilder.Append(currExt);
                }
            }
            extBuilder.Append(")");
            return extBuilder.ToString() + " | " + againExtBuilder.ToString();
        }

        /// <summary>
        /// Converts array of extensions to file browser filter string.
        /// </summary>
        public static string ToFileBrowserFilterString(this IReadOnlyList<string> list) {
            return StringUtil.ExtensionsToFileBrowserFilterString(list);
        } //method        

        /// <summary>
        /// Converts only first character of a string to upper case.
        /// </summary>
        public static string UppercaseFirstChar(this string value) {
            // A null value throws. An empty string, or one already starting with an upper-case
            // letter, is returned as the same instance.
            if(value.Length == 0 || char.IsUpper(value[0])) {
                return value;
            }
            if(value.Length == 1) {
                return char.ToUpper(value[0]).ToString();
            }
            return char.ToUpper(value[0]) + value.Substring(1);
        }

        public static bool IsNullOrEmpty(this string value) {
            return String.IsNullOrEmpty(value);
        }

        public static bool IsNotNullOrEmpty(this string value) {
            return !value.IsNullOrEmpty();
        }

        public static bool IsValidGuid(this string value) {
            return Guid.TryParse(value, out _);
        }

        public static bool IsNullOrWhiteSpace(this string value) {
            return String.IsNullOrWhiteSpace(value);
        }

        public static bool IsNotNullOrWhiteSpace(this string value) {
            return !value.IsNullOrWhiteSpace();
        }

        /// <summary>
        /// True if char is special char such as !,#,-,/*
        /// </summary>
        public static bool IsSpecialChar(this string value) {
            // The null check has to come before Length. The value must be exactly one character
            // that is not a letter or digit; underscore also counts as special.
            return value.IsNotNullOrEmpty() && value.Length == 1 && mSpecialCharsRegex.IsMatch(value);
        }

        /// <summary>
        /// Returns true if all characters are white space.
        /// </summary>
        public static bool AreAllCharsWhiteSpace(this string value) {
            // An empty string gives true, because All holds for no elements.
            return value.All(c => IsWhiteSpace(c));
        }

        /// <summary>
        /// Every element, including the last, is followed by the separator, so {1, 2} gives "1,2,"
        /// with ',' as separator, and an empty sequence gives an empty string. Numbers use the
        /// invariant format, so ToLongArray can read this text back.
        /// </summary>
        public static string ToString(this IEnumerable<long> longs, char separator) {
            StringBuilder result = new StringBuilder();
            IList<long> longsList = longs as IList<long>;
            if(longsList != null) {
                for(int i = 0; i < longsList.Count; ++i) {
                    result.Append(longsList[i].ToString(mNumberFormatter));
                    result.Append(separator);
                }
            } else {
                foreach(var currLong in longs) {
                    result.Append(currLong.ToString(mNumberFormatter));
                    result.Append(separator);
                }
            }

            return result.ToString();
        }

        public static string ToString(this IEnumerable<string> strings, char separator) {
            StringBuilder result = new StringBuilder();
            IList<string> stringsList = strings as IList<string>;
            if(stringsList != null) {
                for(int i = 0; i < stringsList.Count; ++i) {
                    result.Append(stringsList[i]);
                    result.Append(separator);
                }
            } else {
                foreach(var currString in strings) {
                    result.Append(currString);
                    result.Append(separator);
                }
            }

            return result.ToString();
        }

        public static string ToString(this IEnumerable<string> strings, string separator) {
            StringBuilder result = new StringBuilder();
            IList<string> stringsList = strings as IList<string>;
            if(stringsList != null) {
                for(int i = 0; i < stringsList.Count; ++i) {
                    result.Append(stringsList[i]);
                    result.Append(separator);
                }
            } else {
                foreach(var currString in strings) {
                    result.Append(currString);
                    result.Append(separator);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Converts a string containing a path to a DirectoryPath object
        /// </summary>
        public static DirectoryPath ToDirectoryPath(this string value) {
            return DirectoryPath.Create(value);
        }

        /// <summary>
        /// Converts a string containing a directory name to a DirectoryName object
        /// </summary>
        public static DirectoryName ToDirectoryName(this string value) {
            return DirectoryName.Create(value);
        }

        /// <summary>
        /// Converts a string containing a file path to a FilePath object
        /// </summary>
        public static FilePath ToFilePath(this string value) {
            return FilePath.Create(value);
        }

        /// <summary>
        /// Converts a string containing a file name to a FileName object
        /// </summary>
        public static FileName ToFileName(this string value) {
            return FileName.Create(value);
        }

        /// <summary>
        /// Returns whether the given string is valid file extension notation
        /// </summary>
        public static bool IsFileExtension(this string value) {
            // Exactly one dot, and it must be at the start. ".txt" and "." give true, while "txt"
            // and ".tar.gz" give false. A null value throws.
            if(value.StartsWith(".")) {
                return value.Count(c => c == '.') == 1;
            }

            return false;
        }

        /// <summary>
        /// Makes a notation of file extension of the correct form.
        /// Returns an empty file extension if value is null or empty.
        /// </summary>
        public static FileExtension MakeFileExtension(this string value) {
            if(value.IsNullOrEmpty()) {
                return FileExtension.Empty;
            }
            // The dot is always prepended, so the input is expected without one: "txt" becomes
            // ".txt".
            return string.Format(".{0}", value).ToFileExtension();
        }

        /// <summary>
        /// Returns the file extension of a file path as a FileExtension object
        /// </summary>
        public static FileExtension Extension(this string value) {
            // Path.GetExtension keeps the dot, so "a/b.txt" gives ".txt", and a path without an
            // extension gives an empty string.
            return System.IO.Path.GetExtension(value).ToFileExtension();
        }

        /// <summary>
        /// This method only converts to FileExtension, it does not in any
        /// way try to make the file extension of a certain form
        /// </summary>
        public static FileExtension ToFileExtension(this string value) {
            return FileExtension.Create(value);
        }

        /// <summary>
        /// Converts a string in the decimal format to a version info object
        /// </summary>
        public static VersionInfo ToVersionInfo(this string value) {
            return VersionInfo.FromString(value);
        }

        /// <summary>
        /// Converts a string to an icon identifier
        /// </summary>
        public static IconID ToIconID(this string value) {
            return new IconID(value);
        }

        /// <summary>
        /// Converts string to a GUID identifer.
        /// If string is null or empty, Guid.Empty is returned.
        /// </summary>
        public static Guid ToGuid(this string value) {
            // Null or empty text maps to Guid.Empty. Any other text must be a valid GUID, or
            // Guid.Parse throws.
            if(!value.IsNullOrEmpty()) {
                return Guid.Parse(value);
            }
            return Guid.Empty;
        }

        public static SHA256Hash ToSHA256Hash(this string value) {
            return SHA256Hash.FromString(value);
        }

        public static SHA256Hash GenerateSHA256Hash(this string value) {
            // Hashes the UTF-8 bytes, so the same text always gives the same hash. ToSHA256Hash,
            // by contrast, parses hash text and computes nothing.
            return SHA256HashGenerator.Instance.GenerateHash<SHA256Hash>(value.ToByteArray(Encoding.UTF8));
        }

        /// <summary>
        /// Converts a text with longints separated by a separator char,
        /// represented as text, to an array of longints.
        /// </summary>
        public static long[] ToLongArray(this string longsstr, char separator) {
            // Empty entries are dropped, which absorbs the trailing separator written by ToString;
            // "1,,2," gives {1, 2}. Parsing uses the invariant format, and a non-numeric entry
            // makes Int64.Parse throw.
            string[] strlongs = longsstr.Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries);
            long[] outlongs = new long[strlongs.Length];
            for(int i = 0; i < strlongs.Length; ++i) {
                outlongs[i] = Int64.Parse(strlongs[i], mNumberFormatter);
            }
            return outlongs;
        }

        /// <summary>
        /// Splits a string of the strings format by the separators and returns an array
        /// of strings.
        /// </summary>
        public static string[] ToStringArray(this string stringsstr, params char[] separators) {
            // Empty entries are dropped, so adjacent separators do not produce empty strings.
            return stringsstr.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Splits a string of the strings format by the separator and returns an array
        /// of strings.
        /// </summary>
        public static string[] ToStringArray(this string stringsstr, char separator) {
            return stringsstr.Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Takes a string containing base64 encoded data and decodes it into a byte array
        /// </summary>
        public static byte[] DecodeBase64EncodedToBytes(this string base64EncodedData) {
            return System.Convert.FromBase64String(base64EncodedData);
        }

        /// <summary>
        /// Creates a string from a byte array with base 64 encoding
        /// </summary>
        public static string ToBase64String(this Byte[] bytes) {
            return System.Convert.ToBase64String(bytes);
        }

        public static Byte[] ToASCIIByteArray(this string value) {
            return value.ToByteArray(Encoding.ASCII);
        }
        public static Byte[] ToUTF8ByteArray(this string value) {
            return value.ToByteArray(Encoding.UTF8);
        }
        public static Byte[] ToUnicodeByteArray(this string value) {
            return value.ToByteArray(Encoding.Unicode);
        }
        public static Byte[] ToByteArray(this string value, Encoding encoding) {
            return encoding.GetBytes(value);
        }

        public static string Reverse(this string s) {
            // Reverses UTF-16 code units one by one.
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);

            return new string(charArray);
        }

        public static bool IsOnlyCaseDifferent(this string value, string other) {
            // The first comparison is ordinal and case-sensitive, so identical strings give false.
            // "abc" compared with "ABC" gives true.
            return !string.Equals(value, other) && string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        public static bool Contains(this string value, string compareTo, bool ignoreCase) {
            if(ignoreCase) {
                // compareTo is escaped, so it is matched as literal text rather than as a pattern;
                // culture-invariant matching keeps the result independent of the user's culture.
                return Regex.IsMatch(value, Regex.Escape(compareTo), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }
            return value.Contains(compareTo);
        }

        /// <summary>
        /// Returns true if string contains white space.
        /// </summary>
        public static bool ContainsWhiteSpace(this string value) {
            return value.Any(c => char.IsWhiteSpace(c));
        }

        /// <summary>
        /// Returns index of white whitespace in string.
        /// </summary>
        public static int IndexOfWhitespace(this string value, int startIndex = 0) {
            // A start index equal to or beyond the length returns -1, while a negative start index
            // throws.
            for(int i = startIndex; i < value.Length; ++i) {
                if(char.IsWhiteSpace(value[i])) {
                    return i;
                }
            }
            return -1;
        }

        public static int ToInt(this string value) {
            return Int32.Parse(value);
        }

        public static long ToLong(this string value) {
            return Int64.Parse(value);
        }

        /// <summary>
        /// The invariant culture makes '.' the decimal separator whatever the user's culture is.
        /// </summary>
        public static float ToFloat(this string value) {
            return Single.Parse(value, CultureInfo.InvariantCulture);
        }

        public static double ToDouble(this string value) {
            return Double.Parse(value, CultureInfo.InvariantCulture);
        }

        public static string ConvertRgbaColorToArgbIfHasAlpha(this string value) {
            // RGBA to ARGB
            if(value.Length == 9) {
                // Reorders "#RRGGBBAA" into "#AARRGGBB", the order WPF colour parsing reads eight
                // hex digits in; for example "#11223344" becomes "#44112233". Any other length,
                // including "#RRGGBB", is returned unchanged.
                return String.Format("#{0}{1}", value.Substring(7, 2), value.Substring(1, 6));
            }
            return value;
        }

        /// <summary>
        /// Converts a string to WPF media color.
        /// </summary>
        public static System.Windows.Media.Color ToColor(this string value) {
            // Accepts anything WPF colour conversion understands, such as named colours and
            // "#AARRGGBB". The boxed result is unboxed to Color.
            return (System.Windows.Media.Color) System.Windows.Media.ColorConverter.ConvertFromString(value);
        }

        public static System.Windows.Media.SolidColorBrush ToSolidColorBrush(this string value) {
            return new System.Windows.Media.SolidColorBrush(value.ToColor());
        }

        /// <summary>
        /// Removes last char is string builder
        /// </summary>
        public static void RemoveLastChar(this StringBuilder builder) {
            // The builder must not be empty; otherwise Remove throws.
            builder.Remove(builder.Length - 1, 1);
        }

        public static void RemoveLastChars(this StringBuilder builder, int count) {
            // count must be between 0 and builder.Length.
            builder.Remove(builder.Length - count, count);
        }

        public static bool IsFirstCharForwardSlash(this string value) {
            // The value must not be empty; an empty string throws because there is no index 0.
            return value[0] == '/';
        }

        public static string RemoveForwardSlashPrefix(this string value) {
            if(!value.IsFirstCharForwardSlash()) {
                return value;
            }
            // Removes only one slash, so "//a" becomes "/a".
            return value.Substring(1);
        }

        public static string ToFileSystemPath(this string value) {
            // Strips every leading and trailing '/' before converting the separators. On Windows
            // "/img/a.png" becomes "img\a.png".
            return value.Trim('/').Replace('/', Path.DirectorySeparatorChar);
        }

        public static string ToWebResourcePath(this string value) {
            // Only replaces the separators and trims nothing, so a leading separator is kept.
            return value.Replace(Path.DirectorySeparatorChar, '/');
        }

        /// <summary>
        /// Counts exact, case-sensitive matches of c; an empty string gives 0.
        /// </summary>
        public static int Count(this string value, char c) {
            int count = 0;
            foreach(char c2 in value) {
                if(c2 == c) {
                    ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// Converts string to an immutable string that has the
        /// case insensitive case as comparison for equals and hash
        /// code functions.
        /// </summary>
        public static CaseInsensitiveString ToCaseInsensitiveString(this string value) {
            return CaseInsensitiveString.Create(value);
        }

        /// <summary>
        /// Converts a string such as "10,10" to a vector or array of 2 ints.
        /// </summary>
        public static Array ToIntVector(this string value) {
            // int.Parse here uses the current culture.
            return value.ToVector(int.Parse);
        }

        /// <summary>
        /// Converts a string such as "10.1,10" to a vector or array of 2 floats.
        /// </summary>
        public static Array ToFloatVector(this string value) {
            return value.ToVector(s => float.Parse(s, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Converts a string such as "10.1,10" to a vector or array of 2 T.
        /// Convert action must be a function that takes a string and
        /// returns a T.
        /// </summary>
        public static Array ToVector<T>(this string value, Func<string, T> convertAction) {
            // Splits on ',' only and keeps empty entries, so the array always has one element more
            // than there are commas, and every element, including an empty one, is passed to
            // convertAction. The result is a T[] returned as Array.
            string[] splittedValues = value.Split(new char[] { ',' });
            return splittedValues.Select(e => convertAction(e)).ToArray();
        }
    } //class
    #endregion

    #region StringUtil - Fields
    static partial class StringUtil {
        /// <summary>
        /// \W matches any character that is not a word character, and because underscore is a word
        /// character it is added to the class explicitly.
        /// </summary>
        private static readonly Regex mSpecialCharsRegex = new Regex(@"[\W_]");

        /// <summary>
        /// Use invariant number formatter to get are sure to get dot as delimiter when
        /// converting number to string using unspecified number formatter in different cutures.
        /// 
        /// Example:
        /// number.ToString();
        /// number.ToString(NumberFormatInfo.CurrentInfo);
        /// 
        /// Ignores user's current culture.
        /// </summary>
        private static readonly IFormatProvider mNumberFormatter = CultureInfo.InvariantCulture.NumberFormat;
    } //partial class
    #endregion
} //namespace
