/*
 * Exposes a panel's row and column counts as read-only integers.
 */
namespace Connecter.Controls
{
  interface IPanel
  {
    int RowsCount
    {
      get;
    }

    int ColumnsCount
    {
      get;
    }
  }
}
