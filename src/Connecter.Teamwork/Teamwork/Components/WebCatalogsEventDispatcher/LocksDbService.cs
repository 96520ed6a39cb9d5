/*
 * Keeps a lease-style lock in a Locks table, keyed by lock Type, so several nodes sharing the
 * workspace database can agree on which of them holds a lock. TryGetLockAsync reads the current
 * expiry for the type. It inserts a row when none is found, takes over the row when its expiry has
 * passed, and fails while the expiry is still in the future. UpdateLockAsync moves the expiry of a
 * held lock forward, and UnlockResource deletes the row. Each public method opens its own
 * connection for the workspace and disposes it before returning.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher {
    internal class LocksDbService {
        private readonly IHostedTeamworkWorkspace mWorkspace;
        private readonly Connecter.Teamwork.DataAccess.IHostedWorkspaceDbConnectionFactory mConnectionFactory;

        public LocksDbService(Connecter.Teamwork.DataAccess.IHostedWorkspaceDbConnectionFactory connectionFactory, IHostedTeamworkWorkspace workspace) {
            mConnectionFactory = connectionFactory;
            mWorkspace = workspace;
        }

        /// <summary>
        /// Extends a lock by writing a caller-supplied expiry to the row that matches both Type and
        /// LockID. It matches on LockID, not LockerID. It returns false when no such row exists,
        /// for example after the row was deleted or was taken over under a different LockID.
        /// </summary>
        public async Task<bool> UpdateLockAsync(string lockType, string lockID, DateTime expires) {
            using (var conn = mConnectionFactory.CreateConnection(mWorkspace)){
                conn.Open();
                using (var command = conn.CreateCommand()){
                    command.CommandText = "UPDATE Locks SET Expires=@Expires WHERE Type=@Type AND LockID=@LockID";
                    command.CommandType = CommandType.Text;
                    ParamsHelper.AddLockTypeParam(command, lockType);
                    ParamsHelper.AddLockIDParam(command, lockID);
                    ParamsHelper.AddExpiresParam(command, expires);
                    var rowsAffected = await command.ExecuteNonQueryAsync().ConfigureAwait(false);
                    return rowsAffected != 0;
                }
            }
        }

        /// <summary>
        /// Deletes the row only when both Type and LockID match, so a row taken over under another
        /// LockID is left in place. Deleting nothing raises no error here. This method runs
        /// synchronously, unlike the other public methods.
        /// </summary>
        public void UnlockResource(string lockType, string lockID) {

            using (var conn = mConnectionFactory.CreateConnection(mWorkspace)) {
                conn.Open();
                using (var command = conn.CreateCommand()) {
                    command.CommandText = "DELETE FROM Locks WHERE Type=@Type AND LockID=@LockID";
                    command.CommandType = CommandType.Text;
                    ParamsHelper.AddLockTypeParam(command, lockType);
                    ParamsHelper.AddLockIDParam(command, lockID);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The argument order here is lockID, then lockType, which is the reverse of
        /// UpdateLockAsync and UnlockResource.
        /// </summary>
        public async Task<bool> TryGetLockAsync(string lockID, string lockType, string applicationGuid) {
            using (var conn = mConnectionFactory.CreateConnection(mWorkspace)) {
                await conn.OpenAsync().ConfigureAwait(false);
                // The expiry is looked up by Type alone, so any unexpired row of that type blocks
                // the caller, whatever its LockID.
                var expire = await GetLockExpirationTimeAsync(conn, lockType).ConfigureAwait(false);
                if (expire != null) {
                    // Expiries are compared with UtcNow, so stored values must be UTC. For
                    // example, a row expiring at 12:00:10 checked at 12:00:05 returns false
                    // without writing anything.
                    if (expire > DateTime.UtcNow)
                        return false;

                    // The expiry just read is passed along, so the takeover succeeds only if no
                    // one renewed or took the row in between.
                    return await TryUpdateLockAsync(conn, (DateTime)expire, lockID, lockType, applicationGuid).ConfigureAwait(false);
                }
                // This branch is reached when there is no row, or when a row's Expires is not a
                // DateTime. In the second case the guarded insert adds nothing and the result is
                // false.
                return await TryInsertLockAsync(conn, lockID, lockType, applicationGuid).ConfigureAwait(false);
            }


        }

        /// <summary>
        /// Reads only the first returned row for the type. It returns null when there is no row or
        /// the column value is not a DateTime, such as DBNull.
        /// </summary>
        private async Task<DateTime?> GetLockExpirationTimeAsync(DbConnection conn, string lockType) {
            using (var command = conn.CreateCommand()) {
                command.CommandText = "SELECT Expires FROM Locks WHERE Type = @Type";
                command.CommandType = CommandType.Text;
                ParamsHelper.AddLockTypeParam(command, lockType);
                object result = null;
                using (var reader = await command.ExecuteReaderAsync().ConfigureAwait(false)){
                    if (reader.HasRows){
                        await reader.ReadAsync().ConfigureAwait(false);
                        result = reader["Expires"];
                    }
                }

                if ((result != null) && (result is DateTime))
                    return (DateTime)result;

                return null;
            }

        }

        /// <summary>
        /// Takes a lock for a type that has no row yet. The existence check and the insert are one
        /// statement, so a node that saw no row earlier still adds nothing if a row of that Type
        /// has appeared since. The expiry is now plus LOCK_PERIOD; for example, 12:00:00 gives
        /// 12:00:20.
        /// </summary>
        private async Task<bool> TryInsertLockAsync(DbConnection conn, string lockID, string lockType, string applicationGuid) {
            using (var command = conn.CreateCommand()) {

                //валидный expires будет жить мьютекс, пока не истечет, после можно обновить таблицу, с тем, чтобы в нее вошли другие ноды
                var expires = DateTime.UtcNow.Add(LockerSettings.LOCK_PERIOD);

                // Пытаемся поставить лок
                command.CommandText = "INSERT INTO Locks(LockID, Type, LockerID, Expires) SELECT @LockID, @Type, @LockerID, @Expires WHERE NOT EXISTS(SELECT 1 FROM Locks WHERE Type=@Type)";
                ParamsHelper.AddLockTypeParam(command, lockType);
                ParamsHelper.AddLockIDParam(command, lockID);
                ParamsHelper.AddExpiresParam(command, expires);
                ParamsHelper.AddLockerIDparam(command, applicationGuid);

                command.CommandType = CommandType.Text;
                var rowsAffected = await command.ExecuteNonQueryAsync().ConfigureAwait(false);
                return rowsAffected > 0;
            }
        }

        /// <summary>
        /// Takes over an expired row as a compare-and-set. The EXISTS clause requires Expires to
        /// still equal the value read earlier. If another node renewed or took the row since, zero
        /// rows change and the result is false. On success it rewrites LockerID, LockID and
        /// Expires, and writes Type back to the same value.
        /// </summary>
        private async Task<bool> TryUpdateLockAsync(DbConnection conn, DateTime lastLockTime, string lockID, string lockType, string mApplicatonGuid) {
            using (var command = conn.CreateCommand()) {

                //валидный expires будет жить мьютекс, пока не истечет, после можно обновить таблицу, с тем, чтобы в нее вошли другие ноды
                var expires = DateTime.UtcNow.Add(LockerSettings.LOCK_PERIOD);

                // Пытаемся захватить лок
                command.CommandText = "UPDATE Locks SET LockerID=@LockerID, Expires=@Expires, Type=@Type, LockID=@LockID WHERE Type=@Type AND EXISTS(SELECT 1 FROM Locks WHERE Type=@Type AND Expires=@LastLockTime)";
                command.CommandType = CommandType.Text;
                ParamsHelper.AddLockTypeParam(command, lockType);
                ParamsHelper.AddLockIDParam(command, lockID);
                ParamsHelper.AddExpiresParam(command, expires);
                ParamsHelper.AddLockerIDparam(command, mApplicatonGuid);
                ParamsHelper.AddLastLockTimeParam(command, lastLockTime);
                var rowsAffected = await command.ExecuteNonQueryAsync().ConfigureAwait(false);
                return rowsAffected > 0;
            }
        }

    }
}
