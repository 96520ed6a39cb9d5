/*
 * Static helpers open connections to a hosted workspace's PostgreSQL database and run raw queries
 * or read and write key/value rows in its WorkspaceMetadata table. Methods that take a workspace
 * open and dispose their own connection per call. The two metadata helpers that take an
 * NpgsqlConnection instead run on a connection the caller has already opened and still owns.
 * Updating metadata goes through an Entity Framework context rather than SQL text.
 */
using Connecter.Teamwork.HostedWorkspace;
using sybelio.Diagnostics;
using Newtonsoft.Json.Linq;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Teamwork
{
	static class PostgresDbService
	{
		public static NpgsqlConnection CreateDbConnection(HostedTeamworkWorkspace workspace)
		{
			return CreateDbConnection(workspace.LoginCredentials, workspace.DatabaseName);
		}

		public static NpgsqlConnection CreateDbConnection(TeamworkServerLoginCredentials loginCredentials, string database = null)
		{
			// With no database name the connection targets the server's "postgres" database
			// instead of a workspace database.
			if (string.IsNullOrEmpty(database))
			{
				return new NpgsqlConnection(loginCredentials.GetConnectionStringToDatabase("postgres"));
			}

			return new NpgsqlConnection(loginCredentials.GetConnectionStringToDatabase(database));
		}

		/// <summary>
		/// Runs the query text unchanged on a fresh connection and returns the affected-row count
		/// reported by Npgsql.
		/// </summary>
		public static int ExeucteNonQuery(HostedTeamworkWorkspace workspace, string query)
		{
			using (var conn = CreateDbConnection(workspace))
			{
				conn.Open();
				using (var cmd = conn.CreateCommand())
				{
					cmd.CommandText = query;
					return cmd.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// The mapper is called once per row while the reader sits on that row, so it must copy out
		/// values rather than keep the reader.
		/// </summary>
		public static List<T> ExecuteReader<T>(HostedTeamworkWorkspace workspace, string query, Func<NpgsqlDataReader, T> action)
		{
			List<T> resultList = new List<T>();
			using (var conn = CreateDbConnection(workspace))
			{
				conn.Open();
				using (var cmd = conn.CreateCommand())
				{
					try
					{
						cmd.CommandType = System.Data.CommandType.Text;
						cmd.CommandText = query;
						using (var reader = cmd.ExecuteReader())
						{
							while (reader.Read())
							{
								var result = action(reader);
								resultList.Add(result);
							}
						}
					}
					finally
					{
						// The connection is closed even when the query or the mapper throws.
						conn.Close();
					}
				}
			}

			return resultList;
		}

		/// <summary>
		/// The connection must already be open. EXISTS yields a single boolean, so the scalar cast
		/// holds even when no row matches.
		/// </summary>
		public static bool ExistsWorkspaceMetadata(NpgsqlConnection conn, string key)
		{
			using (var cmd = conn.CreateCommand())
			{
				cmd.CommandText = "SELECT EXISTS(SELECT 1 FROM WorkspaceMetadata WHERE Key = @KEY LIMIT 1)";

				var p = cmd.CreateParameter();
				p.ParameterName = "KEY";
				p.Value = key;
				cmd.Parameters.Add(p);

				return (bool)cmd.ExecuteScalar();
			}
		}

		public static void InsertWorkspaceMetadata(NpgsqlConnection conn, string key, string value)
		{
			using (var cmd = conn.CreateCommand())
			{
				// Key and value travel as parameters, so neither is spliced into the SQL text.
				cmd.CommandText = string.Format(@"INSERT INTO WorkspaceMetadata (Key, Value) VALUES (@KEY, @VALUE)");

				var p = cmd.CreateParameter();
				p.ParameterName = "KEY";
				p.Value = key;
				cmd.Parameters.Add(p);

				var v = cmd.CreateParameter();
				v.ParameterName = "VALUE";
				v.Value = value;
				cmd.Parameters.Add(v);

				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Inserts a new row when no entry has the key, otherwise overwrites its value. Both cases
		/// are committed by one SaveChanges. The lookup itself runs synchronously, and only the
		/// save is awaited.
		/// </summary>
		public static async Task AddOrUpdateWorkspaceMetadataAsync(HostedTeamworkWorkspace workspace, string key, string value)
		{
			using (var context = new WorkspaceMetadataDatabaseContext(workspace))
			{
				var metaData = context.WorkspaceMetadata.FirstOrDefault(m => m.Key == key);
				if (metaData == null)
				{
					metaData = new WorkspaceMetadata(key, value);
					context.WorkspaceMetadata.Add(metaData);
				}
				else
				{
					metaData.Value = value;
				}

				await context.SaveChangesAsync().ConfigureAwait(false);
			}
		}

		/// <summary>
		/// True only means a connection could be opened. Any exception while opening is logged and
		/// reported as false.
		/// </summary>
		public static bool IsWorkspaceAccessible(HostedTeamworkWorkspace workspace)
		{
			using (var conn = CreateDbConnection(workspace.LoginCredentials, workspace.DatabaseName))
			{
				try
				{
					conn.Open();
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Exception has been thrown while trying to check connection to workspace {0}", workspace.Location);
					return false;
				}
			}

			return true;
		}
	}
}
