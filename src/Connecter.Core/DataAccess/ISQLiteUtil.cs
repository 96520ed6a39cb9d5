/*
 * Declares generic SQLite data helpers, and every call names the database by its full path and the
 * table by name. Filters arrive as params arrays of SqlFieldValuePair, so a call may list several
 * pairs or none. One Exists overload takes a raw condition string instead.
 */
using System;
using System.Collections.Generic;

namespace Connecter.DataAccess
{
    public interface ISQLiteUtil
    {
        #region Generic Data operations
        bool Exists(String databaseFullPath, String table, String condition);
        bool Exists(string databaseFullPath, String table, params SqlFieldValuePair[] queryParams);

        int GetRowsCount(String databaseFullPath, String table, params SqlFieldValuePair[] queryParams);

        int GetMaxID(String databaseFullPath, String table, int limit, params SqlFieldValuePair[] queryParams);

        T GetValue<T>(String databaseFullpath, String table, String field, T defaultIfNotFound, params SqlFieldValuePair[] queryParams);
        /// <summary>
        /// Unlike GetValue, fields is a single string here and results come back as a read-only
        /// list of T.
        /// </summary>
        IReadOnlyList<T> GetValues<T>(String databaseFullpath, String table, String fields, T defaultIfNotFound, params SqlFieldValuePair[] queryParams);

        IEnumerable<DatabaseDTO> GetObjectsFromTable(String dbFullPath, String tableName, params SqlFieldValuePair[] queryParams);
        IEnumerable<DatabaseDTO> GetObjectsFromTable(String dbFullPath, String tableName, string fields, params SqlFieldValuePair[] queryParams);

        void Insert(String databaseFullPath, String table, params SqlFieldValuePair[] queryParams);

        int Delete(String databaseFullPath, String table, params SqlFieldValuePair[] queryParams);

        /// <summary>
        /// Rows are chosen by one date field pair and a day count, not by a params filter list.
        /// </summary>
        int DeleteEntriesInDateInterval(String databaseFullPath, String table, SqlFieldValuePair fromDateField, int numberOfDays);

        int DeleteObjectsWithIdLessThan(String databaseFullPath, String table, int id, params SqlFieldValuePair[] queryParams);
        #endregion
    }
}
