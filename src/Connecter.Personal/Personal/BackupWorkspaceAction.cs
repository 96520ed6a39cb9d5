/*
 * Creates a zip backup of a personal workspace on a pool thread. The main database and the
 * full-size previews folder are copied into a new random temp directory. That directory is zipped
 * into a file in the temp data directory, and the copied database is then validated. Only when no
 * errors were collected is the zip copied to the requested backup path. Errors from all steps go
 * into one shared list that decides between a failed and a successful result. The temp directory
 * and zip are removed afterwards in every case: success, failure or cancellation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Connecter.DataAccess;
using Connecter.IO;
using sybelio.IO;
using JetBrains.Annotations;
using System.Threading.Tasks;
using Connecter.Model.Personal;
using System.Threading;

namespace Connecter.Personal
{
   internal class BackupWorkspaceAction
   {
      private readonly IFileSystem mFileSystem;
      private readonly ISettingsManager mSettingsManager;
      private readonly FilePath mBackupFilePath;
      private readonly IPersonalWorkspace mWorkspace;
      private readonly CancellationToken mCancellation;
      /// <summary>
      /// Paths of the database copies inside the temp directory. CopyMainDatabase fills this list
      /// and ValidateDatabases reads it, so validation checks the same copy that went into the
      /// archive.
      /// </summary>
      private readonly List<FilePath> mCopiedDatabaseFilePaths;
      private readonly List<WorkspaceBackupError> mErrors;

      public BackupWorkspaceAction([NotNull] IFileSystem fileSystem, [NotNull] ISettingsManager settingsManager, [NotNull] BackupWorkspaceActionParams prms)
      {
         mFileSystem = fileSystem;
         mSettingsManager = settingsManager;
         mBackupFilePath = prms.BackupFilePath;
         mWorkspace = prms.Workspace;
         mCancellation = prms.Cancellation;
         mCopiedDatabaseFilePaths = new List<FilePath>();
         mErrors = new List<WorkspaceBackupError>();
      }


      public Task<BackupWorkspaceResult> ExecuteAsync()
      {
         // Passing the token lets a cancellation requested before start skip the work. The
         // ThrowIfCancellationRequested calls inside end the task as cancelled instead of
         // returning a result.
         return Task.Run(() =>
            {
               BackupWorkspaceResult result = null;

               DirectoryPath tempDirectoryPath = mSettingsManager.GetRandomTempDataDirectory();
               // The zip is written outside the directory being zipped, so the archive is not
               // among its own inputs. It takes the same file name as the final backup.
               FilePath tempBackupFilePath = mSettingsManager.TemporaryDataDirectory.GetFilePath(mBackupFilePath.FileName);

               try
               {
                  mFileSystem.CreateDirectoryIfNotExists(tempDirectoryPath);
                  CopyMainDatabase(tempDirectoryPath);
                  mCancellation.ThrowIfCancellationRequested();
                  CopyPreviewsDirectory(tempDirectoryPath);

                  ZipFile.CreateFromDirectory(tempDirectoryPath.FullPath, tempBackupFilePath.FullPath);

                  ValidateDatabases();

                  // A validation error skips the final copy, so a database that failed validation
                  // never reaches the backup path. If CopyFile returns false, that is recorded as
                  // another error.
                  if (mErrors.Count == 0)
                  {
                     bool copyFileToWorkspaceResult = mFileSystem.CopyFile(tempBackupFilePath.FullPath, mBackupFilePath.FullPath);

                     if (!copyFileToWorkspaceResult)
                     {
                        mErrors.Add(WorkspaceBackupError.OtherError("Copy file to destination failed"));
                     }
                  }

                  if (mErrors.Any())
                  {
                     result = BackupWorkspaceResult.Failed(mBackupFilePath, mErrors);
                  }
                  else
                  {
                     result = BackupWorkspaceResult.Successful(mBackupFilePath);
                  }
               }
               finally
               {
                  TryCleanupResources(tempDirectoryPath, tempBackupFilePath);
               }

               return result;
            }, mCancellation);
      }


      private void CopyMainDatabase([NotNull] DirectoryPath tempDirectoryPath)
      {
         mCopiedDatabaseFilePaths.Add(mFileSystem.CopyFile(mWorkspace.MainDatabasePath, tempDirectoryPath, copyWatermark: true));
      }

      private void CopyPreviewsDirectory([NotNull] DirectoryPath tempDirectoryPath)
      {
         string childPath = mWorkspace.WorkspacePath.GetChildSubPath(mWorkspace.FullSizePreviewsDirectoryPath);
         var destinationDirectory = tempDirectoryPath.GetChildDirectoryPath(childPath);
         mFileSystem.CreateDirectoryIfNotExists(destinationDirectory);
         // All subfolders are included, and the cancellation token is passed through so a large
         // previews folder can be abandoned partway.
         mFileSystem.CopyFilesOnByOne(mWorkspace.FullSizePreviewsDirectoryPath, destinationDirectory, SearchOption.AllDirectories, true, mCancellation);
      }

      private void ValidateDatabases()
      {
         foreach (var filePath in mCopiedDatabaseFilePaths)
         {
            mCancellation.ThrowIfCancellationRequested();

            var action = new ValidateSQLiteDatabaseAction(mFileSystem, new ValidateSQLiteDatabaseActionParams(filePath, mCancellation));
            action.Execute();

            if (action.HasErrors)
            {
               mErrors.AddRange(action.Errors.Select(e => WorkspaceBackupError.ValidationError(e.ErrorMessage)));
            }
         }
      }

      /// <summary>
      /// Each deletion is tried separately and its exceptions are swallowed. Cleanup therefore
      /// never replaces the backup's own result or exception, and a failed first delete does not
      /// skip the second.
      /// </summary>
      private void TryCleanupResources(DirectoryPath tempDirectoryPath, FilePath tampBackupFilePath)
      {
         try
         {
            mFileSystem.DeleteDirectory(tempDirectoryPath, false, false);
         }
         catch (Exception)
         {
         }

         try
         {
            mFileSystem.DeleteFile(tampBackupFilePath, false);
         }
         catch (Exception)
         {
         }
      }
   }


   internal class BackupWorkspaceActionParams
   {
      [NotNull]
      public FilePath BackupFilePath { get; private set; }
      [NotNull]
      public IPersonalWorkspace Workspace { get; private set; }
      public CancellationToken Cancellation { get; private set; }

      public BackupWorkspaceActionParams([NotNull] IPersonalWorkspace workspace, [NotNull] FilePath backupFilePath, CancellationToken cancellation)
      {
         Workspace = workspace;
         BackupFilePath = backupFilePath;
         Cancellation = cancellation;
      }
   }
}
