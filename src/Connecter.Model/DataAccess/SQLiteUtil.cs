/*
 * Helper routines that run SQL against a SQLite file given by path, each opening its own
 * connection and disposing it before returning. Most public statics build the SQL text by string
 * formatting and go through the generic ExecuteSql, which logs a SQLiteException and hands back
 * the caller's default instead of throwing; only the bulk insert and update bind parameters.
 * SqlFieldValuePair values are pasted into the text as they stand, so a text value must already
 * carry its SQL quotes. The class is exported as one shared ISQLiteUtil per composition container,
 * and its explicit interface members forward to the statics or build a query the same way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.SQLite;
using System.Data;
using System.Linq;
using System.Text;
using Connecter;
using Connecter.IO;
using sybelio.Diagnostics;

namespace Connecter.DataAccess
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ISQLiteUtil))]
    public class SQLiteUtil : ISQLiteUtil
    {
        /// <summary>
        /// Gets the version of the db 
        /// </summary>
        /// <param name="dbFullPath"></param>
        /// <remarks>if -1 is returned the db or the version aren't valid </remarks>
        public static int GetDBUserVersion(string dbFullPath)
        {
            int version = -1;
            using (SQLiteConnection con = new SQLiteConnection(string.Format("Data Source={0}", dbFullPath), true))
            {
                try
                {
                    con.Open();
                    string query = "PRAGMA user_version";

                using (var cmd = new SQLiteCommand(query, con))
                {
                    object rowsAffected = cmd.ExecuteScalar();
                    version = Convert.ToInt32(rowsAffected);
                }
                }
                catch (SQLiteException se)
                {
                    Log.Error(se, "exception while trying to get the user_version of the db - " + dbFullPath);
                }
            }

            return version;
        }

        public static void SetDBUserVersion(string dbFullPath, int version)
        {
            // A failure is only logged through ExecuteNonQuery; the -1 it returns is dropped, so
            // callers can't tell the version was not set.
            string query = "PRAGMA user_version = " + version; 
            ExecuteNonQuery(dbFullPath, query);
        }

        /// <summary>
        /// Gets the last value of the ID Field in the specified table
        /// </summary>
        public static long SelectLastID(string databaseFullPath, string tableName)
        {
            // Ordering by ID descending with LIMIT 1 picks the highest ID, e.g. 42 for IDs 3, 17
            // and 42; an empty table gives no row and ExecuteScalar falls back to 0, as does an
            // error.
            string strSelectLastID = string.Format("SELECT ID FROM {0} ORDER BY ID DESC LIMIT 1", tableName);

            return ExecuteScalar<long>(databaseFullPath, strSelectLastID, 0);
        }

        public static int ExecuteNonQuery(string dbFullPath, string query)
        {
            // Returns the affected row count from SQLite, or -1 when a SQLiteException was logged.
            return ExecuteSql(dbFullPath, query, cmd => cmd.ExecuteNonQuery(), -1);
        }

        public static TResult ExecuteScalar<TResult>(string dbFullPath, string query, TResult defaultIfNoResult)
        {
            return ExecuteSql(dbFullPath, query, 
                cmd => 
                    {
                        object result = cmd.ExecuteScalar();
                        // No row gives null and a NULL column gives DBNull; both map to the
                        // caller's default, e.g. MAX over an empty table.
                        if (result == null || result == DBNull.Value)
                        {
                            return defaultIfNoResult;
                        }

                        // This converts the raw value to the requested type, e.g. a boxed long 5
                        // becomes int 5; a failed conversion throws an exception that is not a
                        // SQLiteException and so passes through ExecuteSql's catch.
                        return (TResult) Convert.ChangeType(result, typeof(TResult));
                    }, defaultIfNoResult);
        }

        public static IEnumerable<DatabaseDTO> GetObjectsFromTable(string dbFullPath, string tableName, 
            string whereClause = null)
        {
            // whereClause is appended right after the table name, so it must include its own WHERE
            // keyword, as BuildWhereCondition produces; null or empty selects every row.
            string query = 
                whereClause.IsNullOrEmpty()
                ? string.Format("SELECT * FROM {0}", tableName)
                : string.Format("SELECT * FROM {0} {1};", 
                tableName, whereClause);

            return
                ExecuteSql(dbFullPath, query,
                           cmd =>
                           {
                               // The list is filled completely inside the callback because
                               // ExecuteSql disposes the command and connection as soon as the
                               // callback returns.
                               List<DatabaseDTO> items = new List<DatabaseDTO>();
                               // A SQLiteException while reading discards the rows read so far;
                               // ExecuteSql logs it and returns the empty sequence instead.
                               IDataReader reader = cmd.ExecuteReader();
                               while(reader.Read())
                               {
                                    // Each row becomes one DTO whose properties follow column
                                    // order with column names, and a NULL column is stored as null
                                    // rather than DBNull.
                                    DatabaseDTO dto = new DatabaseDTO();
                                    items.Add(dto);

                                    for (int i = 0; i < reader.FieldCount; i++)
                                    {
                                        string name = reader.GetName(i);
                                        
                                        object value = null;
                                        if(!reader.IsDBNull(i))
                                        {
                                            value = reader.GetValue(i);
                                        }

                                        dto.Properties.Add(new DTOProperty(name, value));
                                    }
                               }

                               return items;
                           }, Enumerable.Empty<DatabaseDTO>());
        }

        public static IEnumerable<DatabaseDTO> GetObjectsFromTable(string dbFullPath, string tableName, 
            string fields, string whereClause = null)
        {
            // fields is pasted verbatim as the column list, e.g. "Name, Size"; otherwise this
            // overload reads rows exactly like the one above.
            string query =
                whereClause.IsNullOrEmpty()
                ? string.Format("SELECT {0} FROM {1}", fields, tableName)
                : string.Format("SELECT {0} FROM {1} {2};",
                fields, tableName, whereClause);

            return
                ExecuteSql(dbFullPath, query,
                           cmd =>
                           {
                               List<DatabaseDTO> items = new List<DatabaseDTO>();
                               IDataReader reader = cmd.ExecuteReader();
                               while (reader.Read())
                               {
                                   DatabaseDTO dto = new DatabaseDTO();
                                   items.Add(dto);

                                   for (int i = 0; i < reader.FieldCount; i++)
                                   {
                                       string name = reader.GetName(i);

                                       object value = null;
                                       if (!reader.IsDBNull(i))
                                       {
                                           value = reader.GetValue(i);
                                       }

                                       dto.Properties.Add(new DTOProperty(name, value));
                                   }
                               }

                               return items;
                           }, Enumerable.Empty<DatabaseDTO>());
        }

        public static void InsertObjectsInTable(string dbFullPath, IEnumerable<DatabaseDTO> objects, string tableName)
        {
            // Nothing to insert means no connection is opened at all.
            if (!objects.Any())
            {
                return;
            }

            StringBuilder insertCommand = new StringBuilder();
            insertCommand.AppendFormat("INSERT INTO {0} (", tableName); //INSERT INTO 'IPSInstallDataDTO' ('Path', 'ConfigFullPath') VALUES (@Param0, @Param1)       
            // Column names come from the first object only, and values are bound by position, so
            // every object must list the same properties in the same order.
            string[] propertyNames = objects.First().Properties.Select(p => p.Name).ToArray();
            foreach (string propertyName in propertyNames)
            {
                insertCommand.AppendFormat("'{0}',", propertyName);
            }

            //remove the ',' 
            insertCommand.Remove(insertCommand.Length - 1, 1);

            insertCommand.Append(") VALUES (");

            for (int i = 0; i < propertyNames.Length; i++)
            {
                insertCommand.AppendFormat(string.Format("@Param{0},", i));
            }

            //remove the ','
            insertCommand.Remove(insertCommand.Length - 1, 1);

            insertCommand.Append(")");

            string insertQuery = insertCommand.ToString();

            // One connection serves all rows, but each row runs as its own statement with no
            // transaction, so an exception, which is not caught here, leaves the earlier rows
            // already written.
            using (SQLiteConnection connection = new SQLiteConnection(string.Format("Data Source={0}", dbFullPath), true))
            {
                connection.Open();
                foreach (var obj in objects)
                {
                    using(SQLiteCommand insertCmd = new SQLiteCommand(insertQuery, connection))
                    {
                        for (int i = 0; i < obj.Properties.Count; i++)
                        {
                            DTOProperty dtoProp = obj.Properties[i];
                            // The parameter name @ParamI matches the placeholder built at the same
                            // index i above.
                            var param = new SQLiteParameter(string.Format("@Param{0}", i), dtoProp.Value);

                            insertCmd.Parameters.Add(param);
                        }

                        insertCmd.ExecuteNonQuery();
                    }                    
                }             
            }
        }

        public static void UpdateProperties(string dbFullPath, string tableName, IEnumerable<DatabaseDTO> objects)
        {
            if (!objects.Any())
            {
                return;
            }

            StringBuilder updateCommand = new StringBuilder();
            updateCommand.AppendFormat("UPDATE {0} SET ", tableName);
            // As with inserts, the first object's property names fix the SET list and every object
            // must follow the same order.
            string[] propertyNames = objects.First().Properties.Select(p => p.Name).ToArray();
            for (int i = 0; i < propertyNames.Length; i++)
            {
                updateCommand.AppendFormat(string.Format("{0}=@Param{1},", propertyNames[i], i)); //tag1=@Param1,
            }

            //remove the ',' 
            updateCommand.Remove(updateCommand.Length - 1, 1);

            // The ID placeholder takes the next free index, e.g. properties Tag1 and Tag2 give
            // "UPDATE T SET Tag1=@Param0,Tag2=@Param1 WHERE ID=@Param2".
            updateCommand.AppendFormat(" WHERE ID=@Param{0}", propertyNames.Length);

            string insertCmdQuery = updateCommand.ToString();

            using (SQLiteConnection connection = new SQLiteConnection(string.Format("Data Source={0}", dbFullPath), true))
            {
                connection.Open();
                foreach (var obj in objects)
                {
                    using(SQLiteCommand insertCmd = new SQLiteCommand(insertCmdQuery, connection))
                    {
                        for (int i = 0; i < obj.Properties.Count; i++)
                        {
                            DTOProperty dtoProp = obj.Properties[i];
                            var param = new SQLiteParameter(string.Format("@Param{0}", i), dtoProp.Value);

                            insertCmd.Parameters.Add(param);
                        }

                        //add the id parameter at the end
                        var idParam = new SQLiteParameter(string.Format("@Param{0}", obj.Properties.Count), obj.ID);
                        // The ID index comes from this object's own property count, which matches
                        // the query only when it equals the first object's count.
                        insertCmd.Parameters.Add(idParam);

                        insertCmd.ExecuteNonQuery();
                    }                    
                }             
            }
        }

        /// <summary>
        /// Unlike the generic overload, this one neither logs nor rethrows a SQLiteException: it
        /// reaches onError when given and is dropped otherwise, while any other exception
        /// propagates.
        /// </summary>
        public static void ExecuteSql(string dbFullPath, string query, Action<IDbCommand> action,
            Action<SQLiteException> onError = null)
        {
            using (SQLiteConnection con = new SQLiteConnection(string.Format("Data Source={0}", dbFullPath), true))
            {
                try
                {
                    con.Open();

                    using (var command = new SQLiteCommand(query, con))
                    {
                        action(command);
                    }
                }
                catch (SQLiteException se)
                {
                    if (onError != null)
                    {
                        onError(se);
                    }
                }
            }    
        }

        /// <summary>
        /// Returns the callback's result, or defaultIfNoResult after logging a SQLiteException
        /// raised while opening the file or running the callback; other exception types propagate.
        /// </summary>
        public static TResult ExecuteSql<TResult>(string dbFullPath, string query, Func<IDbCommand, TResult> action,
            TResult defaultIfNoResult)
        {
            using (SQLiteConnection con = new SQLiteConnection(string.Format("Data Source={0}", dbFullPath), true))
            {
                try
                {
                    con.Open();

                    using (var command = new SQLiteCommand(query, con))
                    {
                        // Returning inside both using blocks disposes the command and then the
                        // connection after the result is taken, so a result that still needs the
                        // reader must be materialized first.
                        return action(command);
                    }
                }
                catch (SQLiteException se)
                {
                    Log.Error(se, string.Format("exception while trying to execute query to DB {0} query: {1} ", dbFullPath, query));
                }
            }

            return defaultIfNoResult;
        }

        public static bool Exists(string databaseFullPath, string table, string condition)
        {
            using (SQLiteConnection con = new SQLiteConnection(string.Format("Data Source={0}", databaseFullPath), true))
            {
                try
                {
                    con.Open();
                    // condition is pasted after WHERE, so it must not carry the keyword itself,
                    // e.g. "Name='a'" gives "SELECT 1 FROM t WHERE Name='a'".
                    string query = string.Format("SELECT 1 FROM {0} WHERE {1}", table, condition);
                    using (var cmd = new SQLiteCommand(query, con))
                    {
                        object isPresent = cmd.ExecuteScalar();

                        // ExecuteScalar gives null when no row matches and 1 otherwise.
                        return isPresent != null;
                    }
                }
                catch (SQLiteException se)
                {
                    Log.Error(se, string.Format("exception while trying to execute query to DB {0} table: {1} condition: {2}", 
                        databaseFullPath, table, condition));
                }
            }

            // Reached only after a logged SQLiteException, which counts as not found.
            return false;
        }

        public static bool Exists(string databaseFullPath, string table, params SqlFieldValuePair[] queryParams)
        {
            return Exists(databaseFullPath, table, BuildWhereCondition(queryParams));
        }

        public static void Insert(string databaseFullPath, string table, params SqlFieldValuePair[] queryParams)
        {
            // Fields and values come from the same array in the same order, e.g. pairs (Name, 'a')
            // and (Count, 3) give "INSERT INTO t (Name, Count) VALUES ('a', 3)"; errors are
            // logged, not thrown.
            string insertCmd = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", table, BuildInsertQueryFields(queryParams), BuildInserQueryValues(queryParams));
            ExecuteNonQuery(databaseFullPath, insertCmd);
        }

        public static T GetValue<T>(string databaseFullpath, string table, string field, T defaultIfNotFound, 
            params SqlFieldValuePair[] queryParams)
        {
            // With no pairs the WHERE part is empty and the first row of the table answers.
            string cmd = string.Format("SELECT {0} FROM {1} {2}", field, table, BuildWhereCondition(queryParams));
            return ExecuteSql(databaseFullpath, cmd, 
                sqlCmd =>
                    {
                        // Only the first column of the first row is read; no row or a NULL maps to
                        // defaultIfNotFound, which is also returned after a logged error.
                        object result = sqlCmd.ExecuteScalar();
                        if (result != null && result != DBNull.Value)
                        {
                            return ConvertTo<T>(result);
                        }

                        return defaultIfNotFound;
                    }, 
                defaultIfNotFound);
        }

        public static IReadOnlyList<T> GetValues<T>(string databaseFullpath, string table, string fields, T defaultIfNotFound,
            params SqlFieldValuePair[] queryParams)
        {
            string cmd = string.Format("SELECT {0} FROM {1} {2}", fields, table, BuildWhereCondition(queryParams));
            // On a logged error the empty array comes back, so a partly read list is never
            // returned.
            return ExecuteSql<IReadOnlyList<T>>(databaseFullpath, cmd,
                sqlCmd =>
                {
                    List<T> items = new List<T>();
                    IDataReader reader = sqlCmd.ExecuteReader();
                    // Every column of every row goes into one flat list in row order, e.g. fields
                    // "A, B" over rows (1, 2) and (3, NULL) with default 0 yield 1, 2, 3, 0.
                    while (reader.Read())
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            object val = null;
                            if (!reader.IsDBNull(i))
                            {
                                val = reader.GetValue(i);
                            }
                            else
                            {
                                // NULL columns take the default before conversion, so they are not
                                // skipped and the list's positions stay aligned with the columns.
                                val = defaultIfNotFound;
                            }

                            items.Add(ConvertTo<T>(val));
                        }
                    }

                    return items;
                },
                new T[]{});
        }

        public int DeleteEntriesInDateInterval(string databaseFullPath, string table, SqlFieldValuePair fromDateField, int numberOfDays)
        {
            // Value goes inside date() as given, so it must be a SQL date expression with its
            // quotes, e.g. Value 'now' with 30 days gives "WHERE Field < date('now', '-30 days')",
            // deleting rows whose field sorts before the date 30 days ago.
            string cmd = string.Format("DELETE FROM {0} WHERE {1} < date({2}, '-{3} days')", table, fromDateField.Field,
                fromDateField.Value, numberOfDays);
            // Returns the deleted row count, or -1 after a logged error.
            return ExecuteNonQuery(databaseFullPath, cmd);
        }


        #region Private methods

        private static T ConvertTo<T>(object value)
        {
            // A null or a value already of type T is only cast; anything else goes through
            // Convert.ChangeType, e.g. a boxed long 7 to int 7.
            if (value == null || value is T)
            {
                return (T) value;
            }

            return (T) Convert.ChangeType(value, typeof(T));
        }

        private static string BuildWhereCondition(SqlFieldValuePair[] queryParams)
        {
            // No pairs gives an empty string, so callers can append the result unconditionally
            // after the table name.
            if (queryParams.Any())
            {
                StringBuilder whereCondition = new StringBuilder("WHERE ");
                foreach (var param in queryParams)
                {
                    // Each pair becomes Field=Value joined by AND, e.g. (Name, 'a') and (Size, 3)
                    // build "WHERE Name='a' AND Size=3" once the trailing five characters " AND "
                    // are cut.
                    whereCondition.AppendFormat("{0}={1} AND ", param.Field, param.Value);
                }

                if (whereCondition.Length > 1)//get rid of the las 'and'
                {
                    whereCondition.RemoveLastChars(5);
                }
                
                return whereCondition.ToString();
            }

            return string.Empty;
        }
        
        private static string BuildInserQueryValues(SqlFieldValuePair[] queryParams)
        {
            StringBuilder values = new StringBuilder();
            foreach (var param in queryParams)
            {
                // Values are joined with ", " and the last two characters trimmed, in the same
                // order BuildInsertQueryFields uses for the names.
                values.AppendFormat("{0}, ", param.Value);
            }

            if (values.Length > 1)
            {
                values.RemoveLastChars(2);
            }
            
            return values.ToString();
        }

        private static string BuildInsertQueryFields(SqlFieldValuePair[] queryParams)
        {
            StringBuilder fields = new StringBuilder();
            foreach (var param in queryParams)
            {
                fields.AppendFormat("{0}, ", param.Field);
            }

            if (fields.Length > 1)
            {
                fields.RemoveLastChars(2);
            }
            
            return fields.ToString();
        }

        #endregion      


        bool ISQLiteUtil.Exists(string databaseFullPath, string table, string condition)
        {
            return Exists(databaseFullPath, table, condition);
        }

        bool ISQLiteUtil.Exists(string databaseFullPath, string table, params SqlFieldValuePair[] queryParams)
        {
            return Exists(databaseFullPath, table, queryParams);
        }

        int ISQLiteUtil.GetRowsCount(string databaseFullPath, string table, params SqlFieldValuePair[] queryParams)
        {
            // COUNT() without an argument counts rows in SQLite; the result is converted to int,
            // and 0 comes back on error.
            string countQuery = string.Format("SELECT COUNT() FROM {0} {1}", table, BuildWhereCondition(queryParams));
            return ExecuteScalar(databaseFullPath, countQuery, 0);
        }

        int ISQLiteUtil.GetMaxID(string databaseFullPath, string table, int limit, params SqlFieldValuePair[] queryParams)
        {
            // The inner query keeps the first limit matching IDs in ascending order, so MAX gives
            // the ID of the limit-th row, e.g. IDs 3, 5, 8, 10 with limit 2 give 5; no match gives
            // NULL and so -1. The format indexes put the WHERE text {2} before ORDER BY and LIMIT
            // {1}.
            string maxIDQuery = string.Format("SELECT MAX(ID) FROM (SELECT ID FROM {0} {2} ORDER BY ID ASC LIMIT {1})", table, limit, 
                BuildWhereCondition(queryParams));
            return ExecuteScalar(databaseFullPath, maxIDQuery, -1);
        }

        T ISQLiteUtil.GetValue<T>(string databaseFullpath, string table, string field, T defaultIfNotFound, params SqlFieldValuePair[] queryParams)
        {
            return GetValue(databaseFullpath, table, field, defaultIfNotFound, queryParams);
        }

        void ISQLiteUtil.Insert(string databaseFullPath, string table, params SqlFieldValuePair[] queryParams)
        {
            Insert(databaseFullPath, table, queryParams);
        }

        int ISQLiteUtil.Delete(string databaseFullPath, string table, params SqlFieldValuePair[] queryParams)
        {
            // With no pairs the WHERE part is empty and every row of the table is deleted.
            string cmd = string.Format("DELETE FROM {0} {1}", table, BuildWhereCondition(queryParams));
            return ExecuteNonQuery(databaseFullPath, cmd);
        }

        IReadOnlyList<T> ISQLiteUtil.GetValues<T>(string databaseFullpath, string table, string fields, T defaultIfNotFound, params SqlFieldValuePair[] queryParams)
        {
            return GetValues(databaseFullpath, table, fields, defaultIfNotFound, queryParams);
        }

        IEnumerable<DatabaseDTO> ISQLiteUtil.GetObjectsFromTable(string dbFullPath, string tableName, params SqlFieldValuePair[] queryParams)
        {
            return GetObjectsFromTable(dbFullPath, tableName, BuildWhereCondition(queryParams));
        }

        IEnumerable<DatabaseDTO> ISQLiteUtil.GetObjectsFromTable(string dbFullPath, string tableName, string fields, params SqlFieldValuePair[] queryParams)
        {
            return GetObjectsFromTable(dbFullPath, tableName, fields, BuildWhereCondition(queryParams));
        }

        int ISQLiteUtil.DeleteEntriesInDateInterval(string databaseFullPath, string table, SqlFieldValuePair fromDateField, int numberOfDays)
        {
            return DeleteEntriesInDateInterval(databaseFullPath, table, fromDateField, numberOfDays);
        }

        int ISQLiteUtil.DeleteObjectsWithIdLessThan(string databaseFullPath, string table, int id,
            params SqlFieldValuePair[] queryParams)
        {
            string whereClasue = BuildWhereCondition(queryParams);
            // The ID bound joins an existing WHERE with AND or starts one, e.g. pair (Kind, 2) and
            // id 100 give "DELETE FROM t WHERE Kind=2 AND ID < 100".
            if (whereClasue.IsNotNullOrEmpty())
            {
                whereClasue = string.Format("{0} AND ID < {1}", whereClasue, id);
            }
            else
            {
                whereClasue = string.Format("WHERE ID < {0}", id);
            }
            
            string deleteCmd = string.Format("DELETE FROM {0} {1}", table, whereClasue);
            return ExecuteNonQuery(databaseFullPath, deleteCmd);
        }
    }
}
