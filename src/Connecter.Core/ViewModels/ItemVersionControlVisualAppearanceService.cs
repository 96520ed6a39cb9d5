/*
 * Maps version-control status values to stroke and fill brushes for status icons. Three brushes
 * are looked up once by resource key and frozen in the static constructor, and four shared
 * ItemVersionStatusIconVisualInfo instances are built from them. FillVisualInfoInPath writes
 * brushes directly onto a Path. The two GetStatusIconVisualInfo overloads return one of the shared
 * instances: one overload takes the model's FileContentStatus and the other takes
 * GalleryItemVersionControlStatus.
 */
using System.IO;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows;

namespace Connecter.ViewModels
{
	/// <summary>
	/// Stroke and fill pair for a status icon; both are set only by the constructor.
	/// </summary>
	public class ItemVersionStatusIconVisualInfo
	{

		public Brush Stroke
		{
			get;
			private set;
		}

		public Brush Fill
		{
			get;
			private set;
		}

		public ItemVersionStatusIconVisualInfo( Brush stroke, Brush fill )
		{
			this.Stroke = stroke;
			this.Fill= fill;
		}
	}

	public class ItemVersionControlVisualAppearanceService
	{
		/// <summary>
		/// Resolved on first use of the type, so Application.Current must exist by then; a missing
		/// key yields null, and the Freeze calls below then throw.
		/// </summary>
		private static readonly Brush mVersionControlGreenBrush = Application.Current.TryFindResource( "Brush_73" ) as Brush;
		private static readonly Brush mVersionControlOrangeBrush = Application.Current.TryFindResource( "Brush_74" ) as Brush;
		private static readonly Brush mVersionControlWhiteBrush = Application.Current.TryFindResource( "Brush_20" ) as Brush;

		private static readonly ItemVersionStatusIconVisualInfo mGreenStatus;
		private static readonly ItemVersionStatusIconVisualInfo mOrangeStatus;
		private static readonly ItemVersionStatusIconVisualInfo mCheckingStatus;
		private static readonly ItemVersionStatusIconVisualInfo mNotVersionedStatus;
		static ItemVersionControlVisualAppearanceService()
		{
			// Frozen brushes cannot be modified and can be read from threads other than the one
			// that created them.
			mVersionControlGreenBrush.Freeze();
			mVersionControlOrangeBrush.Freeze();
			mVersionControlWhiteBrush.Freeze();

			mGreenStatus = new ItemVersionStatusIconVisualInfo( mVersionControlGreenBrush, mVersionControlGreenBrush );
			mOrangeStatus = new ItemVersionStatusIconVisualInfo( mVersionControlOrangeBrush, mVersionControlOrangeBrush );
			// Checking state draws a green stroke around a white fill.
			mCheckingStatus = new ItemVersionStatusIconVisualInfo( mVersionControlGreenBrush, mVersionControlWhiteBrush );
			mNotVersionedStatus = new ItemVersionStatusIconVisualInfo( Brushes.LightGray, Brushes.LightGray );
		}
		
		public static void FillVisualInfoInPath( GalleryItemVersionControlStatus versionControlStatus, System.Windows.Shapes.Path path )
		{
			// Any status without a case here leaves the path's current stroke and fill unchanged.
			switch ( versionControlStatus )
			{
				case GalleryItemVersionControlStatus.LatestVersion:
				{
					path.Stroke = mVersionControlGreenBrush;
					path.Fill = mVersionControlGreenBrush;
					break;
				}
				case GalleryItemVersionControlStatus.OlderVersion:
				case GalleryItemVersionControlStatus.ContentModified:
				case GalleryItemVersionControlStatus.MissingContent:
				{
					path.Stroke = mVersionControlOrangeBrush;
					path.Fill = mVersionControlOrangeBrush;
					break;
				}
				case GalleryItemVersionControlStatus.CheckingStatus:
				{
					path.Stroke = mVersionControlGreenBrush;
					path.Fill = mVersionControlWhiteBrush;
					break;
				}
			}
		}

		public static ItemVersionStatusIconVisualInfo GetStatusIconVisualInfo( Model.Items.FileContentStatus versionControlStatus )
		{
			// NotVersioned and any unlisted status both get the light gray look.
			switch ( versionControlStatus )
			{
				case Model.Items.FileContentStatus.NotVersioned:
				{
					return mNotVersionedStatus;
				}
				case Model.Items.FileContentStatus.LatestVersion:
				{
					return mGreenStatus;
				}
				case Model.Items.FileContentStatus.OlderVersion:
				case Model.Items.FileContentStatus.ContentModified:
				case Model.Items.FileContentStatus.MissingContent:
				{
					return mOrangeStatus;
				}
				default:
				{
					return mNotVersionedStatus;
				}
			}
		}

		public static ItemVersionStatusIconVisualInfo GetStatusIconVisualInfo( GalleryItemVersionControlStatus versionControlStatus )
		{
			// Unlisted statuses fall back to the checking look, whereas the FileContentStatus
			// overload falls back to gray.
			switch ( versionControlStatus )
			{
				case GalleryItemVersionControlStatus.LatestVersion:
				{
					return mGreenStatus;
				}
				case GalleryItemVersionControlStatus.OlderVersion:
				case GalleryItemVersionControlStatus.ContentModified:
				case GalleryItemVersionControlStatus.MissingContent:
				{
					return mOrangeStatus;
				}
				case GalleryItemVersionControlStatus.CheckingStatus:
				{
					return mCheckingStatus;
				}
				default:
				{
					return mCheckingStatus;
				}
			}
		}
		
	}
}
