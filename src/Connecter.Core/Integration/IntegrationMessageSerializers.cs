/*
 * Registers one XML serializer and one JSON serializer and finds one by message format or by the
 * file extension tied to a format.
 */
namespace Connecter.Integration
{
	using System.Collections.Generic;
	using System.Linq;
	using Connecter.IO;

	public static class IntegrationMessageSerializers
	{
		public static readonly IEnumerable<IIntegrationMessageSerializer> Serializers;

		public static readonly IIntegrationMessageSerializer XML;
		public static readonly IIntegrationMessageSerializer JSON;

		static IntegrationMessageSerializers()
		{
			XML = new XmlMessageSerializer();
			JSON = new JsonMessageSerializer();

			Serializers = new[]
			{
				XML,
				JSON
			};
		}

		public static IIntegrationMessageSerializer GetSerializer(MessageFormat format)
		{
			// Returns null when no registered serializer matches; if more than one matches, the
			// first in array order (XML before JSON) wins.
			return Serializers.FirstOrDefault(s => s.MessageFormat == format);
		}

		public static IIntegrationMessageSerializer GetSerializer(FileExtension fileExtension)
		{
			return Serializers.FirstOrDefault(s => s.MessageFormat.AssociatedExtension == fileExtension);
		}
	}
}
