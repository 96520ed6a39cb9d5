using System.ComponentModel.Composition;
using System.Windows;
using Connecter.Extensibility;
using Connecter.Messaging;
using Connecter.Views;

namespace Connecter.Services
{
    /// <summary>
    /// Opens the colour selector for the <see cref="SelectColorMessage"/> that the tag and folder
    /// "Change colour" commands send through the message mediator. Set up as a core initialization
    /// step like <see cref="ViewMessagesHandler"/>; the selector comes up modal, owned by the main
    /// window.
    /// </summary>
    [Export(typeof(ICoreInitializationAction))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class SelectColorMessageHandler : ICoreInitializationAction
    {
        private readonly IMessageMediator mMessageMediator;

        [ImportingConstructor]
        public SelectColorMessageHandler(IMessageMediator messageMediator)
        {
            mMessageMediator = messageMediator;
        }

        public double OrderingPriority => 0;

        public void Execute()
        {
            mMessageMediator.RegisterHandler<SelectColorMessage>(OnSelectColorMessageHandler);
        }

        private static void OnSelectColorMessageHandler(SelectColorMessage message)
        {
            var window = new SelectColorWindow(message);
            var owner = Application.Current.MainWindow;
            if (owner != null && owner != window)
                window.Owner = owner;

            window.ShowDialog();
        }
    }
}
