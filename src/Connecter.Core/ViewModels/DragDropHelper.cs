/*
 * Packs a repository or a tag into a WPF DataObject under a format name of its own for drag and
 * drop, and reads it back where it is dropped. For each kind, the Create, Contains and Get methods
 * use the same format string. A drop target can check with the Contains method before it calls the
 * Get method.
 */
using System.Windows;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels
{
    public static class DragDropHelper
    {
        public const string PreferredDropEffectFormat = "Preferred DropEffect";
        /// <summary>
        /// Tags travel under this category format name, and all three tag methods use it.
        /// </summary>
        public const string CategoryFormat = "Connecter.Category";
        public const string RepositoryFormat = "Connecter.Repository";


        #region repository
        public static bool ContainsRepository(IDataObject data)
        {
            return (data.GetData(RepositoryFormat) != null);
        }

        public static DataObject CreateDataObjectForRepository(IRepository repository)
        {
            return new DataObject(RepositoryFormat, repository);
        }

        public static IRepository GetRepositoryFromDataObject(IDataObject data)
        {
            // Returns null when the format is absent or holds an object that is not an
            // IRepository.
            return data.GetData(RepositoryFormat) as IRepository;
        }
        #endregion repository


        #region tag
        public static bool ContainsTag(IDataObject data)
        {
            return (data.GetData(CategoryFormat) != null);
        }

        public static DataObject CreateDataObjectForTag(ITag category)
        {
            return new DataObject(CategoryFormat, category);
        }

        public static ITag GetTagFromDataObject(IDataObject data)
        {
            return data.GetData(CategoryFormat) as ITag;
        }
        #endregion tag
    }
}
