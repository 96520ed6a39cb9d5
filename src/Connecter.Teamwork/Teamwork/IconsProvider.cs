/*
 * Resolves icon geometries by ID, trying the application's resources first and then a registry of
 * custom icons loaded from the icons manager. The registry is an immutable dictionary replaced
 * whole on each reload, so readers never see a half-built set. Reloads run at Initialize and on
 * each package install or uninstall message.
 */
using Connecter.Extensibility;
using Connecter.Model;
using Connecter.Teamwork.CustomIcons;
using sybelio.Diagnostics;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;

namespace Connecter.Teamwork
{
	/// <summary>
	/// Provides appropriate Teamwork module icons.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IApplicationComponent))]
	[Export(typeof(IIconsProvider))]
	internal class IconsProvider : ApplicationComponentBase, IIconsProvider
	{
		private readonly ITeamworkModuleState mTeamworkModuleState;
		private readonly ICustomIconsManager mCustomIconsManager;
		private readonly IApplicationResourcesProvider mAppResourcesProvider;
		/// <summary>
		/// Keyed by the icon Guid as a string; stays empty until a reload completes.
		/// </summary>
		private ImmutableDictionary<string, IconData> mCustomIconsRegistry;
		private Geometry mDefaultTagIcon;
		
		public Geometry DefaultTagIcon
		{
			get
			{
				// A null result is not cached, so a missing resource is looked up again on each
				// read.
				if (this.mDefaultTagIcon == null)
				{
					this.mDefaultTagIcon = this.mAppResourcesProvider.TryGetIconByID("DefaultTagIconGeometry");
				}

				return this.mDefaultTagIcon;
			}
		}

		public IEnumerable<IconData> CustomIcons
		{
			get
			{
				// Copied into an array so callers hold a snapshot of the registry as it was when
				// read.
				return this.mCustomIconsRegistry.Select(kvp => kvp.Value).ToArray();
			}
		}

		[ImportingConstructor]
		public IconsProvider(ITeamworkModuleState teamworkModuleState, ICustomIconsManager customIconsManager, IApplicationResourcesProvider appResourcesProvider)
		{
			this.mTeamworkModuleState = teamworkModuleState;
			this.mCustomIconsManager = customIconsManager;
			this.mAppResourcesProvider = appResourcesProvider;
			this.mCustomIconsRegistry = ImmutableDictionary<string, IconData>.Empty;

			MessageBus.RegisterEventHandler<CustomIconsPackageInstalled>(this.OnCustomIconsPackageInstalledDomainEventHandler);
			MessageBus.RegisterEventHandler<CustomIconsPackageUninstalled>(this.OnCustomIconsPackageUninstalledDomainEventHandler);
		}

		public override AppComponentInitResult Initialize()
		{
			// Icons of packages installed in an earlier session are loaded here; the handlers
			// above only follow later installs and uninstalls.
			this.ReloadCustomIconsAsync(loadingNew: true);
			return AppComponentInitResult.Keep;
		}
		
		/// <summary>
		/// Gets the Teamwork icon geometry associated with a specified ID.
		/// </summary>
		/// <param name="iconID">The identifier for the icon geometry</param>
		/// <returns>An icon <see cref="Geometry"/> associated with the specified ID or null if no associated icon could be found.</returns>
		public Geometry TryGetIconByID(string iconID)
		{
			Geometry iconGeometry = this.mAppResourcesProvider.TryGetIconByID(iconID);
			if (iconGeometry == null)
			{
				IconData iconData = null;
				if (this.mCustomIconsRegistry.TryGetValue(iconID, out iconData))
				{
					iconGeometry = iconData.Geometry;
				}
			}

			return iconGeometry;
		}

		private async Task ReloadCustomIconsAsync(bool loadingNew)
		{
			// Any exception, such as one from the manager call, is swallowed, leaving the previous
			// registry in place and publishing nothing.
			try
			{
				// After ConfigureAwait(false) the registry is written from whichever thread
				// completes the await.
				var customIconDatas = await this.mCustomIconsManager.GetAvailableCustomIconsAsync().ConfigureAwait(false);
				this.mCustomIconsRegistry = customIconDatas
					.Select(iconData =>
					{
						Geometry icongeometry = null;
						try
						{
							// A bad Data string is logged and left null, and the Where below drops
							// it, so one broken icon does not block the others.
							icongeometry = Geometry.Parse(iconData.Data);
						}
						catch (Exception ex)
						{
							Log.Error(ex, "Error while parsing custom icon with ID {0}", iconData.Guid);
						}

						return new IconData(iconData.Guid.ToString(), iconData.Index, icongeometry);
					})
					.Where(d => d.Geometry != null)
					.ToImmutableDictionary<IconData, string>(i => i.ID);

				// After an install nothing is announced if no icon parsed; after an uninstall
				// IconsUnloaded is sent whether or not icons remain.
				if (this.mCustomIconsRegistry.Count > 0 && loadingNew)
				{
					MessageBus.PublishEvent(new NewIconsLoaded());
				}

				if (!loadingNew)
				{
					MessageBus.PublishEvent(new IconsUnloaded());
				}
			}
			catch (Exception)
			{
			}
		}

		private void OnCustomIconsPackageInstalledDomainEventHandler(CustomIconsPackageInstalled evnt)
		{
			// Not awaited; the handler returns before the reload finishes.
			this.ReloadCustomIconsAsync(loadingNew: true);
		}

		private void OnCustomIconsPackageUninstalledDomainEventHandler(CustomIconsPackageUninstalled evnt)
		{
			this.ReloadCustomIconsAsync(loadingNew: false);
		}
	}
}
