/*
 * Holds grid column and thumbnail widths for a window. A factory supplies default widths, and a
 * repair step puts those same defaults back for any width below 1.
 */
namespace Connecter.ViewModels.ManageExternalFiles
{
	public class MEFWindowSettings
	{
		public static MEFWindowSettings Default()
		{
			return new MEFWindowSettings()
			{
				FileNameDataGridCellWidth = 220f,
				TypeCellWidth = 90f,
				FileStatusCellWidth = 90f,
				PathCellWidth = 250f,
				PathStatusCellWidth = 110f,
				FoundInCellWidth = 280f,
				PreviewThumbnailWidth = 170f,
			};
		}

		public double FileNameDataGridCellWidth { get; set; }

		public double TypeCellWidth { get; set; }
		public double FileStatusCellWidth { get; set; }
		public double PreviewThumbnailWidth { get; set; }
		public double PathCellWidth { get; set; }
		public double PathStatusCellWidth { get; set; }
		public double FoundInCellWidth { get; set; }

		/// <summary>
		/// Each width under 1, such as 0 or a negative value, is replaced by its default. Widths of
		/// 1 or more are kept as they are.
		/// </summary>
		public void EnsureValuesAreCorrect()
		{
			// These fallback numbers repeat the ones in Default(), so changing a default means
			// changing it in both places.
			if (FileNameDataGridCellWidth < 1)
			{
				FileNameDataGridCellWidth = 220;
			}

			if (TypeCellWidth < 1)
			{
				TypeCellWidth = 90;
			}

			if (FileStatusCellWidth < 1)
			{
				FileStatusCellWidth = 90;
			}

			if (PathCellWidth < 1)
			{
				PathCellWidth = 250;
			}

			if (PathStatusCellWidth < 1)
			{
				PathStatusCellWidth = 110;
			}

			if (FoundInCellWidth < 1)
			{
				FoundInCellWidth = 280;
			}

			if (PreviewThumbnailWidth < 1)
			{
				PreviewThumbnailWidth = 170;
			}
		}
	}

	
}
