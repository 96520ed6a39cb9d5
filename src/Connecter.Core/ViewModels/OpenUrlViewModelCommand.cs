/*
 * Opens a fixed URL when executed. It overrides ExecuteCommand, so IsExecuting is not toggled, but
 * the executing and executed events still fire.
 */
using System;

namespace Connecter.ViewModels
{
    public class OpenUrlViewModelCommand : ViewModelCommand
    {
        private readonly String mUrl;

        public OpenUrlViewModelCommand(String title, String url)
            : base(title)
        {
            mUrl = url;
        }

        protected override void ExecuteCommand()
        {
            WindowsUtils.TryOpenUrl(mUrl);
        }
    }
}
