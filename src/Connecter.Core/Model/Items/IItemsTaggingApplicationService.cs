/*
 * Tags or untags a set of items with one tag, each call returning an ActionResult.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Model.Items
{
  public interface IItemsTaggingApplicationService
  {
    Task<ActionResult> TagItemsAsync( IEnumerable<IBaseItem> items, ITag tag );

    Task<ActionResult> UntagItemsAsync( IEnumerable<IBaseItem> items, ITag tag );
  }
}
