/*
 * Prepares a personal workspace's web products database. If the file already exists it is passed
 * to WebProductsUpdates for updating; otherwise it is built from the embedded webproducts_db
 * resource. Extraction writes the resource into a unique temp folder and rewrites product paths
 * that start with the <dir> placeholder to point at the sample products directory. It then copies
 * the result into the workspace and deletes the temp folder.
 */
using System;
using System.IO;
using System.Linq;
using Connecter.IO;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.Personal.DataAccess.WebProducts;
using Connecter.Personal.Core.Properties;
using sybelio.Diagnostics;
using sybelio.IO;
using JetBrains.Annotations;

namespace Connecter.Personal
{
   internal class WebProductsPersonalWorkspaceInitializer
   {
      private readonly IFileSystem mFileSystem;
      private readonly ISettingsManager mSettingsManager;

      public WebProductsPersonalWorkspaceInitializer([NotNull] IFileSystem fileSystem, [NotNull] ISettingsManager settingsManager)
      {
         mFileSystem = fileSystem;
         mSettingsManager = settingsManager;
      }

      public void InitializeResources([NotNull] IPersonalWebProductsWorkspace webProductsWorkspace)
      {
         FilePath webProductsDatabaseFilePath = webProductsWorkspace.WebProductsDatabasePath;

         if (mFileSystem.FileExists(webProductsDatabaseFilePath))
         {
            Log.Debug("web products database exist, will try to update it");
            WebProductsUpdates.UpdateMainDatabase(mSettingsManager, webProductsWorkspace);
         }
         else
         {
            Log.Debug("web products database does not exist, will try to extract it");
            ExctractWebProductsDatabase(webProductsDatabaseFilePath);
         }
      }


      private void ExctractWebProductsDatabase([NotNull] FilePath databaseFilePath)
      {
         byte[] resourceArray = Resources.webproducts_db;

         try
         {
            // create new temporary directory
            string basePath = System.IO.Path.GetTempPath();
            string path;

            // Random names are drawn until one does not exist. The folder is therefore new, and
            // the database file can be created with CreateNew, which fails if the file already
            // exists.
            do
            {
               path = System.IO.Path.Combine(basePath, System.IO.Path.GetRandomFileName());
            } while (Directory.Exists(path));

            mFileSystem.CreateDirectory(path);

            // create database file in temporary directory
            string databaseName = databaseFilePath.FileName.Value;
            string tmpDataBaseFilePath = Path.Combine(path, databaseName);

            using (FileStream templateStream = mFileSystem.OpenFileStream(tmpDataBaseFilePath, FileMode.CreateNew))
            {
               templateStream.Write(resourceArray, 0, resourceArray.Length);
            }

            using (var context = new WebProductsDatabaseContext(tmpDataBaseFilePath))
            {
               const string prefix = "<dir>";
               // Only rows whose FullPath starts with the placeholder are changed; all other paths
               // stay as stored.
               var products = context.Products_UserItems.Where(item => item.FullPath.StartsWith(prefix));

               foreach (var product in products)
               {
                  // For example, <dir>\Chairs\a.rfa with sample directory D:\Samples becomes
                  // D:\Samples\Chairs\a.rfa. The encoded column is recomputed from the new path so
                  // the two columns stay in step.
                  product.FullPath = product.FullPath.Replace(prefix, mSettingsManager.SampleProductsDirectory.FullPath);
                  product.FullPathEnc = FileSystemPathEncoder.EncodeFilePath(product.FullPath);
               }

               context.SaveChanges();
            }

            // The destination folder is created only if it is missing. If creating it fails,
            // extraction stops with an UnrecoverableException.
            if (!mFileSystem.DirectoryExists(databaseFilePath.DirectoryPath) && !mFileSystem.CreateDirectory(databaseFilePath.DirectoryPath))
            {
               Log.Error("error while trying to create path: {0}", databaseFilePath);
               throw new UnrecoverableException("error occured while trying to create webproducts database directory");
            }

            // copy database to destination when done
            mFileSystem.CopyFile(tmpDataBaseFilePath, databaseFilePath.FullPath);

            // delete temporary directory
            mFileSystem.DeleteDirectory(path, false, false);
         }
         catch (IOException ex)
         {
            // I/O failures during extraction are logged and wrapped in an UnrecoverableException;
            // other exception types pass through unchanged.
            Log.Error(ex, "error while trying to extract webproducts database file");
            throw new UnrecoverableException("error occured while trying to extract webproducts database");
         }
      }

   }
}
