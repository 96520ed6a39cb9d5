/*
 * Runs the lifecycle of application components found through composition. Initialize asks each
 * discovered component to initialize and keeps only those that report success. Start,
 * BeforeShutDown and ShutDown then call the matching method on that kept set, in the same order.
 * Each call has its own handler, so one component's exception is logged and the rest still run.
 */
using Connecter.Extensibility;
using Connecter.Composition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace sybelio
{
    internal static class AppComponentsManager
    {
        
        /// <summary>
        /// Starts as an empty array, so the property and the later phases do nothing, rather than
        /// fail, if Initialize has not run.
        /// </summary>
        private static IApplicationComponent[] mApplicationComponents = new IApplicationComponent[0];

        public static IEnumerable<IApplicationComponent> ApplicationComponents
        {
            get
            {
                return mApplicationComponents;
            }
        }

        public static void Initialize()
        {

            var appComponents = CompositionCore.GetMany<IApplicationComponent>();

            foreach (IApplicationComponent appComponent in appComponents)
            {
                try
                {
                    // A component that returns any result other than Success, or throws, is left
                    // out and gets none of the later calls.
                    var initResult = appComponent.Initialize();
                    if (initResult == AppComponentInitResult.Success)
                        mApplicationComponents = mApplicationComponents.Concat(new IApplicationComponent[] { appComponent }).ToArray();
                }
                catch (Exception wtf)
                {
                    Diagnostics.Log.Error(wtf, "Error while initializing component {0}", appComponent.GetType().FullName);
                }

            }
        }

        public static void Start()
        {
            // Start needs Initialize to have run first; before that the set is empty and nothing
            // is started.
            foreach(IApplicationComponent appComponent in mApplicationComponents)
            {
                try
                {
                    appComponent.Start();
                }
                catch (Exception wtf)
                {
                    Diagnostics.Log.Error(wtf, "Error while starting component {0}", appComponent.GetType().FullName);
                }
            }
        }

        public static void BeforeShutDown()
        {
            try
            {
                foreach (IApplicationComponent appComponent in mApplicationComponents)
                {
                    try
                    {
                        appComponent.BeforeShutDown();
                    }
                    catch (Exception wtf)
                    {
                        Diagnostics.Log.Error(wtf, "Error while calling  BeforeShutDown on component {0}", appComponent.GetType().FullName);
                    }
                }
            }
            catch (Exception wtf)
            {
                // Reached only by exceptions raised outside a single component call, since each
                // call has its own handler.
                Diagnostics.Log.Error(wtf, "Error while shutting down components");
            }
        }

        public static void ShutDown()
        {
            try
            {
                foreach (IApplicationComponent appComponent in mApplicationComponents)
                {
                    try
                    {
                        appComponent.ShutDown();
                    }
                    catch (Exception wtf)
                    {
                        Diagnostics.Log.Error(wtf, "Error while shutting down component {0}", appComponent.GetType().FullName);
                    }
                }
            }
            catch (Exception wtf)
            {
                Diagnostics.Log.Error(wtf, "Error while shutting down components");
            }
        }


    }
}
