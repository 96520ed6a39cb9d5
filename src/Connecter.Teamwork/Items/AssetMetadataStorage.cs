/*
 * Stores per-file asset metadata in a PostgreSQL table reached through the active hosted
 * workspace's connection string, with one row per encoded full path. Every public method first
 * takes a single async lock, then runs its query through OnDatabaseContext, which opens a fresh
 * context, initializes it for the access mode, runs the delegate and saves only for ReadWrite.
 * Reads either project a few columns or load whole rows that CreateMetadataFromEntity turns back
 * into model objects. StoreAsync inserts a row for a new path or overwrites the existing one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model.Items;
using Connecter.Teamwork.DataAccess;
using Connecter.Threading;

namespace Connecter.Teamwork.Items
{
    /// <summary>
    /// The shared creation policy gives one instance per composition container, so every caller of
    /// that container goes through the same lock.
    /// </summary>
    [Export(typeof(IAssetMetadataStorage))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class AssetMetadataStorage : IAssetMetadataStorage
    {
        private readonly IHostedTeamworkWorkspace mWorkspace;
        /// <summary>
        /// Held for the whole of each public method, so database calls and the entity-to-model
        /// conversion never overlap.
        /// </summary>
        private readonly AsyncLock mAsyncLock = new AsyncLock();

        [ImportingConstructor]
        public AssetMetadataStorage(ITeamworkModuleState teamworkModuleState)
        {
            // The workspace is read once here; later calls keep using this workspace's connection
            // string.
            this.mWorkspace = teamworkModuleState.ActiveWorkspace as IHostedTeamworkWorkspace;
        }

        public async Task<bool> HasStoredMetadataAsync()
        {
            using (await mAsyncLock.AcquireLockAsync().ConfigureAwait(false))
            {
                return OnDatabaseContext(DatabaseAccessMode.Read, ctx => ctx.MetadataEntities.Any());
            }
        }

        public async Task<string> GetThumbnailLocationAsync(Connecter.IO.FilePath filePath)
        {
            string result = null;
            using (await mAsyncLock.AcquireLockAsync().ConfigureAwait(false))
            {
                OnDatabaseContext(DatabaseAccessMode.Read, ctx =>
                {
                    // Only ThumbnailLocation is projected, so the JSON Data column is not loaded;
                    // result stays null when no row has this path.
                    var entry = ctx.MetadataEntities.Where(e => e.FullPath == filePath.FullPathEnc).Select(e => new { ThumbnailLocation = e.ThumbnailLocation }).FirstOrDefault();
                    if (entry != null)
                    {
                        result = entry.ThumbnailLocation;
                    }
                });

                return result;
            }
        }

        public async Task<Connecter.Model.Items.GetMetadataTimestampResult> GetTimestampAsync(Connecter.IO.FilePath filePath)
        {
            Connecter.Model.Items.GetMetadataTimestampResult result = null;
            using (await mAsyncLock.AcquireLockAsync().ConfigureAwait(false))
            {
                OnDatabaseContext(DatabaseAccessMode.Read, ctx =>
                {
                    // The stored tick counts written by StoreAsync are turned back into dates
                    // through ToDateTime.
                    var entry = ctx.MetadataEntities.Where(e => e.FullPath == filePath.FullPathEnc).Select(e => new { FileSize = e.FileSize, DateCreated = e.DateCreated, DateModified = e.DateModified, ThumbnailLocation = e.ThumbnailLocation }).FirstOrDefault();
                    if (entry != null)
                    {
                        result = new Connecter.Model.Items.GetMetadataTimestampResult(
                            new Connecter.Model.Items.AssetMetadataTimestamp(entry.FileSize, entry.DateCreated.ToDateTime(), entry.DateModified.ToDateTime()),
                            entry.ThumbnailLocation);
                    }
                    else
                    {
                        // A missing row yields Empty() rather than null, so callers always get an
                        // object back.
                        result = Connecter.Model.Items.GetMetadataTimestampResult.Empty();
                    }
                });

                return result;
            }
        }

        public async Task<Connecter.Model.Items.AssetMetadataData> GetAssetMetadataAsync(Connecter.IO.FilePath filePath, CancellationToken cancellation)
        {
            // The token only affects waiting for the lock and the check below; the query itself is
            // not cancellable.
            using (await mAsyncLock.AcquireLockAsync(cancellation).ConfigureAwait(false))
            {
                var metadataEntity = OnDatabaseContext(DatabaseAccessMode.Read,
                    ctx => ctx.MetadataEntities.Where(e => e.FullPath == filePath.FullPathEnc).FirstOrDefault());

                if (metadataEntity == null)
                {
                    return null;
                }

                // Checked after the read, so a cancellation that arrived during the query skips
                // the JSON deserialization.
                cancellation.ThrowIfCancellationRequested();
                return CreateMetadataFromEntity(metadataEntity);
            }
        }

        /// <summary>
        /// With the default fromID of -1 every row is returned and no ordering is applied. With
        /// fromID 0 or more, rows are ordered by ID and start at fromID, capped when
        /// maxResultsCount is above 0. For example, fromID 10 with maxResultsCount 5 over IDs 10
        /// through 20 returns IDs 10 to 14, and the caller can page on from the last ID plus one.
        /// </summary>
        public async Task<IEnumerable<Connecter.Model.Items.AssetMetadataData>> GetAssetMetadataAsync(long fromID = -1, int maxResultsCount = 0)
        {
            using (await mAsyncLock.AcquireLockAsync().ConfigureAwait(false))
            {
                IEnumerable<MetadataEntity> metadataEntities;
                if (fromID > -1)
                {
                    metadataEntities = OnDatabaseContext(
                        DatabaseAccessMode.Read,
                        ctx =>
                        {
                            IQueryable<MetadataEntity> resultQuery = ctx.MetadataEntities.OrderBy(e => e.ID).Where(e => e.ID >= fromID);
                            if (maxResultsCount > 0)
                            {
                                resultQuery = resultQuery.Take(maxResultsCount);
                            }

                            // Materialized while the context is still open, since the context is
                            // disposed when the delegate returns.
                            return resultQuery.ToArray();
                        });

                }
                else
                {
                    metadataEntities = OnDatabaseContext(DatabaseAccessMode.Read, ctx => ctx.MetadataEntities.ToArray());
                }

                // Deserialization happens after the context is closed but still under the lock.
                return metadataEntities.Select(CreateMetadataFromEntity).ToArray();
            }
        }

        public async Task<Connecter.Model.Items.AssetMetadataData> StoreAsync(Connecter.IO.FilePath filePath, Connecter.Model.Items.AssetMetadataTimestamp timestamp, Connecter.Model.Items.AssetMetadata metadata)
        {
            MetadataEntity metadataEntity = null;
            using (await mAsyncLock.AcquireLockAsync().ConfigureAwait(false))
            {
                OnDatabaseContext(DatabaseAccessMode.ReadWrite, ctx =>
                {
                    metadataEntity = ctx.MetadataEntities.Where(e => e.FullPath == filePath.FullPathEnc).FirstOrDefault();

                    if (metadataEntity == null)
                    {
                        metadataEntity = new MetadataEntity(
                            filePath.FullPathEnc,
                            metadata.Type,
                            timestamp.FileSize,
                            timestamp.DateCreated.Ticks,
                            timestamp.DateModified.Ticks,
                            Connecter.JSONSerializer.Instance.SerializeToString(metadata),
                            metadata.ThumbnailLocation);

                        // New rows carry the path, type, size, tick dates, JSON and thumbnail
                        // location.
                        ctx.MetadataEntities.Add(metadataEntity);
                    }
                    else
                    {
                        // An existing row keeps its path and Type; every other stored column is
                        // overwritten with the new values.
                        metadataEntity.FileSize = timestamp.FileSize;
                        metadataEntity.DateCreated = timestamp.DateCreated.Ticks;
                        metadataEntity.DateModified = timestamp.DateModified.Ticks;
                        metadataEntity.ThumbnailLocation = metadata.ThumbnailLocation;
                        metadataEntity.Data = Connecter.JSONSerializer.Instance.SerializeToString(metadata);
                        ctx.DetectChanges();
                    }
                });

                // Built after OnDatabaseContext has saved the changes, and returns the caller's
                // metadata object rather than re-reading the JSON.
                return new Connecter.Model.Items.AssetMetadataData(metadataEntity.ID, filePath, metadataEntity.GetTimestamp(), metadata);
            }
        }

        private Connecter.Model.Items.AssetMetadataData CreateMetadataFromEntity(MetadataEntity metadataEntity)
        {
            var metadata = Connecter.JSONSerializer.Instance.DeserializeFromString<Connecter.Model.Items.AssetMetadata>(metadataEntity.Data);
            // The ThumbnailLocation column replaces whatever the JSON held, so the column is what
            // readers see.
            metadata.ThumbnailLocation = metadataEntity.ThumbnailLocation;

            return new Connecter.Model.Items.AssetMetadataData(
                metadataEntity.ID,
                StringUtil.ToFilePath(metadataEntity.FullPath),
                metadataEntity.GetTimestamp(),
                metadata);
        }

        /// <summary>
        /// Each call uses a new context on a new connection, both disposed on exit; if the delegate
        /// throws, SaveChanges is skipped and nothing is written.
        /// </summary>
        private void OnDatabaseContext(DatabaseAccessMode accessMode, Action<AssetMetadataStorageDatabaseContext> action)
        {
            using (var ctx = new AssetMetadataStorageDatabaseContext(CreateConnection()))
            {
                ctx.Initialize(accessMode);
                action(ctx);

                if (accessMode == DatabaseAccessMode.ReadWrite)
                {
                    ctx.DetectChanges();
                    ctx.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Same flow as the Action overload, but returns the delegate's result, which must be fully
        /// loaded because the context is disposed before the caller uses it.
        /// </summary>
        private T OnDatabaseContext<T>(DatabaseAccessMode accessMode, Func<AssetMetadataStorageDatabaseContext, T> action)
        {
            using (var ctx = new AssetMetadataStorageDatabaseContext(CreateConnection()))
            {
                ctx.Initialize(accessMode);
                T result = action(ctx);

                if (accessMode == DatabaseAccessMode.ReadWrite)
                {
                    ctx.DetectChanges();
                    ctx.SaveChanges();
                }

                return result;
            }
        }

        private Npgsql.NpgsqlConnection CreateConnection()
        {
            // Uses the connection string of the workspace captured in the constructor.
            return new Npgsql.NpgsqlConnection(this.mWorkspace.ConnectionString);
        }
    }
}
