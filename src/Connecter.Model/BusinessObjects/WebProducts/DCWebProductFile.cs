/*
 * Builds WebProductFile wrappers that also carry the resource package of the underlying
 * ProductFile, starting from either a catalog ProductFile or a Products_UserItems physical file.
 * Each factory first runs the base Initialize, which sets mProductFile, and then copies the
 * package from it.
 */
namespace Connecter.Model.BusinessObjects.WebProducts
{
    using System.Collections.Generic;
    using System.Linq;

    using sybelio.ComponentModel;

    public class DCWebProductFile : WebProductFile, IDCWebProductFile
    {
        #region Construction

        public static DCWebProductFile Create(
            ProductFile file)
        {
            var result = new DCWebProductFile();
            result.Initialize(file);

            result.DCResourcePackage = file.DCResourcePackage;

            return result;
        }

        /// <summary>
        /// ToArray runs Create for every item straight away, so enumerating the result more than
        /// once yields the same wrapper instances.
        /// </summary>
        public static IEnumerable<DCWebProductFile> Create(
            IEnumerable<ProductFile> files)
        {
            return files
                .Select(f => Create(f))
                .ToArray();
        }

        public static DCWebProductFile Create(
            Products_UserItems file)
        {
            var result = new DCWebProductFile();
            result.Initialize(file);

            // A physical file with no linked ProductFile is user added and keeps a null package.
            if (result.mProductFile != null)
            {
                result.DCResourcePackage = result.mProductFile.DCResourcePackage;
            }

            return result;
        }

        public static IEnumerable<DCWebProductFile> Create(
            IEnumerable<Products_UserItems> files)
        {
            return files
                .Select(f => Create(f))
                .ToArray();
        }

        private DCWebProductFile()
        {
        }

        #endregion

        #region Public methods

        public IDCResourcePackage DCResourcePackage { get; private set; }

        #endregion
    }
}
