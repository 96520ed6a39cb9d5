/*
 * Runs database queries for items: a raw SQL check for whether an item has previews, and lookups
 * of item attributes through an IItemAttributesDataProvider by item path, by repository folder, or
 * by a set of items. The attribute lookups pass predicates to the provider's Find, and the
 * repository lookup can then filter the results in memory by file name.
 */
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Connecter.IO;
using System.Linq.Expressions;
using sybelio.IO;
using sybelio;
using sybelio.Linq;

namespace Connecter.DataAccess
{
    public static class ItemsQueryUtils
    {
        private const string PreviewExitstForItemQueryText = "SELECT EXISTS(SELECT ID FROM Previews WHERE Item_ID={0} LIMIT 1)";

        public static bool HasPreviews(DbContext context, long itemID)
        {
            // IDs below 1 return false without querying the database.
            if (itemID < 1)
            {
                return false;
            }

            var q = context.Database.SqlQuery<bool>(string.Format(PreviewExitstForItemQueryText, itemID));

            // EXISTS yields a single boolean row, which First reads.
            return q.First();
        }


        #region Query attributes

        public static IEnumerable<ItemAttribute> FindAttributes(IItemAttributesDataProvider provider, FilePath itemPath)
        {
            return provider.Find(a => a.FullPathEnc == itemPath.FullPathEnc);
        }

        public static IEnumerable<ItemAttribute> FindAttributes(IItemAttributesDataProvider provider, FilePath itemPath, int attribute)
        {
            return provider.Find(a => a.FullPathEnc == itemPath.FullPathEnc && a.Attribute == attribute);
        }

        public static IEnumerable<ItemAttribute> FindAttributesFromRepository(IItemAttributesDataProvider provider, DirectoryPath repositoryPath, bool includeSubfolders, FilesFilter itemsIncludeFilter)
        {
            string repositoryFullPathEnc = repositoryPath.FullPathEnc;

            IEnumerable<ItemAttribute> attributes;

            if (!includeSubfolders)
            {
                attributes = provider.Find(a => a.DirectoryFullPathEnc == repositoryFullPathEnc);
            }
            else
            {
                // The repository folder itself, or any folder below it, i.e. a path starting with
                // the repository path followed by a separator.
                string repositoryPrefix = repositoryFullPathEnc.TrimEnd('\\', '/');
                // Both separators are accepted. For a repository of C:\Repo, a folder C:\Repo\Sub
                // or C:/Repo/Sub matches, while C:\Repo2 does not, because the prefix includes the
                // separator.
                string backslashPrefix = repositoryPrefix + "\\";
                string slashPrefix = repositoryPrefix + "/";
                attributes = provider.Find(a => a.DirectoryFullPathEnc == repositoryFullPathEnc
                    || a.DirectoryFullPathEnc.StartsWith(backslashPrefix)
                    || a.DirectoryFullPathEnc.StartsWith(slashPrefix));
            }
            
            // Without a filter, the provider's result is returned as it is.
            if (itemsIncludeFilter == null)
            {
                return attributes;
            }

            // The file-name filter runs in memory on the provider's results and is evaluated once
            // into an array.
            return attributes.Where(a => itemsIncludeFilter.ContainsFile(a.FileName)).ToArray();
        }

        public static IEnumerable<ItemAttribute> FindAttributes(IItemAttributesDataProvider provider, IEnumerable<IBaseItem> items)
        {
            // The item paths are collected into an array first, so the items sequence is
            // enumerated only once.
            var itemPathsArray = items.Select(i => i.FilePath.FullPathEnc).ToArray();

            var predicate = ExpressionsUtils.GetWhereInExpression<ItemAttribute, string>(attr => attr.FullPathEnc, itemPathsArray);

            return provider.Find(predicate);
        }

        #endregion
    }
}
