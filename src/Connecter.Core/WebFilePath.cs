/*
 * Represents a web path to a file, built on WebResourcePathBase. FileName and DirectoryPath are
 * computed on first access and cached in fields. Empty is a shared instance made through the
 * private parameterless constructor. ToWebResourcePath turns the same full path into the general
 * path type.
 */
using Connecter.IO;

namespace Connecter
{
	public class WebFilePath : WebResourcePathBase<WebFilePath>
	{
		public static readonly WebFilePath Empty = new WebFilePath();

		private IO.FileName mFileName;
		private WebDirectoryPath mDirectoryPath;

		public static WebFilePath Create(string fullPath)
		{
			return new WebFilePath(fullPath);
		}

		public IO.FileName FileName {
			get {
				// Built from the base class's Name and then reused on later reads.
				if (mFileName.IsNullOrEmpty()) {
                    mFileName = IO.FileName.Create(Name);
				}
				return mFileName;
			}
		}

		public WebDirectoryPath DirectoryPath {
			get {
				if (mDirectoryPath.IsNullOrEmpty()) {
					string parentPath = GetParentPath();
					// When there is no parent path, the field stays null and the property returns
					// null; the lookup then runs again on the next access.
					if (parentPath.IsNotNullOrEmpty()) {
						mDirectoryPath = new WebDirectoryPath(parentPath);
					}
				}
				return mDirectoryPath;
			}
		}

		private WebFilePath()
		{ }

		public WebFilePath(string fullPath)
			: base(fullPath)
		{ }

		public WebResourcePath ToWebResourcePath()
		{
			// An empty FullPath maps to WebResourcePath.Empty rather than to a new instance.
			if (!FullPath.IsNullOrEmpty()) {
				return new WebResourcePath(FullPath);
			}
			return WebResourcePath.Empty;
		}
	}
}
