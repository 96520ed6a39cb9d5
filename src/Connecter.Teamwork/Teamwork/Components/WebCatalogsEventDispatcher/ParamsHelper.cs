/*
 * Adds the named parameters used by the Locks SQL to a DbCommand. Each method creates the
 * parameter through the command itself, sets its DbType, gives it a fixed name that matches a
 * placeholder in the SQL text, and appends it. Several methods must be called on the same command
 * before it executes.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher {
    static class ParamsHelper {
        /// <summary>
        /// Carries the caller's application identifier. In LocksDbService it is set only when a
        /// lock is inserted or taken over.
        /// </summary>
        public static void AddLockerIDparam(DbCommand command, string lockerID) {
            var param = command.CreateParameter();
            param.DbType = DbType.String;
            param.ParameterName = "@LockerID";
            param.Value = lockerID;
            command.Parameters.Add(param);
        }

        /// <summary>
        /// Passes the DateTime through without converting it. The lock code compares expiries with
        /// UtcNow, so callers should supply UTC values.
        /// </summary>
        public static void AddExpiresParam(DbCommand command, DateTime expires) {
            var param = command.CreateParameter();
            param.DbType = DbType.DateTime;
            param.ParameterName = "@Expires";
            param.Value = expires;
            command.Parameters.Add(param);
        }

        /// <summary>
        /// Supplies the earlier expiry that the takeover's EXISTS check compares against.
        /// </summary>
        public static void AddLastLockTimeParam(DbCommand command, DateTime lastLockTime) {
            var param = command.CreateParameter();
            param.DbType = DbType.DateTime;
            param.ParameterName = "@LastLockTime";
            param.Value = lastLockTime;
            command.Parameters.Add(param);
        }

        /// <summary>
        /// The lock code matches rows by this value, and the guarded insert allows only one row per
        /// Type.
        /// </summary>
        public static void AddLockTypeParam(DbCommand command, string lockType) {
            var param = command.CreateParameter();
            param.DbType = DbType.String;
            param.ParameterName = "@Type";
            param.Value = lockType;
            command.Parameters.Add(param);
        }

        /// <summary>
        /// Together with Type, LockID identifies the row that renewal and unlocking act on.
        /// </summary>
        public static void AddLockIDParam(DbCommand command, string lockID) {
            var param = command.CreateParameter();
            param.DbType = DbType.String;
            param.ParameterName = "@LockID";
            param.Value = lockID;
            command.Parameters.Add(param);
        }
    }
}
