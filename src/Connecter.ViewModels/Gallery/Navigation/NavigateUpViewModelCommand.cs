/*
 * A command that makes the parent of the selected repository the new selection. Initialize must be
 * called to set the starting state and to subscribe to selection changes. The command is hidden
 * and disabled while nothing is selected, and visible while something is. It is enabled only when
 * the selection has a parent. Execute does nothing when there is no selection or no parent, and it
 * logs errors on the calling thread.
 */
using System;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.Gallery.Navigation
{
  internal class NavigateUpViewModelCommand : ViewModelCommandBase
  {
    private readonly ICurrentStateService mCurrentStateService;

    public NavigateUpViewModelCommand(ICurrentStateService currentStateService)
      : base(isEnabled: true, isVisible: true)
    {
      mCurrentStateService = currentStateService;
    }

    internal void Initialize()
    {
      // Uses the current selection, since the change event only reports later changes.
      RefreshStatus(mCurrentStateService.SelectedRepository);

      mCurrentStateService.SelectedRepositoryChanged += OnSelectedRepositoryChangedEventHandler;
    }

    protected override void Execute()
    {
      try
      {
        IRepository currentRepository = mCurrentStateService.SelectedRepository;
        if (currentRepository != null)
        {
          IRepository parentRepository = currentRepository.Parent;

          if (parentRepository != null)
          {
            mCurrentStateService.SelectedRepository = parentRepository;
          }
        }
      }
      catch (Exception exception)
      {
        Log.Error(exception, "Error while navigating up");
      }
    }

    private void RefreshStatus(IRepository selectedRepository)
    {
      if (selectedRepository == null)
      {
        IsEnabled = false;
        IsVisible = false;
      }
      else
      {
        IsVisible = true;
        IsEnabled = selectedRepository.HasParent;
      }
    }

    private void OnSelectedRepositoryChangedEventHandler(object sender, SelectedRepositoryChangedEventArgs e)
    {
      // Uses the new value carried by the event rather than reading the service again.
      RefreshStatus(e.NewValue);
    }

    protected override void Dispose(bool disposing)
    {
      mCurrentStateService.SelectedRepositoryChanged -= OnSelectedRepositoryChangedEventHandler;
    }
  }
}
