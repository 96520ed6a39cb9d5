/*
 * Wraps model commands as bindable view models: CommandViewModel maps the status its command
 * reports for the current context onto Title, IsEnabled and IsVisible, while
 * CommonCommandViewModel asks its command for a status that needs no context. Each exposes a
 * DelegateCommand that raises executing and executed events around the command's Execute, and
 * takes its OrderingPriority from the wrapped command for sorting. Each also turns the command's
 * RequiresRefresh into its own RequiresRefresh, scheduled through the dispatcher service. The
 * subscription to the command is made in the constructor and removed in OnDispose.
 */
using System;
using Connecter.Model;
using sybelio.Presentation.WPF.Commands;
using Connecter.Services;

namespace Connecter.ViewModels
{
    ///<summary>
    ///A View Model of a common command.
    ///</summary>
    ///<typeparam name="TCommandContext"></typeparam>
	public class CommandViewModel<TCommandContext> : CommonCommandViewModelBase, ICommonCommandViewModel<TCommandContext>, IOrderable
        where TCommandContext : class
    {
        private readonly IDispatcherService mDispatcherService;
        private readonly ICommand<TCommandContext> mCommand;
        /// <summary>
        /// Null until SetContext is called; RefreshWithCurrentContext treats null as having no
        /// context.
        /// </summary>
        private TCommandContext mContext;

        public double OrderingPriority
        {
            // Read from the command on every call, so the value is not cached here.
            get { return mCommand.OrderingPriority; }
        }


        ///<summary>
        ///Returns the command.
        ///</summary>
        public DelegateCommand Command { get; private set; }

        private void ExecuteAction()
        {
            RaiseExecutingCommand();
            // The finally block raises CommandExecuted even when Execute throws; the exception
            // still propagates to the caller.
            try
            {
                // Runs with whatever context is set at that moment, which may be null.
                mCommand.Execute(mContext);
            }
            finally
            {
                RaiseCommandExecuted();
            }
        }
        ///<summary>
        ///</summary>
        public ICommonCommand CommonCommand
        {
            get { return mCommand; }
        }



        ///<summary>
        ///</summary>
        ///<param name="dispatcherService"></param>
        ///<param name="command"></param>
        public CommandViewModel(IDispatcherService dispatcherService, ICommand<TCommandContext> command)
            : base(command.CommandType)
        {
            mDispatcherService = dispatcherService;

            mCommand = command;
            // This subscription keeps the view model reachable from the command until OnDispose
            // removes it.
            mCommand.RequiresRefresh += OnCommandRequiresRefreshEventHandler;
            Command = new DelegateCommand(ExecuteAction);
        }

        ///<summary>
        ///</summary>
        ///<param name="context"></param>
        public void SetContext(TCommandContext context)
        {
            mContext = context;
            // Setting a context refreshes Title and the flags right away.
            RefreshWithCurrentContext();
        }

        ///<summary>
        ///</summary>
        public void RefreshWithCurrentContext()
        {
            if (mContext != null)
            {
                var status = mCommand.GetStatus(mContext);
                Title = status.Title;
                // Disabled shows the command greyed out, Enabled shows it usable, and any other
                // availability hides and disables it.
                switch (status.Availability)
                {
                    case (CommandAvailability.Disabled):
                        IsEnabled = false;
                        IsVisible = true;
                        break;
                    case (CommandAvailability.Enabled):
                        IsVisible = true;
                        IsEnabled = true;
                        break;
                    default:
                        IsEnabled = false;
                        IsVisible = false;
                        break;
                }
            }
            else
            {
                // Without a context the command is shown but disabled, with an empty title.
                Title = string.Empty;
                IsVisible = true;
                IsEnabled = false;
            }
        }

        private void OnCommandRequiresRefreshEventHandler(object sender, EventArgs e)
        {
            // RequiresRefresh is not raised inside the command's event call but queued through
            // OnApplicationIdleAsync.
            mDispatcherService.OnApplicationIdleAsync(() => RaiseRequiresRefresh());
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            mCommand.RequiresRefresh -= OnCommandRequiresRefreshEventHandler;
        }
    }

    ///<summary>
    ///A View Model of a common command that needs no context.
    ///</summary>
    public class CommonCommandViewModel : CommonCommandViewModelBase, ICommandViewModel, IOrderable, IRefreshableViewModel
    {
        private readonly IDispatcherService mDispatcherService;
        private readonly ICommonCommand<CommandStatus> mCommand;

        public double OrderingPriority
        {
            get { return mCommand.OrderingPriority; }
        }

        ///<summary>
        ///Returns the command.
        ///</summary>
        public System.Windows.Input.ICommand Command { get; private set; }

        private void ExecuteAction()
        {
            // Same executing and executed pairing as the generic class, with no context passed to
            // Execute.
            RaiseExecutingCommand();
            try
            {
                mCommand.Execute();
            }
            finally
            {
                RaiseCommandExecuted();
            }
        }

        ///<summary>
        ///</summary>
        public ICommonCommand CommonCommand
        {
            get { return mCommand; }
        }

        ///<summary>
        ///</summary>
        ///<param name="dispatcherService"></param>
        ///<param name="command"></param>
        public CommonCommandViewModel(IDispatcherService dispatcherService, ICommonCommand<CommandStatus> command)
            : base(command.CommandType)
        {
            mDispatcherService = dispatcherService;
            mCommand = command;
            mCommand.RequiresRefresh += OnCommandRequiresRefreshEventHandler;
            Command = new DelegateCommand(ExecuteAction);
        }

        ///<summary>
        ///</summary>
        public void RefreshProperties()
        {
            // Called through IRefreshableViewModel by CommonContextMenuViewModel each time its
            // menu opens.
            var status = mCommand.GetStatus();
            switch (status.Availability)
            {
                case (CommandAvailability.Enabled):
                    Title = status.Title;
                    IsEnabled = true;
                    IsVisible = true;
                    break;
                case (CommandAvailability.Disabled):
                    Title = status.Title;
                    IsEnabled = false;
                    IsVisible = true;
                    break;
                // NotAvailable only hides the command, leaving Title and IsEnabled at their
                // previous values; an availability not listed changes nothing.
                case (CommandAvailability.NotAvailable):
                    IsVisible = false;
                    break;
            }
        }

        private void OnCommandRequiresRefreshEventHandler(object sender, EventArgs e)
        {
            mDispatcherService.OnApplicationIdleAsync(() => RaiseRequiresRefresh());
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            mCommand.RequiresRefresh -= OnCommandRequiresRefreshEventHandler;
        }
    }
}
