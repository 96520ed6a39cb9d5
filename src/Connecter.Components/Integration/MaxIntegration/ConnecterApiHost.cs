/*
 * Publishes one ConnecterApi object over a local named pipe so other processes can query items
 * through IConnecterApi. OpenAsync does its work on a pool thread. It finds the already-loaded
 * Connecter.IPC.Api assembly, records where that assembly was loaded from in ApiDllFullPath, and
 * only then builds and opens the host.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using Connecter.IPC.Api;
using Connecter.Model;
using sybelio.Diagnostics;

namespace Connecter.Components.Integration.MaxIntegration
{
    internal class ConnecterApiHost
    {
        private ServiceHost mHost;
        private readonly IConnecterApi mApi;

        public string ApiDllFullPath { get; private set; }

        public ConnecterApiHost(IItemsManager itemsManager)
        {
            mApi = new ConnecterApi(itemsManager);
            // Stays empty until OpenAsync finds the contract assembly, and stays empty if it never
            // does.
            ApiDllFullPath = string.Empty;
        }

        public Task OpenAsync()
        {
            return Task.Run(() =>
            {
                var apiDll =
                    AppDomain.CurrentDomain.GetAssemblies()
                             .FirstOrDefault(
                                 a => string.Equals(a.GetName().Name, "Connecter.IPC.Api", StringComparison.OrdinalIgnoreCase));
                if (apiDll == null)
                {
                    Log.Error("Error while trying to find Connecter.IPC.Api.dll");
                    // The task still completes normally here, so callers see no error and mHost
                    // stays null.
                    return;
                }

                ApiDllFullPath = apiDll.Location;

                var baseAddress = "net.pipe://localhost/sybelio/connecteripcapi";
                // The host wraps the single mApi instance rather than creating one per call or
                // session.
                mHost = new ServiceHost(mApi, new Uri(baseAddress));

                var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                mHost.AddServiceEndpoint(typeof(IConnecterApi), binding, baseAddress);
                mHost.Open();
            });
        }
    }
}
