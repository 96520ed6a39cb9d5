/*
 * Holds the icon geometry, background brush and rating used to draw an item rating, with change
 * notification for each. FromDisplayData builds a fresh instance from display data, while Empty is
 * one shared instance with no icon and a transparent brush.
 */
using System;
using System.Windows.Media;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using sybelio.ComponentModel;

namespace Connecter.ViewModels
{
	public class ItemRatingIconInfo : NotifyingPropertyChangeObject
	{
		public static ItemRatingIconInfo FromDisplayData(ItemRatingDisplayData displayData)
		{
			return new ItemRatingIconInfo
			{
				Brush = new SolidColorBrush(displayData.BackgroundColor),
				Icon = displayData.Icon,
				ItemRating = displayData.Rating
			};
		}

		public static ItemRatingIconInfo Empty = new ItemRatingIconInfo
		{
			Icon = null,
			Brush = Brushes.Transparent,
			ItemRating = ItemRating.None
		};

		/// <summary>
		/// Compares by reference, so only the shared Empty instance counts; a separately built
		/// instance with the same values does not.
		/// </summary>
		public Boolean IsEmpty => this == Empty;

		private Geometry mIcon;

		public Geometry Icon
		{
			get { return mIcon; }
			set
			{
				// Unlike ItemRating, Icon and Brush notify on every assignment, even when the
				// value is unchanged.
				mIcon = value;
				OnPropertyChanged("Icon");
			}
		}

		private SolidColorBrush mBrush;

		public SolidColorBrush Brush
		{
			get { return mBrush; }
			set
			{
				mBrush = value;
				OnPropertyChanged("Brush");
			}
		}

		private ItemRating mItemRating;

		public ItemRating ItemRating
		{
			get { return mItemRating; }
			set
			{
				if (mItemRating == value) return;
				mItemRating = value;
				OnPropertyChanged("ItemRating");
			}
		}
	}
}
