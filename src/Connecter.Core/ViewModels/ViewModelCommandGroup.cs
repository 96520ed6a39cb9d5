using System.Collections;
using System.Collections.Generic;
using System.Linq;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
  /// <summary>
  /// A group of <see cref="IViewModelCommand"/> objects, ordered by <see cref="OrderingPriority"/>.
  /// </summary>
  public class ViewModelCommandGroup : BaseViewModel, IOrderable, IRefreshableViewModel
  {
    /// <summary>
    /// Stored as given, not copied; a lazy sequence is enumerated anew on each refresh and dispose.
    /// </summary>
    public IEnumerable<IViewModelCommand> Commands { get; private set; }

    private bool mHasVisibleCommands;
    public bool HasVisibleCommands
    {
      get { return mHasVisibleCommands; }
      set
      {
        if (mHasVisibleCommands == value)
          return;
        mHasVisibleCommands = value;
        OnPropertyChanged(nameof(HasVisibleCommands));
      }
    }

    private double mOrderingPriority;

    /// <inheritdoc />
    /// <remarks>
    /// Notice that, in case of <see cref="IContextMenuViewModel"/>s, the priority of a
    /// certain command-specifying <see cref="ViewModelCommandGroup"/> will determine
    /// the final ordering of commands, alongside <see cref="IViewModelCommand.OrderingPriority"/>.
    /// Therefore, <see cref="Commands"/> with the same priority will be ordered according
    /// to their <see cref="IViewModelCommand.OrderingPriority"/>, and the groups themselves
    /// will determine relative ordering for the commands they contain.
    /// </remarks>
    public double OrderingPriority
    {
      get { return mOrderingPriority; }
      set
      {
        // Exact double comparison; any different value raises a change.
        if (mOrderingPriority == value)
          return;
        mOrderingPriority = value;
        OnPropertyChanged(nameof(OrderingPriority));
      }
    }

    public ViewModelCommandGroup(double orderingPriority, params IViewModelCommand[] commands)
    {
      mOrderingPriority = orderingPriority;
      Commands = commands;
    }

    public ViewModelCommandGroup(double orderingPriority, IEnumerable<IViewModelCommand> commands)
    {
      mOrderingPriority = orderingPriority;
      Commands = commands;
    }

    /// <summary>
    /// Groups built without a priority keep the default 0.
    /// </summary>
    public ViewModelCommandGroup(params IViewModelCommand[] commands)
    {
      Commands = commands;
    }

    public ViewModelCommandGroup(IEnumerable<IViewModelCommand> commands)
    {
      Commands = commands;
    }

    /// <inheritdoc />
    public void RefreshProperties()
    {
      // Commands refresh first so visibility below reads their current state.
      foreach (var command in Commands)
        command.RefreshProperties();

      // False for an empty group, so an empty group reports no visible commands.
      HasVisibleCommands = Commands.Any(c => c.IsVisible);
    }

    /// <inheritdoc />
    protected override void OnDispose()
    {
      base.OnDispose();

      // The group owns its commands and disposes them with itself.
      foreach (var command in Commands)
        command.Dispose();
    }
  }
}
