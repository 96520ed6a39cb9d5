/*
 * A shared MEF part that holds the user's root repositories and keeps them current from
 * message-bus domain events. The initial load happens once, single additions arrive one at a time,
 * and removals are applied only when the event marks them as user roots. Each change runs under
 * the base write lock. The matching event fires inside that lock after the collection has changed,
 * so handlers see the updated contents while other writers are blocked. The base CollectionChanged
 * event also fires for each change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Model.BusinessObjects;
using sybelio;
using sybelio.Collections;

namespace Connecter.Model.Repositories {
[Export(typeof(IRootRepositoriesContainer))]
[PartCreationPolicy(CreationPolicy.Shared)]
public class RootRepositoriesContainer : ObjectsContainerBase<IRepository>, IRootRepositoriesContainer {
    #region Events
    public event SingleValueArgsEventHandler<IEnumerable<IRepository>> RootRepositoriesLoaded;
    public event SingleValueArgsEventHandler<IEnumerable<IRepository>> RootRepositoriesAdded;
    public event SingleValueArgsEventHandler<IEnumerable<IRepository>> RootRepositoriesRemoved;
    #endregion
    #region Attributes
    public Boolean AreRootRepositoriesLoaded { get; private set; }
    #endregion
    #region Construction
    public RootRepositoriesContainer() {
        // The one-time registration, together with the AreRootRepositoriesLoaded check in the
        // handler, keeps LoadRootRepositories from running twice, which would throw.
        MessageBus.RegisterEventHandler<RootRepositoriesLoaded>(OnRootRepositoriesLoadedDomainEventHandler, EventRegistrationOptions.OneTime);
        MessageBus.RegisterEventHandler<RootRepositoryAdded>(OnRootRepositoryAddedDomainEventHandler);
        MessageBus.RegisterEventHandler<RepositoriesRemoved>(OnRepositoriesRemovedDomainEventHandler);
    }
    #endregion
    #region Privates
    private void LoadRootRepositories(IEnumerable<IRepository> repositories) {
        // AddRange takes the write lock again inside this DoWrite; this works only because the
        // base lock allows recursion.
        DoWrite(() => {
            if(AreRootRepositoriesLoaded)
                throw new InvalidOperationException("RepositoriesContainer is already initialized");

            AddRange(repositories);

            AreRootRepositoriesLoaded = true;
            // The sequence is enumerated twice, once by AddRange and once by ToArray, so a lazy
            // source is evaluated twice. Handlers receive a fixed array.
            RaiseRootRepositoriesLoaded(repositories.ToArray());
        });
    }

    private void AddRootRepository(IRepository repository) {
        DoWrite(() => {
            Add(repository);
            RaiseRootRepositoriesAdded(new[] {repository});
        });
    }

    private void RemoveRootRepositories(IEnumerable<IRepository> repositories) {
        DoWrite(() => {
            RemoveRange(repositories);
            // The event lists every repository that was asked for, including any that were not in
            // the container and so were not removed.
            RaiseRootRepositoriesRemoed(repositories);
        });
    }

    private void RaiseRootRepositoriesLoaded(IEnumerable<IRepository> repositories) {
        RootRepositoriesLoaded?.Invoke(this, new SingleValueEventArgs<IEnumerable<IRepository>>(repositories));
    }

    private void RaiseRootRepositoriesAdded(IEnumerable<IRepository> repositories) {
        RootRepositoriesAdded?.Invoke(this, new SingleValueEventArgs<IEnumerable<IRepository>>(repositories));
    }

    private void RaiseRootRepositoriesRemoed(IEnumerable<IRepository> repositories) {
        RootRepositoriesRemoved?.Invoke(this, new SingleValueEventArgs<IEnumerable<IRepository>>(repositories));
    }

    private void OnRootRepositoriesLoadedDomainEventHandler(RootRepositoriesLoaded evnt) {
        // A second load event is ignored here instead of reaching the exception in
        // LoadRootRepositories.
        if(AreRootRepositoriesLoaded)
            return;

        LoadRootRepositories(evnt.RootRepositories);
    }

    private void OnRootRepositoryAddedDomainEventHandler(RootRepositoryAdded evnt) {
        AddRootRepository(evnt.Repository);
    }

    private void OnRepositoriesRemovedDomainEventHandler(RepositoriesRemoved evnt) {
        // Removals of repositories that are not user roots do not affect this container.
        if(!evnt.WereUserRoots)
            return;

        RemoveRootRepositories(evnt.Repositories);
    }
    #endregion
}
}
