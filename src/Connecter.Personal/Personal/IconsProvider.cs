/*
 * A single shared icon source that forwards icon-ID lookups to the application resources provider,
 * caches only the default tag icon, and reports no custom icons.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Media;

namespace Connecter.Personal
{
  [Export(typeof(IIconsProvider))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  class IconsProvider : IIconsProvider
  {
    private readonly IApplicationResourcesProvider mAppResourcesProvider;

    private Geometry mDefaultTagIcon;

    [ImportingConstructor]
    public IconsProvider(IApplicationResourcesProvider appResourcesProvider)
    {
      mAppResourcesProvider = appResourcesProvider;
    }

    public Geometry DefaultTagIcon
    {
      get
      {
        // The first read with a result caches it, but a null result is not cached, so a missing
        // resource is looked up again on every read; concurrent first reads may each perform the
        // lookup.
        if (mDefaultTagIcon == null)
          mDefaultTagIcon = mAppResourcesProvider.TryGetIconByID("DefaultTagIconGeometry");

        return mDefaultTagIcon;
      }
    }

    /// <summary>
    /// No caching here, so each call goes to the resources provider.
    /// </summary>
    public Geometry TryGetIconByID(string iconID)
    {
      return mAppResourcesProvider.TryGetIconByID(iconID);
    }

    public IEnumerable<IconData> CustomIcons => Enumerable.Empty<IconData>();
  }
}
