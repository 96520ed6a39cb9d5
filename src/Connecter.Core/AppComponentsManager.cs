/*
 * Runs the lifecycle of application components found through CompositionCore. Initialize discovers
 * them and keeps only those that answer Keep. Start, BeforeShutDown, ShutDown and ReleaseResources
 * then call each kept component in discovery order. Each call is wrapped so that a failing
 * component is logged and the rest still run. The manager does not enforce the order of phases, so
 * callers must invoke them in sequence.
 */
using Connecter.Composition;
using Connecter.Extensibility;
using sybelio.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter
{
    public static class AppComponentsManager
    {
        /// <summary>
        /// This starts as an empty array, so every phase is a harmless no-op if Initialize was
        /// never called.
        /// </summary>
        private static IApplicationComponent[] mApplicationComponents = new IApplicationComponent[0];

        public static IEnumerable<IApplicationComponent> ApplicationComponents
        {
            get
            {
                return mApplicationComponents;
            }
        }

        /// <summary>
        /// A component whose Initialize throws is logged and left out, just like one that does not
        /// answer Keep. Calling this again discovers the components afresh and appends them a
        /// second time.
        /// </summary>
        public static void Initialize()
        {
            var components = CompositionCore.GetMany<IApplicationComponent>();
            foreach (var component in components)
            {
                try
                {
                    var result = component.Initialize();
                    if (result == AppComponentInitResult.Keep)
                    {
                        // Concat plus ToArray builds a new array for each kept component. Any
                        // sequence already handed out through ApplicationComponents keeps pointing
                        // at the old array.
                        mApplicationComponents = mApplicationComponents.Concat(new[] { component }).ToArray();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while initializing component {0}", component.GetType().FullName);
                }
            }
        }

        public static void Start()
        {
            foreach (var component in mApplicationComponents)
            {
                try
                {
                    component.Start();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while starting component {0}", component.GetType().FullName);
                }
            }
        }

        public static void BeforeShutDown()
        {
            // The inner catch handles each component's own failure. This outer catch logs anything
            // that escapes the loop itself.
            try
            {
                foreach (var component in mApplicationComponents)
                {
                    try
                    {
                        component.BeforeShutDown();
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error while calling  BeforeShutDown on component {0}", component.GetType().FullName);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while shutting down components");
            }
        }

        public static void ShutDown()
        {
            try
            {
                foreach (var component in mApplicationComponents)
                {
                    try
                    {
                        component.ShutDown();
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error while shutting down component {0}", component.GetType().FullName);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while shutting down components");
            }
        }

        public static void ReleaseResources()
        {
            try
            {
                foreach (var component in mApplicationComponents)
                {
                    try
                    {
                        component.ReleaseResources();
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error while releaseing resources of component {0}", component.GetType().FullName);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while releasing resources of components");
            }
        }
    }
}
