/*
 * Defines the message formats XML and JSON as value objects, each pairing a name with a file
 * extension. The static constructor creates both instances and the AllFormats list, so lookups
 * work from first use. GetByName and GetForExtension search that list and return null when nothing
 * matches. Equality between instances goes by Name alone, through EqualsCore.
 */
using System.Collections.Generic;
using sybelio;
using System.Linq;
using Connecter.IO;

namespace Connecter.Integration
{
	public class MessageFormat : ValueObject<MessageFormat>
	{
		public static readonly IEnumerable<MessageFormat> AllFormats;

		public static readonly MessageFormat XML;
		public static readonly MessageFormat JSON;

		public static MessageFormat GetByName(string name)
		{
			// Returns the first format whose Name matches under StringMatcher.ExactMatchNoCase, or
			// null.
			return AllFormats.FirstOrDefault(f => StringMatcher.ExactMatchNoCase(f.Name, name));
		}

		public static MessageFormat GetForExtension(FileExtension fileExtension)
		{
			// Compares extensions with FileExtension's == operator and returns null when no format
			// has the given extension.
			return AllFormats.FirstOrDefault(f => f.AssociatedExtension == fileExtension);
		}

		static MessageFormat()
		{
			XML = new MessageFormat("XML", FileExtensions.XML);
			JSON = new MessageFormat("JSON", FileExtensions.JSON);
			// The order here, XML first, decides which format wins if a lookup could match more
			// than one.
			AllFormats = new MessageFormat[] {
				XML, JSON
			};
		}

		public string Name { get; private set; }
		public FileExtension AssociatedExtension { get; private set; }

		private MessageFormat()
		{ }

		private MessageFormat(string name, FileExtension associatedExtension)
		{
			Name = name;
			AssociatedExtension = associatedExtension;
		}

		protected override bool EqualsCore(MessageFormat other)
		{
			// The extension plays no part in equality; two formats with matching names are equal.
			return StringMatcher.ExactMatchNoCase(Name, other.Name);
		}

		protected override int GetHashCodeCore()
		{
			return Name.GetHashCode();
		}

		public override string ToString()
		{
            return Name;
		}
	}
}
