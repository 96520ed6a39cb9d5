/*
 * Maps a serialized encoding description to a .NET Encoding. ToEncoding checks Type against three
 * names, and only the matching branch reads the flags it needs; any other name gives null.
 */
using System;
using System.Text;

namespace Connecter.Components.Integration
{
    class ActiveSessionEncodingDTO
    {
        public string Type { get; set; }

        public bool UseBigEndian { get; set; }

        public bool AddByteOrderMark { get; set; }


        public Encoding ToEncoding()
        {

            if (this.Type.ExactMatchNoCase("Unicode"))
            {
                // UseBigEndian matters only here, and AddByteOrderMark is read here and in the
                // UTF8 branch.
                return new UnicodeEncoding(this.UseBigEndian, this.AddByteOrderMark);
            }

            if (this.Type.ExactMatchNoCase("UTF8"))
            {
                return new UTF8Encoding(this.AddByteOrderMark);
            }

            if (this.Type.ExactMatchNoCase("ASCII"))
            {
                return Encoding.ASCII;
            }

            // Unknown names give null, which ActiveSessionDataDTO passes on as the session
            // encoding.
            return null;
        }

    }

}
