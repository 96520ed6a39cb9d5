/*
 * Answers permission queries for the active teamwork workspace by choosing one of two nested
 * implementations once, at construction, from the workspace type, and forwarding every call to it.
 * The serverless variant decides from the active user's rights. The hosted variant looks the
 * string up in a set built from the hosted workspace configuration. Both grant the "None"
 * permission, and both grant the catalogue attributes changer permission whenever the repository
 * color attribute is routed to local storage. Each nested manager raises its own
 * PermissionsChanged, which the outer manager re-raises with itself as sender.
 */
namespace Connecter.Model.Teamwork
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.ComponentModel.Composition;
  using System.Linq;

  using Connecter.Teamwork;

  using sybelio.Diagnostics;
  using sybelio.Linq;

  using Connecter.Teamwork.DataAccess;

  using System.Collections.Immutable;

  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(PermissionsManager))] // taken by ActiveWorkspacePermissionsManager (the one IPermissionsManager export) in a team session
  class PermissionsManager : IPermissionsManager
  {
    /// <summary>
    /// Permission string that every check grants: the serverless manager returns true for it
    /// directly, and the hosted manager adds it to its set.
    /// </summary>
    const string NonePermission = "None";
    /// <summary>
    /// Permission granted even without write rights whenever the color repository attribute is
    /// routed to local storage.
    /// </summary>
    const string CatalogueAttributesChangerPermission = "b8e86f7d-23ba-4b05-8f5e-a26a8ed619c5";
    const string InsufficientPermissionsMessage = "You don't have permissions to perform this action";

    /// <summary>
    /// Chosen once in the constructor; a later change of workspace type does not replace it.
    /// </summary>
    readonly IPermissionsManager mManager;
    public event EventHandler PermissionsChanged;

    public bool HasFullPermissions 
    { 
      get 
      { 
        return mManager.HasFullPermissions;
      } 
    }

    [ImportingConstructor]
    public PermissionsManager(ISettingsManager settingsManager, ITeamworkModuleState teamworkModuleState)
    {
      // Only the Teamwork workspace type takes the serverless manager; every other type goes to
      // the hosted branch, which reads the hosted workspace configuration in its constructor.
      if (settingsManager.ActiveWorkspace.WorkspaceType == WorkspaceType.Teamwork)
        mManager = new ServerlessTeamworkWorkspacePermissionsManager(teamworkModuleState);
      else
        mManager = new HostedTeamworkWorkspacePermissionsManager(teamworkModuleState);

      // Relays the inner manager's event, so subscribers of this shared instance see changes with
      // this object as sender.
      mManager.PermissionsChanged += (o, e) => { RaisePermissionsChanged(); };
    }

    public bool HasPermissionsFor(string permissions)
    {
      return mManager.HasPermissionsFor(permissions);
    }

    public void VerifyPermissions(string permissions)
    {
      mManager.VerifyPermissions(permissions);
    }

    private void RaisePermissionsChanged()
    {
      // Copying the delegate first means a handler removed on another thread between the null
      // check and the call cannot cause a null reference.
      var handler = PermissionsChanged;
      if (handler != null)
        handler(this, EventArgs.Empty);
    }

    /// <summary>
    /// Grants general permissions only when the active user's rights are ReadWrite.
    /// </summary>
    private class ServerlessTeamworkWorkspacePermissionsManager : IPermissionsManager
    {
      readonly IServerlessTeamworkWorkspaceUser mWorkspaceUser;
      readonly ITeamworkModuleState mTeamworkModuleState;

      public event EventHandler PermissionsChanged;

      public bool HasFullPermissions
      {
        get
        {
          // Casts the active user on each call instead of using the cached field, so the result
          // follows whichever user the module state holds now.
          return ((IServerlessTeamworkWorkspaceUser)mTeamworkModuleState.ActiveUser).UserRights == TeamworkWorkspaceUserRights.ReadWrite;
        }
      }

      public ServerlessTeamworkWorkspacePermissionsManager(ITeamworkModuleState teamworkModuleState)
      {
        mTeamworkModuleState = teamworkModuleState;
        // Kept only to subscribe to its PropertyChanged; the cast throws if the active user is not
        // a serverless workspace user.
        mWorkspaceUser = (IServerlessTeamworkWorkspaceUser)teamworkModuleState.ActiveUser;
        mWorkspaceUser.PropertyChanged += OnUserPropertyChangedEventHandler;
        // The route is the module state's property, not the user's.
        mTeamworkModuleState.PropertyChanged += OnUserPropertyChangedEventHandler;
      }

      public bool HasPermissionsFor(string permissions)
      {
        if (permissions == NonePermission)
          return true;

        // Example: with color routed Local, a user without ReadWrite passes for this permission
        // and for None, but fails for any other string.
        if(string.Equals(permissions, CatalogueAttributesChangerPermission) 
          && mTeamworkModuleState.RepositoryAttributesRoute.GetDestinationFor(RepositoryAttributeKeys.Color) == AttributesDestination.Local)
          return true;

        return ((IServerlessTeamworkWorkspaceUser)mTeamworkModuleState.ActiveUser).UserRights == TeamworkWorkspaceUserRights.ReadWrite;
      }

      public void VerifyPermissions(string permissions)
      {
        if (!HasPermissionsFor(permissions))
          throw new InsufficientPermissionsWorkspaceAccessException(InsufficientPermissionsMessage);
      }

      private void RaisePermissionsChanged()
      {
        var handler = PermissionsChanged;
        if (handler != null)
          handler(this, EventArgs.Empty);
      }

      private void OnUserPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
      {
        // Both rights changes and route changes can flip the result of HasPermissionsFor, so
        // either one raises PermissionsChanged; other property names are ignored.
        if (e.PropertyName == "UserRights"
            || e.PropertyName == "RepositoryAttributesRoute")
          RaisePermissionsChanged();
      }
    }

    /// <summary>
    /// Builds the granted permissions as an immutable set and picks a strategy once: full ReadWrite
    /// access answers true to everything, and any other level uses a set lookup.
    /// </summary>
    private class HostedTeamworkWorkspacePermissionsManager : IPermissionsManager
    {
      readonly ITeamworkModuleState mTeamworkModuleState;
      /// <summary>
      /// Replaced, never mutated, on route changes, so readers that take no lock see either the old
      /// set or the new one.
      /// </summary>
      ImmutableHashSet<string> mPermissions;
      readonly Func<string, bool> mStrategy;
      public event EventHandler PermissionsChanged;
      readonly object mLock = new object();

      public bool HasFullPermissions
      {
        get
        {
          return mTeamworkModuleState.HostedWorkspaceConfiguration.Permissions == WorkspaceAccessPermissions.ReadWrite;
        }
      }

      public HostedTeamworkWorkspacePermissionsManager(ITeamworkModuleState teamworkModuleState)
      {
        mTeamworkModuleState = teamworkModuleState;
        mPermissions = ImmutableHashSet<string>.Empty;
        // With full access it returns before subscribing to property changes, so in this mode
        // route changes never raise PermissionsChanged.
        if (mTeamworkModuleState.HostedWorkspaceConfiguration.Permissions == WorkspaceAccessPermissions.ReadWrite)
        {
          mStrategy = ReturnTrue_Strategy;
          return;
        }

        mTeamworkModuleState.PropertyChanged += TeamworkSettingsPropertyChangedEventHandler;

        // Only the Custom level seeds the set; other levels below ReadWrite start empty and so
        // pass just None and, possibly, the catalogue permission.
        if (mTeamworkModuleState.HostedWorkspaceConfiguration.Permissions == WorkspaceAccessPermissions.Custom)
          mPermissions = mTeamworkModuleState.HostedWorkspaceConfiguration.CustomPermissions.ToImmutableHashSet();

        if (mTeamworkModuleState.RepositoryAttributesRoute.GetDestinationFor(RepositoryAttributeKeys.Color) == AttributesDestination.Local)
          mPermissions = mPermissions.Add(CatalogueAttributesChangerPermission);

        // Example: Custom {"A"} with color routed Local gives {A, catalogue permission, None}, so
        // "A" passes and "B" fails.
        mStrategy = HashSetCheck_Strategy;
        mPermissions = mPermissions.Add(NonePermission);//To check the None default
      }

      public bool HasPermissionsFor(string permissions)
      {
        return mStrategy(permissions);
      }

      public void VerifyPermissions(string permissions)
      {
        if (!HasPermissionsFor(permissions))
          throw new InsufficientPermissionsWorkspaceAccessException(InsufficientPermissionsMessage);
      }

      private bool ReturnTrue_Strategy(string permissions)
      {
        return true;
      }

      private bool HashSetCheck_Strategy(string permissions)
      {
        return mPermissions.Contains(permissions);
      }

      private void RaisePolicyChanged()
      {
        var handler = PermissionsChanged;
        if (handler != null)
          handler(this, EventArgs.Empty);
      }

      private void TeamworkSettingsPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
      {
        if (e.PropertyName == "RepositoryAttributesRoute")
        {
          // The lock serialises concurrent route changes, so two read-and-replace steps on the set
          // cannot overwrite each other's result.
          lock (mLock)
          {
            var destination = mTeamworkModuleState.RepositoryAttributesRoute.GetDestinationFor(RepositoryAttributeKeys.Color);
            // Leaving local routing removes the catalogue permission only if the custom
            // permissions do not grant it explicitly; continuing the example, switching to Shared
            // gives {A, None}.
            if (destination == AttributesDestination.Local)
              mPermissions = mPermissions.Add(CatalogueAttributesChangerPermission);
            else if (!mTeamworkModuleState.HostedWorkspaceConfiguration.CustomPermissions.Contains(
                                                                             CatalogueAttributesChangerPermission))
              mPermissions = mPermissions.Remove(CatalogueAttributesChangerPermission);
          }
          // Raised outside the lock and on every route change, even when the set ends up
          // unchanged.
          RaisePolicyChanged();
        }
      }
    }
  }
}
