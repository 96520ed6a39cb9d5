using System;
using Connecter.Model;
using Connecter.Services;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
    ///<summary>
    ///A View Model of a common command.
    ///</summary>
    public interface ICommonCommandViewModel : ICommandViewModel
    {
        ///<summary>
        ///The wrapped Command
        ///</summary>
        ICommonCommand CommonCommand { get; }

        ///<summary>
        ///Raised when the command View Model requires a refresh.
        ///</summary>
        event EventHandler RequiresRefresh;
    }
    ///<summary>
    ///A View Model of a common command.
    ///</summary>
    ///<typeparam name="TCommandContext"></typeparam>
    public interface ICommonCommandViewModel<in TCommandContext> : ICommonCommandViewModel where TCommandContext : class
    {
        ///<summary>
        ///Sets the current context of the command View Model.
        ///</summary>
        ///<param name="context"></param>
        void SetContext(TCommandContext context);

        ///<summary>
        ///Refreshes the command View Model with the current context.
        ///</summary>
        void RefreshWithCurrentContext();
    }

    /// <summary>
    /// Base for command view models. New instances start visible but disabled until a status is
    /// applied.
    /// </summary>
    public abstract class CommonCommandViewModelBase : BaseViewModel
    {
        protected CommonCommandViewModelBase(ElementType commandType)
        {
            CommandType = commandType;
            IsVisible = true;
            IsEnabled = false;
        }

        public ElementType CommandType { get; private set; }
    }
}
