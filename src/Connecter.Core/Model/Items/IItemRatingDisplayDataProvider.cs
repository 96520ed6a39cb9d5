/*
 * Supplies display data for item ratings, either as a full list or looked up per rating.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Model.Items
{
  public interface IItemRatingDisplayDataProvider
  {
    IReadOnlyList<ItemRatingDisplayData> DiplayDataList { get; }

    ItemRatingDisplayData GetIconData( ItemRating rating );
  }
}
