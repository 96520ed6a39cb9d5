/*
 * Represents a web resource path that can walk up its parent chain. Parent is derived once from
 * GetParentPath and cached, and IsRoot and both ancestor methods build on it. The As methods
 * reinterpret the same full path as a file path or a directory path.
 */
using System.Collections.Generic;
using Connecter.IO;

namespace Connecter
{
	public class WebResourcePath : WebResourcePathBase<WebResourcePath>
	{
		private WebResourcePath mParent;

		public static readonly WebResourcePath Empty = new WebResourcePath();

		public static WebResourcePath Create(string path)
		{
			return new WebResourcePath(path);
		}

		public bool IsRoot
		{
			get {
				// A path counts as root when it has no parent path, because Parent then returns
				// null.
				return this.Parent.IsNullOrEmpty();
			}
		}

		public WebResourcePath Parent {
			get {
				// The parent is created only when GetParentPath gives a non-empty string;
				// otherwise mParent stays null and the lookup repeats on every access.
				if (mParent.IsNullOrEmpty()) {
					string parentPath = GetParentPath();
					if (parentPath.IsNotNullOrEmpty()) {
						mParent = new WebResourcePath(parentPath);
					}
				}

				return mParent;
			}
		}

		protected WebResourcePath()
		{ }

		public WebResourcePath(string fullPath)
			: base(fullPath)
		{ }

		public IEnumerable<WebResourcePath> Ancestors()
		{
			var ancestors = new List<WebResourcePath>();
			// Walks upward until Parent returns null, then reverses the list so the root comes
			// first. Example: a chain self → P1 → P2 is collected as [P1, P2] and returned as [P2,
			// P1]. A root path gives an empty list.
			for (WebResourcePath ancestor = this.Parent; ancestor != null; ancestor = ancestor.Parent)
			{
				ancestors.Add(ancestor);
			}
			ancestors.Reverse();
			return ancestors;
		}

		/// <summary>
		/// Lazy iterator: it yields the ancestors root first and then this path last; nothing runs
		/// until it is enumerated.
		/// </summary>
		public IEnumerable<WebResourcePath> AncestorsAndSelf()
		{
			foreach (WebResourcePath ancestor in Ancestors())
			{
				yield return ancestor;
			}
			yield return this;
		}

		public WebFilePath AsWebFilePath()
		{
			return WebFilePath.Create(FullPath);
		}

		public WebDirectoryPath AsWebDirectoryPath()
		{
			return WebDirectoryPath.Create(FullPath);
		}
	}
}
