using System;
using System.Text;

namespace Connecter
{
    /// <summary>
    /// Byte arrays to and from hexadecimal text (two lower-case digits a byte; either case is read).
    /// </summary>
    public static class StringConverter
    {
        public static string ByteArrayToHexString(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        public static byte[] HexStringToByteArray(string hex)
        {
            if (hex.Length % 2 != 0)
                throw new FormatException("A hexadecimal string needs two digits for each byte.");

            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }
    }
}
