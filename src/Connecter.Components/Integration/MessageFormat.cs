/*
 * Defines a fixed set of message formats, XML and JSON, each pairing a name with its file
 * extension. Instances are created only in the static constructor, and AllFormats lists both of
 * them. Equality and hashing are based on the name through the ValueObject base.
 */
using System.Collections.Generic;
using Connecter.IO;
using sybelio;

namespace Connecter.Components.Integration
{
    internal class MessageFormat : ValueObject<MessageFormat>
    {
        public static readonly MessageFormat XML;
        public static readonly MessageFormat JSON;
        public static readonly IEnumerable<MessageFormat> AllFormats;

        static MessageFormat()
        {
            XML = new MessageFormat("XML", FileExtensions.XML);
            JSON = new MessageFormat("JSON", FileExtensions.JSON);
            // Both fields are assigned before this array is built, so it contains no nulls.
            AllFormats = new[] {XML, JSON};
        }

        public string Name { get; private set; }
        public FileExtension AssociatedExtension { get; private set; }

        private MessageFormat()
        {            
        }

        private MessageFormat(string name, FileExtension associatedExtension)
        {
            this.Name = name;
            this.AssociatedExtension = associatedExtension;
        }
        
        /// <summary>
        /// Names are compared ignoring case, so "xml" and "XML" count as equal.
        /// </summary>
        protected override bool EqualsCore(MessageFormat other)
        {
            return this.Name.ExactMatchNoCase(other.Name);
        }

        protected override int GetHashCodeCore()
        {
            return this.Name.GetHashCode();
        }
        
        public override string ToString()
        {
            return this.Name;
        }
    }
}
