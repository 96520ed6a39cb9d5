using Connecter.Model.BusinessObjects.WebProducts;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using WebProductBO = Connecter.Model.BusinessObjects.WebProducts;

namespace Connecter.Model.WebProducts.DC
{
	/// <summary>
	/// A product container wrapping several dictionaries containing products belonging to product categories.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IDCWebProductsCache))]
	public class DCWebProductsCache : IDCWebProductsCache
	{
		#region Fields

		/// <summary>
		/// Guards mProductsCache and mIsValid across all public members.
		/// </summary>
		private readonly object mLock = new object();

		/// <summary>
		/// Flag indicating whether the cache is initialized.
		/// </summary>
		private volatile bool mIsInitialized;

		/// <summary>
		/// Set only by a non-empty UpdateCache and cleared by Clear; while false, every getter
		/// returns an empty result.
		/// </summary>
		private volatile bool mIsValid;

		/// <summary>
		/// Containers data struct for caching products.
		/// </summary>
		private Dictionary<byte, Dictionary<long, IWebProduct>> mProductsCache;
		#endregion

		#region Properties

		/// <summary>
		/// Indicating whether the cache is valid.
		/// </summary>
		public bool IsValid
		{
			get
			{
				return mIsValid;
			}
		}
		#endregion

		#region Constructor

		public DCWebProductsCache()
		{
			mProductsCache = new Dictionary<byte, Dictionary<long, IWebProduct>>();

			InitializeCategories();

			Initialize();
		}
		#endregion

		#region Methods

		public void Initialize()
		{
			mIsInitialized = true;
		}

		public void ShutDown()
		{
			mIsInitialized = false;
		}

		private void InitializeCategories()
		{
			// The ID category must always exist, since GetIDCategory's result is used without a
			// null check.
			mProductsCache.Add(DCWebProductCategories.ProductIDs, new Dictionary<long, IWebProduct>());
		}

		private Dictionary<long, IWebProduct> GetIDCategory()
		{
			return GetCategory(DCWebProductCategories.ProductIDs);
		}

		private Dictionary<long, IWebProduct> GetCategory(byte categoryID)
		{
			Dictionary<long, IWebProduct> category = null;

			if (mProductsCache.TryGetValue(categoryID, out category))
			{
				return category;
			}

			return null;
		}

		private IEnumerable<IWebProduct> GetProductsByCategoryInternal(byte categoryID)
		{
			Dictionary<long, IWebProduct> category = null;

			if (mProductsCache.TryGetValue(categoryID, out category))
			{
				// Returns a snapshot copy, so a caller may enumerate it after the lock is released.
				return category.Values.ToArray();
			}

			return Enumerable.Empty<IWebProduct>();
		}

		/// <summary>
		/// Adds a <see cref="WebProductBO.IWebProduct"/> to the cache
		/// </summary>
		/// <param name="product"></param>
		/// <returns></returns>
		private bool AddProductInternal(WebProductBO.IWebProduct product)
		{
			var idCategory = GetIDCategory();

			// The ID category is the duplicate guard: a product already present is added to no
			// category.
			if (idCategory.ContainsKey(product.ID)) // Do not allow duplicates
			{
				return false;
			}

			idCategory.Add(product.ID, product);

			byte id = DCWebProductCategories.UserProducts;

			// Each product goes into exactly one of the sample or user categories, created on
			// first use.
			if (product.IsSample)
			{
				id = DCWebProductCategories.SampleProducts;
			}

			Dictionary<long, IWebProduct> category = null;

			if (!mProductsCache.TryGetValue(id, out category))
			{
				category = new Dictionary<long, IWebProduct>();
				mProductsCache.Add(id, category);
			}
			category.Add(product.ID, product);

			return true;
		}


		/// <summary>
		/// Adds a collection of products to the cache
		/// </summary>
		/// <param name="products"></param>
		/// <returns></returns>
		private bool AddProductsInternal(IEnumerable<WebProductBO.IWebProduct> products)
		{
			bool res = false;

			foreach (var product in products)
			{
				// A ShutDown part way through stops adding; products already added stay.
				if (!mIsInitialized)
				{
					return false;
				}

				// Only the last product's result is returned, so earlier duplicates are not
				// reported.
				res = AddProductInternal(product);
			}

			return res;
		}

		/// <summary>
		/// Gets all products.
		/// </summary>
		/// <remarks>Gets all the products in the cache</remarks>
		/// <returns>Enumerable of webproducts</returns>
		public IEnumerable<WebProductBO.IWebProduct> GetProducts()
		{
			lock (mLock)
			{
				if (IsValid)
				{
					// Every product sits both in the ID category and in its sample or user
					// category, so Distinct removes the second copy.
					return mProductsCache.Values.Aggregate(new List<WebProductBO.IWebProduct>(), (prev, dict) =>
					{
						prev.AddRange(dict.Values);
						return prev;
					}).Distinct().ToArray();
				}
				else
				{
					return Enumerable.Empty<WebProductBO.IWebProduct>();
				}
			}
		}

		/// <summary>
		/// Gets sample products
		/// </summary>
		/// <returns>Enumerable of webproducts</returns>
		public IEnumerable<WebProductBO.IWebProduct> GetSampleProducts()
		{
			return GetProducts(DCWebProductCategories.SampleProducts);
		}

		/// <summary>
		/// Gets user products
		/// </summary>
		/// <returns>Enumerable of webproducts</returns>
		public IEnumerable<WebProductBO.IWebProduct> GetUserProducts()
		{
			return GetProducts(DCWebProductCategories.UserProducts);
		}


		public IEnumerable<WebProductBO.IWebProduct> GetProducts(byte categoryID)
		{
			lock (mLock)
			{
				if (IsValid)
				{
					return GetProductsByCategoryInternal(categoryID);
				}
				else
				{
					return Enumerable.Empty<WebProductBO.IWebProduct>();
				}
			}
		}

		public IEnumerable<WebProductBO.IWebProduct> GetProducts(params long[] ids)
		{
			lock (mLock)
			{
				if (IsValid)
				{
					var productsByID = GetIDCategory();

					var res = new List<WebProductBO.IWebProduct>();

					foreach (var id in ids)
					{
						WebProductBO.IWebProduct product = null;

						if (productsByID.TryGetValue(id, out product))
						{
							res.Add(product);
						}
					}

					return res;
				}
				else
				{
					return Enumerable.Empty<WebProductBO.IWebProduct>();
				}
			}
		}

		public bool UpdateCache(IEnumerable<WebProductBO.IWebProduct> products)
		{
			lock (mLock)
			{
				// An empty sequence leaves the cache untouched and does not mark it valid.
				if (products.Any())
				{
					var res = AddProductsInternal(products);

					// Set even when every product was a duplicate, so the result reports
					// additions, not validity.
					mIsValid = true;

					return res;
				}
			}

			return false;
		}

		public void Clear()
		{
			lock (mLock)
			{
				mIsValid = false;

				mProductsCache.Clear();

				// Re-creates the ID category, which AddProductInternal depends on after a clear.
				InitializeCategories();
			}
		}
		#endregion
	}

	/// <summary>
	/// Provides constants representing the supported categories of products for the <see cref="DCWebProductsCache"/> to cache.
	/// </summary>
	static class DCWebProductCategories
	{
		public static readonly byte SampleProducts = 0;
		public static readonly byte UserProducts = 1;
		public static readonly byte ProductIDs = 2;
	}
}
