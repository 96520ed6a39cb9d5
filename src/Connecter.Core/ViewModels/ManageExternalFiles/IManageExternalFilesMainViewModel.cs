/*
 * Contract for the external-files manager's main view model. Initialize sets it up,
 * EnterRenameMode and ExitRenameMode toggle the state read through IsInRenameMode, and its owner
 * disposes of it.
 */
using System;
using Connecter.Components.ManageExternalFiles;

namespace Connecter.ViewModels.ManageExternalFiles
{
  public interface IManageExternalFilesMainViewModel : IDisposable
  {
    bool                        IsInRenameMode      { get; }
    IViewModelRequest           CloseRequest        { get; }

    void                        Initialize          (ManageExternalFilesParams prms);
    void                        EnterRenameMode     ();
    void                        ExitRenameMode      ();
  }
}
