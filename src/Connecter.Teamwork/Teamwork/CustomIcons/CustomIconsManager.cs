/*
 * Stores custom icon packages in the database of the hosted workspace that is active at each call:
 * it lists icons and installed packages, installs a downloaded package together with its icons,
 * and removes a package along with its icons. Every operation opens and disposes its own database
 * context through CreateContext. After install or uninstall saves its changes, it publishes an
 * in-process message and then starts a workspace command that records the change as a workspace
 * event. That command is not awaited, and its failures are only logged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model;
using Connecter.Teamwork.DataAccess;

namespace Connecter.Teamwork.CustomIcons
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICustomIconsManager))]
    internal class CustomIconsManager : ICustomIconsManager
    {
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly IHostedWorkspaceDbConnectionFactory mConnectionFactory;
        private readonly IHostedTeamworkWorkspace mHostedTeamworkWorkspace;
        private readonly ITeamworkModuleState mTeamworkModuleState;

        [ImportingConstructor]
        public CustomIconsManager(
            ITeamworkModuleState teamworkModuleState,
            IWorkspaceServiceProvider workspaceServiceProvider,
            IHostedWorkspaceDbConnectionFactory connectionFactory)
        {
            // This holds the workspace active when this shared instance is built; contexts are
            // created from the workspace that is active at each call.
            mHostedTeamworkWorkspace = teamworkModuleState.ActiveWorkspace as IHostedTeamworkWorkspace;
            mTeamworkModuleState = teamworkModuleState;
            mConnectionFactory = connectionFactory;
            mWorkspaceServiceProvider = workspaceServiceProvider;
        }

        public async Task<IEnumerable<CustomIconData>> GetAvailableCustomIconsAsync()
        {
            IEnumerable<CustomIconEntity> collection;
            // The list is read inside the using block so the query runs before the context is
            // disposed. The Select afterwards works on that in-memory list and is lazy, so each
            // enumeration builds new CustomIconData objects.
            using (var context = CreateContext(ActiveHostedWorkspace))
            {
                collection = await context.CustomIcons.ToListAsync().ConfigureAwait(false);
            }
            return collection.Select(e => new CustomIconData(e.Guid, e.Name, e.Data, e.Index));
        }

        /// <summary>
        /// Task.Run moves the query onto a thread-pool thread. ToArray makes Version.Parse run
        /// inside that task, so a malformed stored version faults the returned task. The cast is
        /// needed because Task&lt;T&gt; is not covariant and would otherwise be typed as an array.
        /// </summary>
        public Task<IEnumerable<CustomIconsPackage>> GetInstalledPackagesAsync()
            => Task.Run(async () =>
            {
                IEnumerable<CustomItemsPackageEntity> collection;
                using (var context = CreateContext(ActiveHostedWorkspace))
                {
                    collection = await context.IconsPackages.ToListAsync().ConfigureAwait(false);
                }
                return (IEnumerable<CustomIconsPackage>)collection.Select(e => new CustomIconsPackage(e.Guid, Version.Parse(e.Version), e.Name)).ToArray();
            });


        public async Task<IconsPackageInstallResult> InstallPackageAsync(Guid packageGuid)
        {
            // A null package info means the server has no such package, and nothing is downloaded
            // or written.
            var info = await CustomIconsDownloader.DownloadPackageInfoAsync(packageGuid).ConfigureAwait(false);
            if (info == null)
                return IconsPackageInstallResult.PackageNotFound;

            var packageDTO = await CustomIconsDownloader.DownloadPackageAsync(info).ConfigureAwait(false);
            // Versions are stored with three components, so a fourth component is dropped and a
            // missing third one is stored as 0, matching the format parsed back when listing
            // packages.
            var packageVersion = new Version(packageDTO.Version.Major, packageDTO.Version.Minor, Math.Max(packageDTO.Version.Build, 0)).ToString(3);
            CustomIconsDatabaseContext context;
            using (context = CreateContext(ActiveHostedWorkspace))
            {
                // The duplicate check runs after the download, so an already installed package is
                // still downloaded first. Returning here still disposes the context.
                if (await context.IconsPackages.AnyAsync(p => p.Guid == packageDTO.Guid).ConfigureAwait(false))
                    return IconsPackageInstallResult.PackageAlreadyInstalled;

                var packageEntity = new CustomItemsPackageEntity(packageDTO.Guid, packageVersion, packageDTO.Name);
                context.IconsPackages.Add(packageEntity);
                foreach (var icon in packageDTO.Icons)
                {
                    context.CustomIcons.Add(new CustomIconEntity(packageDTO.Guid, icon.Guid, icon.Name, icon.Index, icon.Data));
                }
                // The package row and all of its icon rows go through one SaveChangesAsync call,
                // which Entity Framework runs as a single transaction.
                await context.SaveChangesAsync().ConfigureAwait(false);
            }

            // This call is not awaited, so the method does not wait for subscribers.
            MessageBus.PublishEventAsync(new CustomIconsPackageInstalled());

            // The workspace event is recorded only after the local save succeeds. Success is
            // returned without waiting for it, and a failure here is only logged.
            var storeEventTask = mWorkspaceServiceProvider.StartWorkspaceCommandAsync(cmdCtx =>
            {
                cmdCtx.AddEvent(new CustomIconsPackageInstalledWorkspaceEvent
                {
                    Guid = packageDTO.Guid.ToString(),
                    Name = packageDTO.Name,
                    Version = packageVersion,
                });
                cmdCtx.SaveChanges();
            }).ContinueOnDefaultContext();
            storeEventTask.OnError(ex => sybelio.Diagnostics.Log.Error(ex, "Error while storing event for icon packages installed"));

            return IconsPackageInstallResult.Success;
        }


        public async Task UninstallPackageAsync(Guid packageGuid)
        {
            using (var ctx = CreateContext(ActiveHostedWorkspace))
            {
                // A missing package row does not stop the cleanup. Icons carrying that package
                // Guid are still removed, and the message and event below are still issued.
                var package = await ctx.IconsPackages.FirstOrDefaultAsync(p => p.Guid == packageGuid).ConfigureAwait(false);
                if (package != null)
                {
                    ctx.IconsPackages.Remove(package);
                }
                var items = await ctx.CustomIcons.Where(i => i.PackageGuid == packageGuid).ToListAsync();
                ctx.CustomIcons.RemoveRange(items);
                // Removing the package and removing its icons are saved together in one call.
                await ctx.SaveChangesAsync().ConfigureAwait(false);
            }

            MessageBus.PublishEventAsync(new CustomIconsPackageUninstalled());

            var storeEventTask = mWorkspaceServiceProvider.StartWorkspaceCommandAsync(cmdCtx =>
            {
                cmdCtx.AddEvent(new CustomIconsPackageUninstalledWorkspaceEvent
                {
                    Guid = packageGuid.ToString()
                });
                cmdCtx.SaveChanges();
            }).ContinueOnDefaultContext();
            storeEventTask.OnError(ex => sybelio.Diagnostics.Log.Error(ex, "Error while storing event for icon packages uninstalled"));
        }

        /// <summary>
        /// This reads the active workspace again on each access. If that workspace is not hosted,
        /// the value is null and CreateContext throws when it reads ConnectionString.
        /// </summary>
        private IHostedTeamworkWorkspace ActiveHostedWorkspace
            => mTeamworkModuleState.ActiveWorkspace as IHostedTeamworkWorkspace;

        /// <summary>
        /// Each context gets a new connection from the factory. Callers dispose the context through
        /// using blocks.
        /// </summary>
        private CustomIconsDatabaseContext CreateContext(IHostedTeamworkWorkspace workspace)
            => new CustomIconsDatabaseContext(mConnectionFactory.CreateConnection(workspace.ConnectionString));
    }
}
