/*
 * Keeps the module state's route for the repository color attribute in line with a stored
 * per-component boolean setting, where true means shared attributes and false means local ones.
 * Initialize applies the stored value, or shared when nothing is stored. The same rule is applied
 * again whenever the module state reports a new active workspace. Setting UseSharedRepositoryColor
 * stores the choice and updates the route at once, while reading it inspects the current route
 * rather than the setting.
 */
namespace Connecter.Teamwork
{
  using System;
  using System.ComponentModel.Composition;
  using System.Linq.Expressions;

  using Connecter.Extensibility;
  using Connecter.Model;

  using sybelio.Diagnostics;
  using sybelio.Linq;

  [Export(typeof(IObjectWithSettings))]
  [Export(typeof(IApplicationComponent))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  public class RepositoryAttributesRouteConfigurator : ApplicationComponentBase, IObjectWithSettings
  {
    /// <summary>
    /// Key under which the choice is stored in the component settings provider.
    /// </summary>
    private const ushort UseSharedRepositoryColorSettingKey = 1;

    private readonly ITeamworkModuleState mTeamworkModuleState;
    private readonly IComponentSettingsProvider mSettingsProvider;

    public bool UseSharedRepositoryColor
    {
      get
      {
        // Stays false when reading the route throws, so a failure reads as not shared instead of
        // propagating.
        var useSharedSettings = false;
        try
        {
          var route = mTeamworkModuleState.RepositoryAttributesRoute
                                          .GetDestinationFor(RepositoryAttributeKeys.Color);
          useSharedSettings = route == Connecter.Teamwork.DataAccess.AttributesDestination.Shared;
        }
        catch (Exception e)
        {
          Log.Error(e, "Error while trying to get rout for repository attribute color");
        }

        return useSharedSettings;
      }
      set
      {
        var workspace = mTeamworkModuleState.ActiveWorkspace;
        // Without an active workspace, nothing is stored and the route stays as it is.
        if (workspace == null)
          return;

        try
        {
          mSettingsProvider.SetBoolValue(UseSharedRepositoryColorSettingKey, value);  
        }
        catch (Exception e)
        {
          Log.Error(e, "Error while trying to set " + nameof(UseSharedRepositoryColorSettingKey) + " ");
        }
        
        // Runs even when storing the setting failed, so the route can differ from what is stored.
        UpdateRepositoryAttributesRouteFor(workspace, 
                                           RepositoryAttributeKeys.Color, 
                                           value);
      }
    }

    [ImportingConstructor]
    public RepositoryAttributesRouteConfigurator(
      ITeamworkModuleState teamworkModuleState,
      IComponentSettingsProvider settingsProvider)
    {
      mTeamworkModuleState = teamworkModuleState;
      mSettingsProvider = settingsProvider;
      mTeamworkModuleState.PropertyChanged += OnTeamworkSettingsPropertyChangedEventHandler;
    }

    public override AppComponentInitResult Initialize()
    {
      // Scopes the settings provider to this type's name; this must come before the Exists and
      // TryGetBoolValue calls below.
      mSettingsProvider.Initialize(GetType().Name);

      var workspace = mTeamworkModuleState.ActiveWorkspace;

      if (workspace != null)
      {
        if (mSettingsProvider.Exists(UseSharedRepositoryColorSettingKey))
        {
          var routeToSharedAttributes = mSettingsProvider.TryGetBoolValue(UseSharedRepositoryColorSettingKey);
          UpdateRepositoryAttributesRouteFor(workspace, RepositoryAttributeKeys.Color, routeToSharedAttributes);
        }
        else
        {
          // With no stored value, color defaults to shared.
          UpdateRepositoryAttributesRouteFor(workspace, RepositoryAttributeKeys.Color, true);
        }
      }

      return AppComponentInitResult.Keep;
    }

    private void UpdateRepositoryAttributesRouteFor(ITeamworkWorkspace teamworkWorkspace, 
                                                    int attribute, 
                                                    bool routeToSharedAttributes)
    {
      try
      {//For now only existing attributes are the ones in RepositoryAttributeKeys.Color
        // The route returned by RouteToSharedAttributes or RouteToLocalAttributes is assigned back
        // to the module state rather than changed in place.
        var route = mTeamworkModuleState.RepositoryAttributesRoute;
        if (routeToSharedAttributes)
        {
          mTeamworkModuleState.RepositoryAttributesRoute = route.RouteToSharedAttributes(attribute);
        }
        else
        {
          mTeamworkModuleState.RepositoryAttributesRoute = route.RouteToLocalAttributes(attribute);
        }
      }
      catch (Exception e)
      {
        // Errors are logged and not rethrown, so callers never see a routing failure.
        Log.Error(e, "Error while trying to set route for repository attribute for workspace {0}", teamworkWorkspace);
      }
    }

    void OnTeamworkSettingsPropertyChangedEventHandler(object sender, 
                                                       System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Only a change of ActiveWorkspace applies the route again; the property name is taken from
      // the expression, so it matches the property as declared.
      if (e.PropertyName == ExpressionsUtils.GetPropertyName(() => mTeamworkModuleState.ActiveWorkspace))
      {
        var workspace = mTeamworkModuleState.ActiveWorkspace;
        // Example: with no stored setting the argument is true (shared) without reading a value; a
        // stored false gives local routing.
        if (workspace != null)
          UpdateRepositoryAttributesRouteFor(workspace, 
                                             RepositoryAttributeKeys.Color, 
                                             !mSettingsProvider.Exists(UseSharedRepositoryColorSettingKey) ||
                                             mSettingsProvider.TryGetBoolValue(UseSharedRepositoryColorSettingKey));
      }
    }
  }
}
