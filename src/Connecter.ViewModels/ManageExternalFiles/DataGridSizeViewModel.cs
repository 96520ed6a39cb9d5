/*
 * Holds the widths of seven data grid columns as star-sized values, plus fixed minimum widths, so
 * that a view can bind to them and the sizes can round-trip through MEFWindowSettings. Initialize
 * first corrects the settings, then loads each width from them as a star value.
 * GetMEFWindowSettings copies the current numbers back out. Each width setter raises a change
 * notification only when the new value differs.
 */
using System.Windows.Controls;

namespace Connecter.ViewModels.ManageExternalFiles
{
	internal class DataGridSizeViewModel : BaseViewModel
	{
		#region Public Properties

		/// <summary>
		/// The minimum widths are constants returned on every read, and neither Initialize nor the
		/// settings change them.
		/// </summary>
		public double FileNameCellMinWidth => 220;

		public double PreviewThumbnailCellMinWidth => 170;

		public double TypeCellMinWidth => 90;

		public double FileStatusCellMinWidth => 90;

		public double PathCellMinWidth => 250;

		public double PathStatusCellMinWidth => 110;

		public double FoundInCellMinWidth => 280;

		/// <summary>
		/// Every width property follows the same pattern. An equal value returns early with no
		/// notification; otherwise the field is stored before OnPropertyChanged, so listeners read
		/// the new value.
		/// </summary>
		public DataGridLength FileNameCellWidth
		{
			get { return mFileNameCellWidth; }
			set
			{
				if (mFileNameCellWidth == value) return;
				mFileNameCellWidth = value;

				OnPropertyChanged(nameof(FileNameCellWidth));
			}
		}

		public DataGridLength TypeCellWidth
		{
			get { return mTypeCellWidth; }
			set
			{
				if (mTypeCellWidth == value) return;
				mTypeCellWidth = value;

				OnPropertyChanged(nameof(TypeCellWidth));
			}
		}

		public DataGridLength PreviewThumbnailWidth
		{
			get { return mPreviewThumbnailWidth; }
			set
			{
				if (mPreviewThumbnailWidth == value) return;
				mPreviewThumbnailWidth = value;

				OnPropertyChanged(nameof(PreviewThumbnailWidth));
			}
		}

		public DataGridLength FileStatusCellWidth
		{
			get { return mFileStatusCellWidth; }
			set
			{
				if (mFileStatusCellWidth == value) return;
				mFileStatusCellWidth = value;

				OnPropertyChanged(nameof(FileStatusCellWidth));
			}
		}

		public DataGridLength PathCellWidth
		{
			get { return mPathCellWidth; }
			set
			{
				if (mPathCellWidth == value) return;
				mPathCellWidth = value;

				OnPropertyChanged(nameof(PathCellWidth));
			}
		}

		public DataGridLength PathStatusCellWidth
		{
			get { return mPathStatusCellWidth; }
			set
			{
				if (mPathStatusCellWidth == value) return;
				mPathStatusCellWidth = value;

				OnPropertyChanged(nameof(PathStatusCellWidth));
			}
		}

		public DataGridLength FoundInCellWidth
		{
			get { return mFoundInCellWidth; }
			set
			{
				if (mFoundInCellWidth == value) return;
				mFoundInCellWidth = value;

				OnPropertyChanged(nameof(FoundInCellWidth));
			}
		}


		#endregion Public Properties

		#region Private Fields

		private DataGridLength mFileNameCellWidth;

		private DataGridLength mTypeCellWidth;

		private DataGridLength mPreviewThumbnailWidth;

		private DataGridLength mFileStatusCellWidth;

		private DataGridLength mPathCellWidth;

		private DataGridLength mPathStatusCellWidth;

		private DataGridLength mFoundInCellWidth;

		#endregion Private Fields

		#region Public Methods

		public void Initialize(MEFWindowSettings settings)
		{
			// This runs before any width is read, so the numbers used below are the ones it
			// leaves. A null settings argument throws here.
			settings.EnsureValuesAreCorrect();

			// Star units make the widths relative. For example, with a file-name value of 1 and a
			// path value of 2, the path column gets twice the file-name column's share of the
			// available width.
			FileNameCellWidth = new DataGridLength(settings.FileNameDataGridCellWidth, DataGridLengthUnitType.Star);

			TypeCellWidth = new DataGridLength(settings.TypeCellWidth, DataGridLengthUnitType.Star);

			FileStatusCellWidth = new DataGridLength(settings.FileStatusCellWidth, DataGridLengthUnitType.Star);

			PathCellWidth = new DataGridLength(settings.PathCellWidth, DataGridLengthUnitType.Star);

			PathStatusCellWidth = new DataGridLength(settings.PathStatusCellWidth, DataGridLengthUnitType.Star);

			FoundInCellWidth = new DataGridLength(settings.FoundInCellWidth, DataGridLengthUnitType.Star);

			PreviewThumbnailWidth = new DataGridLength(settings.PreviewThumbnailWidth, DataGridLengthUnitType.Star);
		}

		/// <summary>
		/// This builds a new settings object and leaves the one passed to Initialize unchanged.
		/// Only Value is copied, so the unit type is not kept, and Initialize applies Star again on
		/// the next load.
		/// </summary>
		public MEFWindowSettings GetMEFWindowSettings()
		{
			return new MEFWindowSettings
			{
				FileNameDataGridCellWidth = FileNameCellWidth.Value,
				TypeCellWidth = TypeCellWidth.Value,
				FileStatusCellWidth = FileStatusCellWidth.Value,
				PathCellWidth = PathCellWidth.Value,
				PathStatusCellWidth = PathStatusCellWidth.Value,
				FoundInCellWidth = FoundInCellWidth.Value,
				PreviewThumbnailWidth = PreviewThumbnailWidth.Value
			};
		}

		#endregion Public Methods
	}
}
