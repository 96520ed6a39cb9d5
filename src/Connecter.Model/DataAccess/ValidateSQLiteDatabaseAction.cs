/*
 * Validates a SQLite database file and collects problems as errors rather than throwing. Execute
 * first checks that the file exists and is non-empty, stopping at the first of these that fails.
 * It then runs SQLite's foreign-key check and integrity check, which both append to the same error
 * list. IsValid and HasErrors are read from that list afterwards. The parameter object carries the
 * path and the cancellation token used during the foreign-key scan.
 */
using Connecter;
using Connecter.IO;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Text;
using System.Threading;

namespace Connecter.DataAccess {
    /// <summary>
    /// Collects validation errors for a SQLite file instead of throwing; run Execute once, then
    /// read IsValid or Errors.
    /// </summary>
    public class ValidateSQLiteDatabaseAction {
        /// <summary>
        /// Set once in the constructor; mErrors only grows, since nothing here removes entries.
        /// </summary>
        readonly IFileSystem mFileSystem;
        readonly FilePath mFilePath;
        readonly CancellationToken mCancellation;
        readonly List<DatabaseValidationError> mErrors;

        /// <summary>
        /// True before Execute has run too, because the list starts empty.
        /// </summary>
        public bool IsValid {
            get {
                return this.mErrors.Count == 0;
            }
        }

        public bool HasErrors {
            get {
                return this.mErrors.Count > 0;
            }
        }

        public IEnumerable<DatabaseValidationError> Errors {
            get {
                return this.mErrors;
            }
        }

        public ValidateSQLiteDatabaseAction(IFileSystem fileSystem, ValidateSQLiteDatabaseActionParams prms) {
            this.mFileSystem = fileSystem;
            this.mErrors = new List<DatabaseValidationError>();
            this.mFilePath = prms.DatabaseFilePath;
            this.mCancellation = prms.Cancellation;
        }

        public void Execute() {
            if (!this.mFileSystem.FileExists(this.mFilePath)) {
                this.mErrors.Add(new DatabaseValidationError(DatabaseValidationErrorType.InvalidDatabaseFile, "Database file doesn't exist"));
                return;
            }

            var file = this.mFileSystem.GetFileInfo(this.mFilePath.FullPath);
            if (file.Length == 0) {
                this.mErrors.Add(new DatabaseValidationError(DatabaseValidationErrorType.InvalidDatabaseFile, "Database file is empty"));
                return;
            }

            // Foreign-key errors are added before any integrity error, so Errors lists them in
            // that order.
            this.PerformForeignKeyChecks();
            this.PerformIntegrityCheck();
        }

        void PerformForeignKeyChecks() {
            // Each row returned by foreign_key_check is one broken reference; all its columns are
            // joined with spaces into one message.
            SQLiteUtil.ExecuteSql(this.mFilePath.FullPath, "pragma foreign_key_check", cmd => {
                // Cancellation is checked before the query and per row, so a long scan can be
                // abandoned by throwing OperationCanceledException.
                this.mCancellation.ThrowIfCancellationRequested();
                var reader = cmd.ExecuteReader();
                while (reader.Read()) {
                    this.mCancellation.ThrowIfCancellationRequested();
                    // For example, a broken row in table Items with rowid 5 pointing at Tags
                    // through key 0 becomes "ForeignKeyError: Items 5 Tags 0". A NULL column
                    // prints as an empty string, and Trim drops the trailing space.
                    var stringBuilder = new StringBuilder("ForeignKeyError: ");
                    for (int i = 0; i < reader.FieldCount; i++) {
                        stringBuilder.AppendFormat("{0} ", reader.GetValue(i).ToString());
                    }
                    this.mErrors.Add(new DatabaseValidationError(DatabaseValidationErrorType.ForeighKeyError, stringBuilder.ToString().Trim()));
                }
            });
        }

        void PerformIntegrityCheck() {
            // integrity_check returns the single text "ok" when no problem is found; anything else
            // is kept as the error message.
            string res = SQLiteUtil.ExecuteScalar<string>(this.mFilePath.FullPath, "pragma integrity_check", null);
            // The comparison ignores case, so only a result other than "ok" in any letter case is
            // recorded.
            if (!StringMatcher.ExactMatchNoCase(res, "ok")) {
                this.mErrors.Add(new DatabaseValidationError(DatabaseValidationErrorType.IntegrityError, res));
            }
        }
    }

    /// <summary>
    /// Both values are fixed at construction, so the action reads one path and one token.
    /// </summary>
    public class ValidateSQLiteDatabaseActionParams {
        public FilePath DatabaseFilePath { get; private set; }
        public CancellationToken Cancellation { get; private set; }

        public ValidateSQLiteDatabaseActionParams(FilePath databaseFilePath, CancellationToken cancellation) {
            this.DatabaseFilePath = databaseFilePath;
            this.Cancellation = cancellation;
        }
    }

    /// <summary>
    /// Pairs a category with the message text that the checks above produced.
    /// </summary>
    public class DatabaseValidationError {
        public string ErrorMessage { get; private set; }
        public DatabaseValidationErrorType ErrorType { get; private set; }

        public DatabaseValidationError(DatabaseValidationErrorType errorType, string errorMessage) {
            this.ErrorMessage = errorMessage;
            this.ErrorType = errorType;
        }
    }
}
