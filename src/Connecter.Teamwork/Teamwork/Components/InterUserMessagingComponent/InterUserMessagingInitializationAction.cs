/*
 * Registers a path-message converter with the JSON serializer as a core initialization action,
 * exported through MEF with a new instance for each import.
 */
using Connecter.Components.InterUserMessaging;
using Connecter.Extensibility;
using System.ComponentModel.Composition;

namespace Connecter.Teamwork.Components.InterUserMessagingComponent
{
    [Export(typeof(ICoreInitializationAction))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class InterUserMessagingInitializationAction : ICoreInitializationAction
    {
        /// <summary>
        /// The largest possible double; how this value orders the action among others is decided by
        /// the code that runs these actions.
        /// </summary>
        public double OrderingPriority => double.MaxValue;
      
        public void Execute()
        {
            JSONSerializer.RegisterConverters(new ConnecterPathMessageConverter());
        }
    }
}
