using Connecter.IO;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.WebProducts
{
    /// <summary>
    /// An event that is fired when user files are added to the product with the 
    /// given ID.
    /// </summary>
    public class UserFilesAddedToProduct : IDomainEvent
    {
        /// <summary>
        /// Identifier of the product that received the files.
        /// </summary>
        public long ProductID { get; private set; }

        /// <summary>
        /// The paths for the included user files.
        /// </summary>
        public IEnumerable<FilePath> FilePaths { get; private set; }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="productID">The ID for the product to which the files are added.</param>
        /// <param name="filePaths">The paths for the added files.</param>
        public UserFilesAddedToProduct ( long productID, IEnumerable<FilePath> filePaths )
        {
            // The sequence is stored as passed and not materialized, so a lazy query passed in is
            // re-evaluated on each enumeration by subscribers.
            ProductID = productID;
            FilePaths = filePaths;
        }
    }

    /// <summary>
    /// An event that is fired when user files are removed from the product 
    /// with the given ID.
    /// </summary>
    public class UserFilesRemovedFromProduct : IDomainEvent
    {
        /// <summary>
        /// Identifier of the product the files were removed from.
        /// </summary>
        public long ProductID { get; private set; }

        /// <summary>
        /// The paths for the removed user files.
        /// </summary>
        public IEnumerable<FilePath> FilePaths { get; private set; }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="productID">The ID for the product from which the files are removed.</param>
        /// <param name="filePaths">The paths for the removed files.</param>
        public UserFilesRemovedFromProduct ( long productID, IEnumerable<FilePath> filePaths )
        {
            // Stored as passed, with the same lazy re-evaluation as in the added-files event.
            ProductID = productID;
            FilePaths = filePaths;
        }
    }
}
