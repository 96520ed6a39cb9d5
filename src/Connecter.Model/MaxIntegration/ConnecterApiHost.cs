/*
 * Hosts the IConnecterApi service over a WCF named pipe on the local machine, serving one
 * ConnecterApi built from the items manager. Open returns at once and does its work on a
 * thread-pool task. That task finds the already loaded Connecter.IPC.Api assembly, records its
 * location in ApiDllFullPath, builds an unsecured named-pipe endpoint and opens the host. Failures
 * are logged and not thrown.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using Connecter.IPC.Api;
using sybelio.Diagnostics;

namespace Connecter.Model.MaxIntegration
{
	internal class ConnecterApiHost
	{
		private ServiceHost mHost;
		private readonly IConnecterApi mApi;

		public string ApiDllFullPath { get; private set; }

		public ConnecterApiHost(IItemsManager itemsManager)
		{
			mApi = new ConnecterApi(itemsManager);
			ApiDllFullPath = string.Empty;
		}

		public void Open()
		{		
			Task.Run(() =>
					 {
						 var assembly = AppDomain.CurrentDomain.GetAssemblies()
												 .FirstOrDefault(a => string.Equals(a.GetName().Name, "Connecter.IPC.Api", StringComparison.OrdinalIgnoreCase));
						 if (assembly == null)
						 {
							 Log.Error("Error while trying to find Connecter.IPC.Api.dll");
							 return;
						 }
						 // ApiDllFullPath stays empty until this background step runs, so a caller
						 // that reads it right after Open may not see the path yet.
						 ApiDllFullPath = assembly.Location;
						 var pipeAddress = "net.pipe://localhost/sybelio/connecteripcapi";
						 mHost = new ServiceHost(mApi, new Uri[]
													   {
														   new Uri(pipeAddress)
													   });
						 var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);

						 mHost.AddServiceEndpoint(typeof (IConnecterApi), binding, pipeAddress);

						 try
						 {
							 mHost.Open();
						 }
						 catch (Exception ex)
						 {
							 Log.Error("Error while opening the Connecter API host: " + ex);
							 mHost.Abort();
						 }
					 });
		}
	}
}
