using System.Collections.Generic;
using System.Linq;
using Connecter.IO;

namespace Connecter.Components.Integration
{
	/// <summary>Provides some static serializer members.</summary>
	/// <remarks>This class provide shorcuts to some known <see cref="IIntegrationMessageSerializer"/>'s instances.</remarks>
	internal static class IntegrationMessageSerializers
	{
		/// <summary>Gets an <see><cref>IEnumerable</cref></see> which holds all known serializers.</summary>
		/// <value>An <see><cref>IEnumerable</cref></see> which holds all known serializers.</value>
		public static readonly IEnumerable<IIntegrationMessageSerializer> Serializers;

		/// <summary>Gets an <see cref="IIntegrationMessageSerializer">xml serializer</see>.</summary>
		/// <value>An <see cref="IIntegrationMessageSerializer">xml serializer</see>.</value>
		public static readonly IIntegrationMessageSerializer XML;

		/// <summary>Gets a <see cref="IIntegrationMessageSerializer">json serializer</see>.</summary>
		/// <remarks>The message format will be <see cref="MessageFormat.JSON"/>.</remarks>
		/// <value>A <see cref="IIntegrationMessageSerializer">json serializer</see>.</value>
		public static readonly IIntegrationMessageSerializer JSON;

		/// <summary>
		/// Both serializers are created once here. Lookups take the first match, so the array order
		/// decides which one wins when two share a format or an extension.
		/// </summary>
		static IntegrationMessageSerializers()
		{
			XML = new XmlMessageSerializer();
			JSON = new JsonMessageSerializer();

			Serializers = new IIntegrationMessageSerializer[] { XML, JSON };
		}

		/// <summary>
		/// Gets serializers suitable for the given <paramref name="format"/>.
		/// </summary>
		/// <param name="format">
		/// The message format of the serializer to get.
		/// </param>
		/// <returns>The serializer having the given <paramref name="format"/> as value of its <see cref="IIntegrationMessageSerializer.MessageFormat"/> property.</returns>
		/// <remarks>If a serializer is not found the function returns <c>null</c> reference.</remarks>
		public static IIntegrationMessageSerializer GetSerializer(MessageFormat format)
		{
			// Returns null when no serializer has the given format, so callers must check.
			return Serializers.FirstOrDefault(s => s.MessageFormat == format);
		}

		public static IIntegrationMessageSerializer GetSerializer(FileExtension fileExtension)
		{
			// Matches on the extension associated with each serializer's format. Returns null when
			// none matches.
			return Serializers.FirstOrDefault(s => s.MessageFormat.AssociatedExtension == fileExtension);
		}
	}
}
