/*
 * Builds the custom JSON converters shown here and registers them in one call to
 * JSONSerializer.RegisterConverters. It is exported as an IInitializationAction, with a new
 * instance for each import.
 */
using System.ComponentModel.Composition;
using Connecter.Extensibility;
using Connecter.Model;
using Connecter.Serialization.JSON;
using Newtonsoft.Json;

namespace Connecter.Serialization.JSON
{
	[Export( typeof( IInitializationAction ) ), PartCreationPolicy( CreationPolicy.NonShared )]
	class InitializeCustomSerializersInitialiationAction : IInitializationAction, IOrderable
	{
		/// <summary>
		/// Returns double.MinValue, the smallest possible ordering value.
		/// </summary>
		public double OrderingPriority { get { return double.MinValue; } }


		[ImportingConstructor]
		public InitializeCustomSerializersInitialiationAction( IItemTypeSystem itemTypeSystem )
		{
			m_itemTypeSystem = itemTypeSystem;
		}


		public void Execute()
		{
			// The three converters that depend on item types share the injected IItemTypeSystem to
			// resolve ItemTypeID values.
			var converters = new JsonConverter[]
			{
				new FileFormatSettingConverter( m_itemTypeSystem ),
				new FileFormatsSettingWithActivationConverter( m_itemTypeSystem ),
				new FileMetadataConverter(),
				new DynamicSubsetSourceConverter(),
				new ImageInfoConverter(),
				new AssetMetadataConverter(),
				new MaxAssetTypeConverter(),
				new RendererInfoConverter(),
				new FileFormatSettingWithActivationListConverter( m_itemTypeSystem ),
			};
			JSONSerializer.RegisterConverters( converters );
		}


		readonly IItemTypeSystem m_itemTypeSystem;
	}
}
