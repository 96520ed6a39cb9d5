/*
 * Holds the server, port, user, password and SSL choice for a Teamwork database server, builds
 * connection strings from them, and compares instances by value. The constructor fixes the SSL
 * suffix once. GetConnectionString appends that suffix, and GetConnectionStringToDatabase extends
 * the result with a database name. Both Equals overloads check for null and reference identity
 * first, then share EqualsCore.
 */
using Connecter.Security;
using sybelio;

namespace Connecter.Teamwork
{
	public class TeamworkServerLoginCredentials : System.IEquatable<TeamworkServerLoginCredentials>
	{
		/// <summary>
		/// Either ";SSL Mode=Require" or empty, chosen in the constructor and never changed
		/// afterwards, so it always agrees with UseSSL.
		/// </summary>
		private readonly string mSSLSubString;

		public string Server { get; private set; }
		public string DatabaseUser { get; private set; }
		public Password Password { get; private set; }

		public int Port { get; private set; }
		public bool UseSSL { get; private set; }
		public TeamworkServerLoginCredentials(string server, int port, string databaseUser, Password password, bool useSSL)
		{
			Server = server;
			DatabaseUser = databaseUser;
			Password = password;
			UseSSL = useSSL;
			Port = port;

			if (useSSL)
				mSSLSubString = ";SSL Mode=Require";
			else
				mSSLSubString = string.Empty;
		}

		public string GetConnectionString()
		{
			// Example: server db, port 5432, user u and UseSSL true give
			// Host=db;Port=5432;UserName=u;Password=<value>;Enlist=true;SSL Mode=Require.
			return $@"Host={Server};Port={Port};UserName={DatabaseUser};Password={Password.Value};Enlist=true{mSSLSubString}";
		}

		public string GetConnectionStringToDatabase(string databaseName)
		{
			// Uses the same name for Database, EF Template Database and EF Admin Database,
			// appended after the base string.
			return $@"{GetConnectionString()};Database={databaseName};EF Template Database={databaseName};EF Admin Database={databaseName}";
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			TeamworkServerLoginCredentials credentialsObj = obj as TeamworkServerLoginCredentials;
			if (credentialsObj == null)
				return false;

			return EqualsCore(credentialsObj);
		}

		public bool Equals(TeamworkServerLoginCredentials other)
		{
			if (other == null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			return EqualsCore(other);
		}

		private bool EqualsCore(TeamworkServerLoginCredentials other)
		{
			// Port and SSL are compared first. The static string.Equals compares Server and
			// DatabaseUser ordinally and case-sensitively. Passwords are compared by their Value
			// strings.
			return Port == other.Port &&
				UseSSL == other.UseSSL &&
				string.Equals(Server, other.Server) &&
				string.Equals(DatabaseUser, other.DatabaseUser) &&
				Password.Value == other.Password.Value;
		}

		public override int GetHashCode()
		{
			// Folds each field in with multiply-by-397 and XOR, so field order affects the result.
			// Null Server, DatabaseUser or Password contribute 0.
			int hash = Port.GetHashCode();
			hash = (hash * 397) ^ (UseSSL.GetHashCode());
			hash = (hash * 397) ^ (Server == null ? 0 : Server.GetHashCode());
			hash = (hash * 397) ^ (DatabaseUser == null ? 0 : DatabaseUser.GetHashCode());
			hash = (hash * 397) ^ (Password == null ? 0 : Password.GetHashCode());

			return hash;
		}
	}
}
