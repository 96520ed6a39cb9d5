/*
 * Helpers for web product data: a cleaned-up package description, an identity for comparing
 * product files from the local model with those from the web API, and a holder that bundles a
 * product's metadata, gallery and files.
 */
using sybelio.api.Rest.Data.Items;
using System;

namespace Connecter.Model.WebProducts.DC
{
    public static class WebResourcePackageExtensions
    {
        public static string GetDescription(this ResourcePackage package)
        {
            // Removes the "more..." marker and turns the non-breaking-space and right-single-quote
            // entities into plain characters; any other HTML entities are left as they are.
            return package.description.Replace("more...", string.Empty).Replace("&nbsp;", " ").Replace("&rsquo;", "'");
        }
    }

	public class ProductFileIdentity
	{
		private readonly string mFileName;
		private readonly string mProductGUID;
		private readonly long mResourcePackageID;

		public static ProductFileIdentity FromProductFile(Connecter.Model.BusinessObjects.WebProducts.ProductFile file)
		{
			return new ProductFileIdentity(file.FileName, file.Product.Guid, file.DCResourcePackage.IDOnWeb);
		}

		public static ProductFileIdentity FromProductFile(BusinessObjects.WebProducts.IWebProductFile file)
		{
			if (file.IsUserAdded)
			{
				// User-added files belong to no web package, so their full path takes the GUID
				// slot and the package ID is 0.
				return new ProductFileIdentity(file.FileName, file.FullPath, 0);
			}

			return FromProductFile(((BusinessObjects.WebProducts.WebProductFile)file).ProductFile);
		}


		public static ProductFileIdentity FromWebProductFile(ProductFile file)
		{
			return new ProductFileIdentity(file.fileName, file.productGUID, file.resourcePackageID);
		}

		/// <summary>
		/// File name and GUID are lowercased so that comparisons ignore case; a null name or GUID
		/// throws here.
		/// </summary>
		private ProductFileIdentity(string fileName, string productGUID, long resourcePackageID)
		{
			mFileName = fileName.ToLower();

			mProductGUID = productGUID.ToLower();

			mResourcePackageID = resourcePackageID;
		}

		public override bool Equals(object obj)
		{
			var it = obj as ProductFileIdentity;

			// An argument that is not a ProductFileIdentity becomes null and so compares unequal.
			return Equals(it);
		}

		public bool Equals(ProductFileIdentity other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			return mResourcePackageID.Equals(other.mResourcePackageID) && string.Equals(mProductGUID, other.mProductGUID) && string.Equals(mFileName, other.mFileName);
		}

		public override int GetHashCode()
		{
			// Leaves out the GUID. This stays consistent with Equals, because equal identities
			// always share their file name and package ID.
			return mFileName.GetHashCode() ^ mResourcePackageID.GetHashCode();
		}
	}
	
    public class DCWebProductPartsHolder
	{
		public readonly ProductMetadata Metadata;
		public readonly ProductGallery Gallery;
		public readonly ProductFiles Files;

		public DCWebProductPartsHolder(ProductMetadata metadata, ProductGallery gallery, ProductFiles files)
		{
			this.Metadata = metadata;
			this.Gallery = gallery;
			this.Files = files;
		}
	}
}
