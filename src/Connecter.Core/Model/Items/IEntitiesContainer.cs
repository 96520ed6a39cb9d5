/*
 * Generic enumerable store of entities with a loaded flag, a count, and add, remove and clear
 * calls in single and batch forms. Its load, add and remove events all carry a sequence of TEntity
 * as their payload.
 */
using sybelio;
using System.Collections.Generic;

namespace Connecter.Model.Items
{
  public interface IEntitiesContainer<TEntity> : IEnumerable<TEntity>
  {
    bool AreEntitiesLoaded { get; }

    int EntitiesCount { get; }

    event SingleValueArgsEventHandler<IEnumerable<TEntity>> EntitiesLoaded;

    event SingleValueArgsEventHandler<IEnumerable<TEntity>> EntitiesAdded;

    event SingleValueArgsEventHandler<IEnumerable<TEntity>> EntitiesRemoved;

    void Add( TEntity entity );

    void Add( IEnumerable<TEntity> entities );

    void Remove( TEntity entity );

    void Remove( IEnumerable<TEntity> entities );

    void Clear();
  }
}
