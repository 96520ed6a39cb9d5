using System;
using System.Linq;

namespace Connecter {
    static partial class StringUtil {
        /// <summary>
        /// Writes a vector as its items separated by ',', such as "10.1,10"; numbers use the
        /// invariant formatter, so the decimal separator is always a dot.
        /// </summary>
        public static string VectorToString<T>(this T[] vector) {
            return string.Join(",", vector.Select(v => Convert.ToString(v, mNumberFormatter)));
        }
    }
}
