/*
 * Pairs a target gallery item with a GalleryItemRowPosition; both are set once in the constructor
 * and are read-only from outside.
 */
namespace Connecter.ViewModels
{
	public class EnsureItemIsVisibleRequest
	{
		public IGalleryItemViewModel Target
		{
			get;
			private set;
		}

		public GalleryItemRowPosition RowPosition
		{
			get;
			private set;
		}

		public EnsureItemIsVisibleRequest( IGalleryItemViewModel target, GalleryItemRowPosition rowPosition )
		{
			this.Target = target;
			this.RowPosition = rowPosition;
		}
	}
}
