/*
 * Pairs one metadata attribute with the metadata type it came from, showing its name and value and
 * exposing the type's name as GroupName. A collection view can then group attributes by metadata
 * type.
 */
using System.Windows.Media;
using Connecter.Model;

namespace Connecter.ViewModels.PreviewsPanel
{
	internal class MetadataAttributeViewModel : BaseViewModel
	{
		private readonly FileMetadataType mMetadataType;

		private readonly MetadataAttribute mMetadataAttribute;

		public string Name
		{
			get { return mMetadataAttribute.Name; }
		}

		public string Value
		{
			get { return mMetadataAttribute.Value; }
		}

		public string GroupName
		{
			get { return mMetadataType.Name; }
		}

		public Brush Color { get; private set; }

		public MetadataAttributeViewModel(FileMetadataType metadataType,
		                                  MetadataAttribute metadataAttribute)
		{
			mMetadataType = metadataType;
			mMetadataAttribute = metadataAttribute;
		}
	}
}
