/*
 * A view menu command with an ID, a group, an ordering priority, a status and Execute, none of
 * which take a context.
 */
namespace Connecter.Model.Items
{
  public interface IItemsViewContextMenuCommand
  {
    string ID { get; }

    GroupDescription Group { get; }

    double OrderingPriority { get; }

    CommandStatus GetStatus();

    void Execute();
  }
}
