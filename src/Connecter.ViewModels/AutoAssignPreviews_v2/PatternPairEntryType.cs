/*
 * Lists the three entry kinds of a pattern pair: Item, Preview1 and Preview2.
 */
namespace Connecter.ViewModels.AutoAssignPreviews_v2
{
  internal enum PatternPairEntryType
  {
    Item,
    Preview1,
    Preview2,
  }
}
