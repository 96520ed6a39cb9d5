/*
 * PostgreSQL SQLSTATE error codes, kept as strings because some contain letters, such as "3D000"
 * and "42P07". They must match exactly, letters included.
 */
namespace Connecter
{
    public static class PostgresErrorCodes
    {
		// http://www.postgresql.org/docs/9.3/static/errcodes-appendix.html

		public const string INVALID_CATALOG_NAME = "3D000";
		public const string INSUFFICIENT_PRIVILEGE = "42501";
		public const string DUPLICATE_TABLE = "42P07";
		public const string UNIQUE_VIOLATION = "23505";
		public const string FOREIGN_KEY_VIOLATION = "23503";
		public const string NOT_NULL_VIOLATION = "23502";
    }
}
