/*
 * Stores one keyed setting for a repository directory: an int Attribute key, a string Value, the
 * directory's encoded path and its parent's encoded path. Instances come from the static factories
 * or from Clone. Both private constructors take the parent path from a DirectoryPath, and
 * ChangePath recomputes it when the directory moves.
 */
using Connecter.IO;

namespace Connecter.Model.BusinessObjects
{
	public class RepositoryAttribute
	{
		public static RepositoryAttribute StringAttribute (IRepository repository, int attribute, string value)
		{
			return new RepositoryAttribute (repository, attribute, value);
		}

		public static RepositoryAttribute BooleanAttribute (IRepository repository, int attribute, bool value)
		{
			// Booleans are stored as Boolean.TrueString or Boolean.FalseString, that is "True" or
			// "False".
			return new RepositoryAttribute (repository, attribute, value ? System.Boolean.TrueString : System.Boolean.FalseString);
		}

		public static RepositoryAttribute BooleanAttribute (DirectoryPath repositoryPath, int attribute, bool value)
		{
			return new RepositoryAttribute (repositoryPath, attribute, value ? System.Boolean.TrueString : System.Boolean.FalseString);
		}

		public long ID { get; private set; }

		public long UserID { get; set; }

		/// <summary>
		/// Decoded from FullPathEnc on each read; no plain path is stored.
		/// </summary>
		public string FullPath { get { return FullPathEnc.GetDecodedDirectoryPath (); } }

		public string FullPathEnc { get; private set; }

		public string ParentFullPathEnc { get; private set; }

		public int Attribute { get; private set; }

		public string Value { get; set; }

		private RepositoryAttribute ()
		{
		}

		private RepositoryAttribute (DirectoryPath repositoryPath, int attribute, string value)
		{
			Attribute = attribute;
			Value = value;
			FullPathEnc = repositoryPath.FullPathEnc;
			// For a directory with no parent, ParentFullPathEnc stays null here, while ChangePath
			// stores an empty string.
			if ( repositoryPath.Parent != null )
				ParentFullPathEnc = repositoryPath.Parent.FullPathEnc;
		}

		private RepositoryAttribute (IRepository repository, int attribute, string value)
		{
			Attribute = attribute;
			Value = value;
			FullPathEnc = repository.DirectoryPath.FullPathEnc;
			if ( repository.DirectoryPath.Parent != null )
				ParentFullPathEnc = repository.DirectoryPath.Parent.FullPathEnc;
		}

		public void ChangePath (DirectoryPath newPath)
		{
			FullPathEnc = newPath.FullPathEnc;
			var parentPath = newPath.Parent;
			ParentFullPathEnc = parentPath == null ? string.Empty : parentPath.FullPathEnc;
		}

		public DirectoryPath GetDirectoryPath ()
		{
			return DirectoryPath.Create (FullPathEnc.GetDecodedDirectoryPath (), FullPathEnc);
		}

		public RepositoryAttribute Clone ()
		{
			// Copies the key, the value and both paths; ID and UserID are not copied.
			return new RepositoryAttribute {
				FullPathEnc = this.FullPathEnc,
				ParentFullPathEnc = this.ParentFullPathEnc,
				Attribute = this.Attribute,
				Value = this.Value,
			};
		}

		/// <summary>
		/// Goes through the constructor, so the parent path is recomputed from newPath.
		/// </summary>
		public RepositoryAttribute Clone (DirectoryPath newPath)
		{
			return new RepositoryAttribute (newPath, Attribute, Value);
		}
	}
}
