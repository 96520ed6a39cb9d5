/*
 * Pairs a preview entity with full-size image bytes and their hash. Only ImageHash can change
 * after construction, and the private constructor allows creation without arguments.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.DataAccess.HostedWorkspace
{
	internal class FullSizePreviewImage
	{
		public long ID { get; private set; }

		public PreviewEntity Preview { get; private set; }

		public string ImageHash { get; set; }

		public byte[] ImageData { get; private set; }

		private FullSizePreviewImage()
		{ }

		public FullSizePreviewImage( PreviewEntity preview, string imageHash, byte[] imageData )
		{
			Preview = preview;
			ImageHash = imageHash;
			ImageData = imageData;
		}
	}
}
